using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SelvaVel
{
    /// <summary>
    /// Base of the expression classes: the lists of scalars, matrices and functions the names of
    /// an expression are resolved against (null means empty), and the static helpers for names,
    /// numbers and expression texts. MCExpressionEval computes, MCExpressionSimplify simplifies,
    /// both on the tree of MCExprNode.
    /// </summary>
    public partial class MCExpression
    {
        public enum MCExprSymbolicOp { MCOP_PLUS, MCOP_DIV, MCOP_PRECEDING_MINUS }

        /// <summary>
        /// One Greek letter of the pickers: the letter itself and its name.
        /// </summary>
        public class MCGreekSymbolLetter
        {
            public enum MCGreekLetterType { SMALL, CAPITAL }

            public readonly string symbol;
            public readonly string letterName;
            public readonly MCGreekLetterType mcGreekLetterType;

            public MCGreekSymbolLetter(string symbol, string letterName, MCGreekLetterType mcGreekLetterType)
            {
                this.symbol = symbol;
                this.letterName = letterName;
                this.mcGreekLetterType = mcGreekLetterType;
            }

            /// <summary>
            /// The text of the picker entry: letter and name, e.g. "α  alpha".
            /// </summary>
            public string getEntryString() { return symbol + "  " + letterName; }
            /// <summary>
            /// The letter of a picker entry.
            /// </summary>
            public static string getSymbolFromEntryString(string entry)
            {
                return string.IsNullOrEmpty(entry) ? string.Empty : entry.Substring(0, 1);
            }
        }

        private static readonly string[] greekNames = { "alpha", "beta", "gamma", "delta", "epsilon", "zeta", "eta", "theta", "iota", "kappa", "lambda", "my",
            "ny", "xi", "omikron", "pi", "rho", "sigma", "tau", "ypsilon", "phi", "chi", "psi", "omega" };
        private const string greekSmall = "αβγδεζηθικλμνξοπρστυφχψω";
        private const string greekCapital = "ΑΒΓΔΕΖΗΘΙΚΛΜΝΞΟΠΡΣΤΥΦΧΨΩ";
        public static readonly MCGreekSymbolLetter[] mcGreekSymbolArray = Enumerable.Range(0, greekNames.Length)
            .Select(i => new MCGreekSymbolLetter(greekSmall[i].ToString(), greekNames[i], MCGreekSymbolLetter.MCGreekLetterType.SMALL))
            .Concat(Enumerable.Range(0, greekNames.Length).Select(i => new MCGreekSymbolLetter(greekCapital[i].ToString(),
                char.ToUpper(greekNames[i][0]) + greekNames[i].Substring(1), MCGreekSymbolLetter.MCGreekLetterType.CAPITAL))).ToArray();

        /// <summary>
        /// The system symbol of infinity, written like inf.
        /// </summary>
        public const string mcInf_SysStr = "∞";
        /// <summary>
        /// One user symbol: a letter (Latin or Greek) or '_', then letters, digits or '_'.
        /// </summary>
        public static readonly Regex rxUserSymbol = new Regex(@"[\p{L}_][\p{L}\p{Nd}_]*");

        internal static readonly string[] constantNames = { "pi", "π", "e", "i", "j", "inf", mcInf_SysStr, "Ceu" };
        internal static readonly string[] scalarFunctionNames = { "sin", "cos", "tan", "arcsin", "arccos", "arctan", "sinh", "cosh", "tanh",
            "exp", "ln", "abs", "sqrt", "sqr", "pow" };
        internal static readonly string[] matrixFunctionNames = { "E", "det", "Inv", "Tp", "Len", "Sum", "Product" };
        /// <summary>
        /// Names of the language no user symbol may take: constants and functions, Int and Diff included.
        /// </summary>
        private static readonly string[] keywords = constantNames.Concat(scalarFunctionNames).Concat(matrixFunctionNames).Concat(new[] { "Int", "Diff" }).ToArray();

        internal List<MCScalar> mcScalarList;
        internal List<MCMat> mcMatList;
        internal List<MCFct> mcFctList;

        protected MCExpression(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl)
        {
            fillSymbolList(sl, ml, fl);
        }
        protected MCExpression(MCExpression other) : this(other.mcScalarList, other.mcMatList, other.mcFctList) { }

        internal MCScalar findScalar(string name) { return mcScalarList.Find(x => string.CompareOrdinal(x.name, name) == 0); }
        internal MCMat findMat(string name) { return mcMatList.Find(x => string.CompareOrdinal(x.name, name) == 0); }
        internal MCFct findFct(string name) { return mcFctList.Find(x => string.CompareOrdinal(x.name, name) == 0); }

        #region texts
        /// <summary>
        /// A typed name in its stored form: without any white space.
        /// </summary>
        public static string getPreparedNameString(string s)
        {
            return prepareForProcessing(s);
        }
        /// <summary>
        /// A typed expression ready to be parsed and stored: without white space, so also without
        /// the line breaks the matrix data grid puts into long cells.
        /// </summary>
        public static string prepareForProcessing(string s)
        {
            return new string((s ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
        /// <summary>
        /// s cut to maxLen characters, with an ellipsis when cut.
        /// </summary>
        public static string limitedOnEPSL(string s, int maxLen)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            return s.Length <= maxLen ? s : s.Substring(0, maxLen) + "…";
        }
        /// <summary>
        /// The sum or quotient of two expression texts, or the negative of one, simplified.
        /// </summary>
        public static void doOperation(out string result, MCExprSymbolicOp op, string a, string b = null)
        {
            MCExprNode x = MCExprNode.parse(a);
            switch (op)
            {
                case MCExprSymbolicOp.MCOP_PLUS:
                    result = MCExprNode.add(x, MCExprNode.parse(b)).ToString();
                    break;
                case MCExprSymbolicOp.MCOP_DIV:
                    result = MCExprNode.div(x, MCExprNode.parse(b)).ToString();
                    break;
                default:
                    result = MCExprNode.neg(x).ToString();
                    break;
            }
        }
        #endregion texts

        #region numbers
        /// <summary>
        /// d as text with '.' as decimal point; format null gives the shortest exact form.
        /// </summary>
        public static string getValueString(double d, string format)
        {
            return d.ToString(format ?? "R", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Reads a number typed with a decimal point or comma; false if the text is no number.
        /// </summary>
        public static bool getDoubleFromString(string s, out double d)
        {
            return double.TryParse(prepareForProcessing(s).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }
        /// <summary>
        /// True if s is one real number and nothing else.
        /// </summary>
        public static bool isSingleNumber(string s, out double d)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }
        /// <summary>
        /// The format getCutDigitFormat gives rounds to at most digits decimals.
        /// </summary>
        public static string getCutDigitFormat(int digits)
        {
            return "0." + new string('#', Math.Max(digits, 0));
        }
        /// <summary>
        /// Every decimal number in text (an exponent's mantissa too) rounded with cutFormat; names
        /// such as x1 stay.
        /// </summary>
        public static string cutDecimalsPrecision(string text, string cutFormat)
        {
            return Regex.Replace(text ?? string.Empty, @"(?<![\p{L}\p{Nd}_.])\d+\.\d+",
                m => double.Parse(m.Value, CultureInfo.InvariantCulture).ToString(cutFormat, CultureInfo.InvariantCulture));
        }
        #endregion numbers

        #region names
        /// <summary>
        /// Checks a name for a new symbol: not empty, one user symbol (rxUserSymbol), and with
        /// MCOptions.MCForbiddenNames.KEYWORDS in flags not a constant or function of the language
        /// nor one of forbiddenNames. Each refusal appends a line to errStr; a valid name writes
        /// nothing and gives NONE.
        /// </summary>
        public static MCOptions.MCCheckIdentifierError isValidName(string name, ref string errStr, IEnumerable<string> forbiddenNames = null,
            int flags = (int)MCOptions.MCForbiddenNames.KEYWORDS)
        {
            if (string.IsNullOrEmpty(name))
            {
                errStr += "- Es wurde kein Bezeichner angegeben!\r\n";
                return MCOptions.MCCheckIdentifierError.EMPTY;
            }
            if (!isIdentifier(name))
            {
                errStr += "- Der Bezeichner [" + name + "] muss mit einem Buchstaben oder '_' beginnen und darf nur Buchstaben, Ziffern und '_' enthalten!\r\n";
                return MCOptions.MCCheckIdentifierError.INVALID_CHARACTERS;
            }
            if ((flags & (int)MCOptions.MCForbiddenNames.KEYWORDS) != 0 && (keywords.Contains(name) || (forbiddenNames?.Contains(name) ?? false)))
            {
                errStr += "- Der Bezeichner [" + name + "] ist ein reservierter Name (Konstante oder Funktion)!\r\n";
                return MCOptions.MCCheckIdentifierError.RESERVED_NAME;
            }
            return MCOptions.MCCheckIdentifierError.NONE;
        }
        /// <summary>
        /// True if name is one user symbol (rxUserSymbol) and nothing else.
        /// </summary>
        internal static bool isIdentifier(string name)
        {
            Match m = rxUserSymbol.Match(name ?? string.Empty);
            return m.Success && m.Length == name.Length;
        }
        #endregion names
    }
}
