// The parts of the expression classes the function operation windows (Differenzieren,
// Integrieren, Nullstellen, Polynomdivision, Partialbruchzerlegung) use.
using System.Collections.Generic;

namespace SelvaVel
{
    public partial class MCExpression
    {
        /// <summary>
        /// The lists the names are resolved against from now on (null means empty).
        /// </summary>
        public void fillSymbolList(List<MCScalar> sl, List<MCMat> ml, List<MCFct> fl)
        {
            this.mcScalarList = sl ?? new List<MCScalar>();
            this.mcMatList = ml ?? new List<MCMat>();
            this.mcFctList = fl ?? new List<MCFct>();
        }
        /// <summary>
        /// s without the parentheses that enclose all of it: "((x+1))" gives "x+1", "(x)*(y)" stays.
        /// </summary>
        public static string deBraceExpression(string s)
        {
            s = prepareForProcessing(s);
            while (s.Length > 1 && s[0] == '(' && closingBrace(s) == s.Length - 1) s = s.Substring(1, s.Length - 2);
            return s;
        }
        private static int closingBrace(string s)
        {
            int depth = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '(') depth++;
                else if (s[i] == ')' && --depth == 0) return i;
            }
            return -1;
        }
    }

    public partial class MCExpressionEval
    {
        /// <summary>
        /// Puts replacement in the place of the scalar named like inList, so the evaluation reads
        /// replacement's value under that name; the same call with both swapped undoes it.
        /// </summary>
        public void exchangeScalars(MCScalar inList, MCScalar replacement)
        {
            int i = mcScalarList.IndexOf(inList);
            if (i >= 0) mcScalarList[i] = replacement;
        }
    }

    public partial class MCExpressionSimplify
    {
        /// <summary>
        /// True if the value of the expression is a matrix.
        /// </summary>
        public bool containsMatrix(string s)
        {
            return new MCExprSymbolicEngine(this).walk(prepareForProcessing(s), 0).isMatrix;
        }
    }

    public partial class MCExpressionPlausibility
    {
        public enum MCPlausibilityTermType { OTHER, FRACTION }

        /// <summary>
        /// What a text is as a whole; negative tells a minus in front of all of it.
        /// </summary>
        public class MCPlausibilityTerm
        {
            public bool negative;
            public virtual MCPlausibilityTermType getTermType() { return MCPlausibilityTermType.OTHER; }
        }
        /// <summary>
        /// A single fraction num/den.
        /// </summary>
        public class MCPlausibilityTermFraction : MCPlausibilityTerm
        {
            public string num;
            public string den;
            public override MCPlausibilityTermType getTermType() { return MCPlausibilityTermType.FRACTION; }
        }
        /// <summary>
        /// One fraction of a sum, e.g. a term of a partial fraction decomposition.
        /// </summary>
        public class MCPlbSumOperand
        {
            public string numerator;
            public string denominator;
            public MCPlbSumOperand(string numerator, string denominator)
            {
                this.numerator = numerator;
                this.denominator = denominator;
            }
        }

        /// <summary>
        /// The simplified text as a whole: a fraction (numerator and denominator with all their
        /// factors), or another term.
        /// </summary>
        public MCPlausibilityTerm getTermTypeData(string s)
        {
            MCExprNode n = MCExprNode.simplify(MCExprNode.parse(prepareForProcessing(s)));
            bool negative = n is MCExprNeg;
            if (negative) n = ((MCExprNeg)n).operand;
            if (n is MCExprBin b && b.op == '/') return new MCPlausibilityTermFraction { negative = negative, num = b.left.ToString(), den = b.right.ToString() };
            return new MCPlausibilityTerm { negative = negative };
        }
    }
}
