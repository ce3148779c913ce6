// The expression tree of the core (internal to the core assembly).
//
// Nodes (immutable): MCExprNum (a real or complex number), MCExprSym (a name: scalar, matrix,
// function without arguments, constant such as pi or a free variable), MCExprNeg (unary minus),
// MCExprBin (op '+', '-', '*' or '/'), MCExprCall (name(args); pow(a,b) is a call; Sum, Product
// and Int keep their bounds as the last two arguments and print as name(term,k)[a,b]).
//
// MCExprNode.parse reads the program's own syntax (white space skipped) and throws a
// FormatException whose Message the windows show. ToString() writes text that parses again to
// the same value, numbers in the HIGH precision of the options. The constructors build a node
// as it is; the static add, sub, mul, div, neg and call build the simplified node (numbers
// collected, x+0, x*1, 0*x, pow(x,1) dropped), and simplify rebuilds a whole tree with them.
// Later symbolic work (derivative, integration, equations, symbolic matrices) builds its results
// with these constructors and reads a tree by its node classes (children, allNodes).
// MCExprEngine walks a tree to a value against the lists of an MCExpression: numeric
// (MCExprNumericEngine, Complex) for MCExpressionEval, symbolic (MCExprSymbolicEngine,
// MCExprNode) for MCExpressionSimplify; matrix values are arrays of either, element by element.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;

namespace SelvaVel
{
    internal abstract class MCExprNode
    {
        /// <summary>
        /// Binding strength when printed: 1 sum, 2 product, 3 unary minus, 4 atom.
        /// </summary>
        internal abstract int precedence { get; }
        internal abstract void print(StringBuilder sb);
        internal virtual IEnumerable<MCExprNode> children => Enumerable.Empty<MCExprNode>();

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            print(sb);
            return sb.ToString();
        }
        protected static void print(StringBuilder sb, MCExprNode n, bool braced)
        {
            if (braced) sb.Append('(');
            n.print(sb);
            if (braced) sb.Append(')');
        }
        /// <summary>
        /// The node and all nodes below it.
        /// </summary>
        internal IEnumerable<MCExprNode> allNodes()
        {
            return new[] { this }.Concat(children.SelectMany(x => x.allNodes()));
        }

        internal static MCExprNode parse(string text)
        {
            return new MCExprParser(text ?? string.Empty).parseAll();
        }

        #region simplifying constructors
        internal static bool isNum(MCExprNode n, Complex z) { return n is MCExprNum x && x.value == z; }

        internal static MCExprNode add(MCExprNode a, MCExprNode b) { return sum(a, b, false); }
        internal static MCExprNode sub(MCExprNode a, MCExprNode b) { return sum(a, b, true); }
        internal static MCExprNode neg(MCExprNode a) { return sum(new MCExprNum(0), a, true); }
        private static MCExprNode sum(MCExprNode a, MCExprNode b, bool subtract)
        {
            List<(bool negative, MCExprNode node)> terms = new List<(bool, MCExprNode)>();
            Complex number = 0;
            collectTerms(a, false, terms, ref number);
            collectTerms(b, subtract, terms, ref number);
            MCExprNode acc = null;
            foreach ((bool negative, MCExprNode t) in terms)
            {
                acc = acc == null ? (negative ? new MCExprNeg(t) : t) : new MCExprBin(negative ? '-' : '+', acc, t);
            }
            if (acc == null) return new MCExprNum(number);
            if (number.Imaginary != 0) acc = new MCExprBin(number.Imaginary < 0 ? '-' : '+', acc, new MCExprBin('*', new MCExprNum(Math.Abs(number.Imaginary)), new MCExprSym("i")));
            return number.Real == 0 ? acc : new MCExprBin(number.Real < 0 ? '-' : '+', acc, new MCExprNum(Math.Abs(number.Real)));
        }
        private static void collectTerms(MCExprNode n, bool negative, List<(bool, MCExprNode)> terms, ref Complex number)
        {
            if (n is MCExprNum x) number += negative ? -x.value : x.value;
            else if (n is MCExprNeg g) collectTerms(g.operand, !negative, terms, ref number);
            else if (n is MCExprBin b && (b.op == '+' || b.op == '-'))
            {
                collectTerms(b.left, negative, terms, ref number);
                collectTerms(b.right, b.op == '-' ? !negative : negative, terms, ref number);
            }
            else terms.Add((negative, n));
        }

        internal static MCExprNode mul(MCExprNode a, MCExprNode b) { return product(a, b, false); }
        internal static MCExprNode div(MCExprNode a, MCExprNode b) { return product(a, b, true); }
        /// <summary>
        /// Collects the factors of both sides into numerator and denominator. The numbers are
        /// multiplied out; two integers are only cancelled, so 2/4 gives 1/2 and 1/3 stays.
        /// A negative coefficient becomes a unary minus in front.
        /// </summary>
        private static MCExprNode product(MCExprNode a, MCExprNode b, bool divide)
        {
            List<MCExprNode> num = new List<MCExprNode>(), den = new List<MCExprNode>();
            Complex cNum = 1, cDen = 1;
            collectFactors(a, false, num, den, ref cNum, ref cDen);
            collectFactors(b, divide, num, den, ref cNum, ref cDen);
            if (cNum == 0 && cDen != 0) return new MCExprNum(0);
            if (isInteger(cNum) && isInteger(cDen) && cDen != 0)
            {
                double g = gcd(Math.Abs(cNum.Real), Math.Abs(cDen.Real)) * Math.Sign(cDen.Real);
                cNum /= g;
                cDen /= g;
            }
            else if (cDen != 0)
            {
                cNum /= cDen;
                cDen = 1;
            }
            bool negative = cNum.Imaginary == 0 && cNum.Real < 0;
            if (negative) cNum = -cNum;
            if (cNum != 1 || num.Count == 0) num.Insert(0, new MCExprNum(cNum));
            if (cDen != 1) den.Insert(0, new MCExprNum(cDen));
            MCExprNode r = num.Aggregate((x, y) => new MCExprBin('*', x, y));
            if (den.Count > 0) r = new MCExprBin('/', r, den.Aggregate((x, y) => new MCExprBin('*', x, y)));
            return negative ? new MCExprNeg(r) : r;
        }
        private static void collectFactors(MCExprNode n, bool inDen, List<MCExprNode> num, List<MCExprNode> den, ref Complex cNum, ref Complex cDen)
        {
            if (n is MCExprNum x)
            {
                if (inDen) cDen *= x.value; else cNum *= x.value;
            }
            else if (n is MCExprNeg g)
            {
                cNum = -cNum;
                collectFactors(g.operand, inDen, num, den, ref cNum, ref cDen);
            }
            else if (n is MCExprBin b && (b.op == '*' || b.op == '/'))
            {
                collectFactors(b.left, inDen, num, den, ref cNum, ref cDen);
                collectFactors(b.right, b.op == '/' ? !inDen : inDen, num, den, ref cNum, ref cDen);
            }
            else (inDen ? den : num).Add(n);
        }
        internal static bool isInteger(Complex z) { return z.Imaginary == 0 && Math.Abs(z.Real) < 9e15 && Math.Round(z.Real) == z.Real; }
        private static double gcd(double a, double b) { return b == 0 ? Math.Max(a, 1) : gcd(b, a % b); }

        /// <summary>
        /// pow(x,1) is x, pow(x,0) is 1, and pow and sqr of integers with an integer result are
        /// computed; every other call stays as it is.
        /// </summary>
        internal static MCExprNode call(string name, params MCExprNode[] args)
        {
            if (name == "pow" && args.Length == 2)
            {
                if (isNum(args[1], 1)) return args[0];
                if (isNum(args[1], 0)) return new MCExprNum(1);
                if (args[0] is MCExprNum b && args[1] is MCExprNum e && isInteger(b.value) && isInteger(e.value) && e.value.Real > 0)
                {
                    double p = Math.Pow(b.value.Real, e.value.Real);
                    if (Math.Abs(p) < 9e15) return new MCExprNum(p);
                }
            }
            if (name == "sqr" && args.Length == 1 && args[0] is MCExprNum s && isInteger(s.value) && Math.Abs(s.value.Real) < 9e7) return new MCExprNum(s.value * s.value);
            return new MCExprCall(name, args);
        }
        /// <summary>
        /// The tree rebuilt with the simplifying constructors; names stay, i and j become the
        /// imaginary unit.
        /// </summary>
        internal static MCExprNode simplify(MCExprNode n)
        {
            switch (n)
            {
                case MCExprNeg g:
                    return neg(simplify(g.operand));
                case MCExprBin b:
                    MCExprNode l = simplify(b.left), r = simplify(b.right);
                    return b.op == '+' ? add(l, r) : b.op == '-' ? sub(l, r) : b.op == '*' ? mul(l, r) : div(l, r);
                case MCExprCall c:
                    return call(c.name, c.args.Select(simplify).ToArray());
                case MCExprSym s when s.name == "i" || s.name == "j":
                    return new MCExprNum(Complex.ImaginaryOne);
                default:
                    return n;
            }
        }
        #endregion simplifying constructors
    }

    internal sealed class MCExprNum : MCExprNode
    {
        public readonly Complex value;
        public MCExprNum(Complex value) { this.value = value; }

        internal override int precedence => value.Imaginary != 0 ? (value.Real != 0 ? 1 : value.Imaginary < 0 ? 3 : 2) : value.Real < 0 ? 3 : 4;
        /// <summary>
        /// A complex number prints as MCExpression.doOperation(MCOP_PLUS, "im*i", "re") does.
        /// </summary>
        internal override void print(StringBuilder sb)
        {
            if (value.Imaginary != 0)
            {
                add(new MCExprBin('*', new MCExprNum(value.Imaginary), new MCExprSym("i")), new MCExprNum(value.Real)).print(sb);
            }
            else if (double.IsInfinity(value.Real)) sb.Append(value.Real < 0 ? "-inf" : "inf");
            else sb.Append(value.Real.ToString(MCOptions.getMainOptionElement().getPrecisionDisplayFormat(MCOptions.MCPrecision.HIGH), CultureInfo.InvariantCulture));
        }
    }

    internal sealed class MCExprSym : MCExprNode
    {
        public readonly string name;
        public MCExprSym(string name) { this.name = name; }

        internal override int precedence => 4;
        internal override void print(StringBuilder sb) { sb.Append(name); }
    }

    internal sealed class MCExprNeg : MCExprNode
    {
        public readonly MCExprNode operand;
        public MCExprNeg(MCExprNode operand) { this.operand = operand; }

        internal override int precedence => 3;
        internal override IEnumerable<MCExprNode> children => new[] { operand };
        internal override void print(StringBuilder sb)
        {
            sb.Append('-');
            print(sb, operand, operand.precedence != 2 && operand.precedence != 4);
        }
    }

    internal sealed class MCExprBin : MCExprNode
    {
        public readonly char op;
        public readonly MCExprNode left, right;
        public MCExprBin(char op, MCExprNode left, MCExprNode right)
        {
            this.op = op;
            this.left = left;
            this.right = right;
        }

        internal override int precedence => op == '+' || op == '-' ? 1 : 2;
        internal override IEnumerable<MCExprNode> children => new[] { left, right };
        internal override void print(StringBuilder sb)
        {
            int p = precedence, r = right.precedence;
            print(sb, left, left.precedence < p);
            sb.Append(op);
            print(sb, right, r < p || r == 3 || (r == p && (op == '-' || op == '/')));
        }
    }

    internal sealed class MCExprCall : MCExprNode
    {
        /// <summary>
        /// Functions written name(term,k)[a,b]: the bounds are the last two arguments.
        /// </summary>
        internal static readonly string[] boundedFunctions = { "Sum", "Product", "Int" };

        public readonly string name;
        public readonly MCExprNode[] args;
        public MCExprCall(string name, MCExprNode[] args)
        {
            this.name = name;
            this.args = args;
        }

        internal override int precedence => 4;
        internal override IEnumerable<MCExprNode> children => args;
        internal override void print(StringBuilder sb)
        {
            int n = boundedFunctions.Contains(name) && args.Length == 4 ? 2 : args.Length;
            sb.Append(name).Append('(');
            for (int i = 0; i < args.Length; i++)
            {
                if (i == n) sb.Append(")[");
                else if (i > 0) sb.Append(',');
                args[i].print(sb);
            }
            sb.Append(n < args.Length ? ']' : ')');
        }
    }

    /// <summary>
    /// Recursive descent: expr = term {('+'|'-') term}, term = unary {('*'|'/') unary},
    /// unary = '-' unary | '+' unary | primary, primary = number | name ['(' args ')' ['[' args ']']] | '(' expr ')'.
    /// </summary>
    internal sealed class MCExprParser
    {
        private readonly string text;
        private int pos;

        public MCExprParser(string text) { this.text = text; }

        public MCExprNode parseAll()
        {
            if (peek() == '\0') throw error("Es wurde kein Ausdruck angegeben");
            MCExprNode n = parseExpr();
            if (peek() != '\0') throw error("Unerwartetes Zeichen '" + text[pos] + "' an Stelle " + (pos + 1));
            return n;
        }
        private FormatException error(string msg)
        {
            return new FormatException("Syntaxfehler: " + msg + " im Ausdruck [" + text + "]!");
        }
        private char peek()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
            return pos < text.Length ? text[pos] : '\0';
        }
        private bool accept(char c)
        {
            if (peek() != c) return false;
            pos++;
            return true;
        }
        private void expect(char c)
        {
            if (!accept(c)) throw peek() == '\0' ? error("'" + c + "' fehlt am Ende") : error("'" + c + "' erwartet an Stelle " + (pos + 1));
        }

        private MCExprNode parseExpr()
        {
            MCExprNode n = parseTerm();
            for (char c = peek(); c == '+' || c == '-'; c = peek())
            {
                pos++;
                n = new MCExprBin(c, n, parseTerm());
            }
            return n;
        }
        private MCExprNode parseTerm()
        {
            MCExprNode n = parseUnary();
            for (char c = peek(); c == '*' || c == '/'; c = peek())
            {
                pos++;
                n = new MCExprBin(c, n, parseUnary());
            }
            return n;
        }
        private MCExprNode parseUnary()
        {
            if (accept('-')) return new MCExprNeg(parseUnary());
            if (accept('+')) return parseUnary();
            return parsePrimary();
        }
        private MCExprNode parsePrimary()
        {
            char c = peek();
            if (c == '\0') throw error("Unerwartetes Ende");
            if (accept('('))
            {
                MCExprNode n = parseExpr();
                expect(')');
                return n;
            }
            if (char.IsDigit(c) || c == '.') return parseNumber();
            if (c == '∞')
            {
                pos++;
                return new MCExprSym("∞");
            }
            if (!char.IsLetter(c) && c != '_') throw error("Unerwartetes Zeichen '" + c + "' an Stelle " + (pos + 1));
            int start = pos;
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
            string name = text.Substring(start, pos - start);
            if (!accept('(')) return new MCExprSym(name);
            List<MCExprNode> args = parseArgs(')');
            if (MCExprCall.boundedFunctions.Contains(name) && accept('[')) args.AddRange(parseArgs(']'));
            return new MCExprCall(name, args.ToArray());
        }
        private List<MCExprNode> parseArgs(char close)
        {
            List<MCExprNode> args = new List<MCExprNode> { parseExpr() };
            while (accept(',')) args.Add(parseExpr());
            expect(close);
            return args;
        }
        private MCExprNode parseNumber()
        {
            int start = pos;
            pos = numberEnd(text, pos);
            string s = text.Substring(start, pos - start);
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) throw error("Ungültige Zahl [" + s + "]");
            return new MCExprNum(d);
        }
        /// <summary>
        /// The end of the number that starts at pos: digits and points, then an exponent such as
        /// "e-3" if one follows.
        /// </summary>
        internal static int numberEnd(string text, int pos)
        {
            while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
            int e = pos + 1;
            if (e < text.Length && (text[e] == '+' || text[e] == '-')) e++;
            if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E') && e < text.Length && char.IsDigit(text[e]))
            {
                for (pos = e; pos < text.Length && char.IsDigit(text[pos]); pos++) ;
            }
            return pos;
        }
    }
}
