using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;

namespace SelvaVel
{
    /// <summary>
    /// One term coefficient*t^power of a polynomial.
    /// </summary>
    public class MCPolynomialElement
    {
        public double coefficient;
        public int power;

        public MCPolynomialElement(double coefficient, int power)
        {
            this.coefficient = coefficient;
            this.power = power;
        }

        /// <summary>
        /// The term as expression text in the variable t.
        /// </summary>
        public string reAssemble(string t)
        {
            return MCExprNode.mul(new MCExprNum(coefficient), MCExprNode.call("pow", new MCExprSym(t), new MCExprNum(power))).ToString();
        }
    }

    /// <summary>
    /// Input and result of the polynomial division and the partial fraction decomposition of
    /// Px/Qx in tx: resultStr, the polynomial part leadingPolynom, the partial fractions
    /// resultFractionList and all zeros of Qx, denZeroSolutions.
    /// </summary>
    public class MCPbzParameters
    {
        private string px = string.Empty;
        private string qx = string.Empty;

        /// <summary>
        /// Numerator and denominator; a text that can't be read is refused with its FormatException.
        /// </summary>
        public string Px
        {
            get { return px; }
            set { MCExprNode.parse(value); px = value; }
        }
        public string Qx
        {
            get { return qx; }
            set { MCExprNode.parse(value); qx = value; }
        }
        public string tx;
        public MCFct mcAbFct;
        public string resultStr = string.Empty;
        public MCPolynom leadingPolynom;
        public List<MCExpressionPlausibility.MCPlbSumOperand> resultFractionList = new List<MCExpressionPlausibility.MCPlbSumOperand>();
        public List<MCScalar> denZeroSolutions = new List<MCScalar>();

        public MCPbzParameters getCopy()
        {
            return (MCPbzParameters)MemberwiseClone();
        }
    }

    /// <summary>
    /// A polynomial in t (its nonzero terms, highest power first) and the operations on quotients
    /// of polynomials: division with remainder and the partial fraction decomposition. The
    /// coefficients are numbers; names in them take their values.
    /// </summary>
    public partial class MCPolynom
    {
        public enum MCPolynomOperationError
        {
            NO_ERROR = 0, UNDEF, EXCEPTION, CANCELLED, CANCELLED_BY_USER = CANCELLED,
            HAS_NOT_GANZZAHL_POWERS, HAS_NEGATIVE_POWER_ELEMENT, HAS_COMPLEX_POWERS, HAS_COMPLEX_COEFFICIENTS,
            NO_POLYNOM_IN_NUMERATOR, NO_POLYNOM_IN_DENOMINATOR, ERROR_IN_ZERODETECTION
        }

        /// <summary>
        /// Tolerance and steps of the root finding of a polynomial (Bairstow), taken from the
        /// eigenvalue options.
        /// </summary>
        public class MCZeroDetectionParameters
        {
            internal double tolerance;
            internal int maxSteps;

            public MCZeroDetectionParameters()
            {
                getParamsForEvsCalculation(MCOptions.getMainOptionElement());
            }
            public void getParamsForEvsCalculation(MCOptions o)
            {
                this.tolerance = o.toleranceForPolynomEvs;
                this.maxSteps = o.maxPolynomEvsSteps;
            }
        }

        /// <summary>
        /// Why a text is no polynomial; NO_POLYNOM_IN_NUMERATOR stands for any term that isn't one.
        /// </summary>
        internal sealed class MCPolynomException : Exception
        {
            public readonly MCPolynomOperationError rc;
            public MCPolynomException(MCPolynomOperationError rc) : base(rc.ToString()) { this.rc = rc; }
        }

        /// <summary>
        /// One partial fraction num/pow(factor,k), coefficients from the lowest power: factor t-r
        /// with a number num, or t²+p*t+q without real zeros with num B*t+C.
        /// </summary>
        internal sealed class MCPartialFraction
        {
            internal double[] num;
            internal double[] factor;
            internal int k;

            internal MCExprNode numerator(MCExprNode t) { return toNode(num, t); }
            internal MCExprNode denominator(MCExprNode t) { return MCExprNode.call("pow", toNode(factor, t), new MCExprNum(k)); }
        }

        public List<MCPolynomialElement> elements;
        public string t;

        internal MCPolynom(string t, double[] c)
        {
            this.t = t;
            this.elements = Enumerable.Range(0, c.Length).Reverse().Where(k => c[k] != 0).Select(k => new MCPolynomialElement(c[k], k)).ToList();
        }

        /// <summary>
        /// P/Q = S + R/Q with deg R &lt; deg Q; resultStr is S + R/Q, or S when R is 0.
        /// </summary>
        public static MCPolynomOperationError polynomDivision(MCExpressionPlausibility plb, MCPbzParameters p)
        {
            try
            {
                double[] P = getCoefficients(plb, p.Px, p.tx, false), Q = getCoefficients(plb, p.Qx, p.tx, true);
                divide(P, Q, out double[] S, out double[] R);
                MCExprSym t = new MCExprSym(p.tx);
                p.leadingPolynom = new MCPolynom(p.tx, S);
                p.resultStr = MCExprNode.add(toNode(S, t), MCExprNode.div(toNode(R, t), toNode(Q, t))).ToString();
                return MCPolynomOperationError.NO_ERROR;
            }
            catch (MCPolynomException e)
            {
                return e.rc;
            }
        }

        /// <summary>
        /// P/Q = S + the sum of its partial fractions; zeros that P and Q share (removable poles)
        /// get none.
        /// </summary>
        public static MCPolynomOperationError partialFractioning(MCExpressionPlausibility plb, MCPbzParameters p)
        {
            try
            {
                double[] P = getCoefficients(plb, p.Px, p.tx, false), Q = getCoefficients(plb, p.Qx, p.tx, true);
                if (!decompose(P, Q, new MCZeroDetectionParameters(), out double[] S, out List<Complex> zeros, out List<MCPartialFraction> fractions))
                {
                    return MCPolynomOperationError.ERROR_IN_ZERODETECTION;
                }
                MCExprSym t = new MCExprSym(p.tx);
                p.leadingPolynom = new MCPolynom(p.tx, S);
                p.denZeroSolutions = zeros.Select(MCExpressionEval.toScalar).ToList();
                p.resultFractionList = fractions.Select(f => new MCExpressionPlausibility.MCPlbSumOperand(f.numerator(t).ToString(), f.denominator(t).ToString())).ToList();
                p.resultStr = fractions.Aggregate(toNode(S, t), (acc, f) => MCExprNode.add(acc, MCExprNode.div(f.numerator(t), f.denominator(t)))).ToString();
                return MCPolynomOperationError.NO_ERROR;
            }
            catch (MCPolynomException e)
            {
                return e.rc;
            }
        }

        #region coefficients
        /// <summary>
        /// The real coefficients of text as a polynomial in t, c[k] of t^k; names other than t are
        /// taken with their values.
        /// </summary>
        internal static double[] getCoefficients(MCExpression e, string text, string t, bool isDenominator)
        {
            MCExprValue<MCExprNode> v = new MCExprSymbolicEngine(e).walk(MCExpression.prepareForProcessing(text), 0);
            Dictionary<int, MCExprNode> d;
            try
            {
                d = v.isMatrix ? throw new MCPolynomException(MCPolynomOperationError.NO_POLYNOM_IN_NUMERATOR) : getCoefficients(e, v.s, t);
            }
            catch (MCPolynomException x) when (isDenominator && x.rc == MCPolynomOperationError.NO_POLYNOM_IN_NUMERATOR)
            {
                throw new MCPolynomException(MCPolynomOperationError.NO_POLYNOM_IN_DENOMINATOR);
            }
            double[] c = new double[d.Keys.Max() + 1];
            foreach (KeyValuePair<int, MCExprNode> kv in d)
            {
                Complex z = new MCExprNumericEngine(e).walk(kv.Value, null, 0).s;
                if (z.Imaginary != 0) throw new MCPolynomException(MCPolynomOperationError.HAS_COMPLEX_COEFFICIENTS);
                c[kv.Key] = z.Real;
            }
            return trim(c);
        }

        /// <summary>
        /// The coefficients of the tree n (as the symbolic engine gives it) as a polynomial in t,
        /// by power, as trees free of t. Throws MCPolynomException when n is none.
        /// </summary>
        internal static Dictionary<int, MCExprNode> getCoefficients(MCExpression e, MCExprNode n, string t)
        {
            if (!MCExpressionDerivative.dependsOn(e, n, t)) return new Dictionary<int, MCExprNode> { [0] = n };
            switch (n)
            {
                case MCExprSym s when s.name == t:
                    return new Dictionary<int, MCExprNode> { [1] = new MCExprNum(1) };
                case MCExprNeg g:
                    return getCoefficients(e, g.operand, t).ToDictionary(x => x.Key, x => MCExprNode.neg(x.Value));
                case MCExprBin b when b.op == '+' || b.op == '-':
                    Dictionary<int, MCExprNode> l = getCoefficients(e, b.left, t);
                    foreach (KeyValuePair<int, MCExprNode> x in getCoefficients(e, b.right, t))
                    {
                        MCExprNode r = b.op == '-' ? MCExprNode.neg(x.Value) : x.Value;
                        l[x.Key] = l.TryGetValue(x.Key, out MCExprNode c) ? MCExprNode.add(c, r) : r;
                    }
                    return l;
                case MCExprBin b when b.op == '*':
                    return multiply(getCoefficients(e, b.left, t), getCoefficients(e, b.right, t));
                case MCExprBin b when b.op == '/' && !MCExpressionDerivative.dependsOn(e, b.right, t):
                    return getCoefficients(e, b.left, t).ToDictionary(x => x.Key, x => MCExprNode.div(x.Value, b.right));
                case MCExprCall c when c.name == "sqr":
                    Dictionary<int, MCExprNode> q = getCoefficients(e, c.args[0], t);
                    return multiply(q, q);
                case MCExprCall c when c.name == "pow" && !MCExpressionDerivative.dependsOn(e, c.args[1], t):
                    Complex z = c.args[1] is MCExprNum num ? num.value : new MCExprNumericEngine(e).walk(c.args[1], null, 0).s;
                    if (z.Imaginary != 0) throw new MCPolynomException(MCPolynomOperationError.HAS_COMPLEX_POWERS);
                    if (z.Real != Math.Round(z.Real)) throw new MCPolynomException(MCPolynomOperationError.HAS_NOT_GANZZAHL_POWERS);
                    if (z.Real < 0) throw new MCPolynomException(MCPolynomOperationError.HAS_NEGATIVE_POWER_ELEMENT);
                    Dictionary<int, MCExprNode> bs = getCoefficients(e, c.args[0], t), acc = new Dictionary<int, MCExprNode> { [0] = new MCExprNum(1) };
                    for (int i = 0; i < z.Real; i++) acc = multiply(acc, bs);
                    return acc;
            }
            throw new MCPolynomException(MCPolynomOperationError.NO_POLYNOM_IN_NUMERATOR);
        }
        private static Dictionary<int, MCExprNode> multiply(Dictionary<int, MCExprNode> a, Dictionary<int, MCExprNode> b)
        {
            MCTask.cancellationToken.ThrowIfCancellationRequested();
            Dictionary<int, MCExprNode> r = new Dictionary<int, MCExprNode>();
            foreach (KeyValuePair<int, MCExprNode> x in a)
            {
                foreach (KeyValuePair<int, MCExprNode> y in b)
                {
                    MCExprNode p = MCExprNode.mul(x.Value, y.Value);
                    r[x.Key + y.Key] = r.TryGetValue(x.Key + y.Key, out MCExprNode c) ? MCExprNode.add(c, p) : p;
                }
            }
            return r;
        }
        #endregion coefficients

        #region arithmetic (coefficients from the lowest power)
        private static double[] trim(double[] c)
        {
            int n = c.Length;
            while (n > 1 && c[n - 1] == 0) n--;
            return c.Take(Math.Max(n, 1)).ToArray();
        }
        /// <summary>
        /// v rounded to 12 digits, 0 within 1e-12 of scale: numbers as they are meant, not as the
        /// rounding left them.
        /// </summary>
        private static double clean(double v, double scale)
        {
            return Math.Abs(v) <= 1e-12 * scale ? 0 : double.Parse(v.ToString("G12", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
        private static double[] multiply(double[] a, double[] b)
        {
            double[] r = new double[a.Length + b.Length - 1];
            for (int i = 0; i < a.Length; i++) for (int k = 0; k < b.Length; k++) r[i + k] += a[i] * b[k];
            return r;
        }
        private static double[] power(double[] a, int k)
        {
            double[] r = { 1 };
            for (int i = 0; i < k; i++) r = multiply(r, a);
            return r;
        }
        /// <summary>
        /// P = S*Q + R, deg R &lt; deg Q.
        /// </summary>
        internal static void divide(double[] P, double[] Q, out double[] S, out double[] R)
        {
            Q = trim(Q);
            int m = Q.Length - 1;
            if (Q[m] == 0) throw new Exception("Das Nenner-Polynom Q(x) ist 0!");
            R = (double[])P.Clone();
            S = new double[Math.Max(P.Length - m, 1)];
            for (int k = P.Length - 1 - m; k >= 0; k--)
            {
                S[k] = R[k + m] / Q[m];
                for (int i = 0; i <= m; i++) R[k + i] -= S[k] * Q[i];
                R[k + m] = 0;
            }
            double scale = P.Concat(Q).Max(Math.Abs);
            S = trim(S.Select(x => clean(x, scale)).ToArray());
            R = trim(R.Take(Math.Max(m, 1)).Select(x => clean(x, scale)).ToArray());
        }
        /// <summary>
        /// The polynomial as expression in t, highest power first.
        /// </summary>
        internal static MCExprNode toNode(double[] c, MCExprNode t)
        {
            MCExprNode r = new MCExprNum(0);
            for (int k = c.Length - 1; k >= 0; k--) r = MCExprNode.add(r, MCExprNode.mul(new MCExprNum(c[k]), MCExprNode.call("pow", t, new MCExprNum(k))));
            return r;
        }
        #endregion arithmetic

        /// <summary>
        /// P/Q = S + fractions: the zeros of Q (one entry per distinct zero) by Bairstow, grouped
        /// into real and conjugate complex factors, the factors P and Q share cancelled, the
        /// numerators from the linear system of the coefficients. False if the zeros of Q can't
        /// be found.
        /// </summary>
        internal static bool decompose(double[] P, double[] Q, MCZeroDetectionParameters zp, out double[] S, out List<Complex> zeros, out List<MCPartialFraction> fractions)
        {
            divide(P, Q, out S, out double[] R);
            Q = trim(Q);
            zeros = new List<Complex>();
            fractions = new List<MCPartialFraction>();
            if (!MCZeroDetection.bairstowAll(Q, zp.tolerance, zp.maxSteps, new List<MCScalar[]>(), out Complex[] roots)) return false;

            List<(double[] f, int m)> factors = new List<(double[], int)>();
            List<Complex> open = roots.ToList();
            while (open.Count > 0)
            {
                Complex z = open[0];
                // a zero of multiplicity m comes out spread by about eps^(1/m); the mean of the spread ones is exact
                double tol = 1e-4 * (1 + Complex.Abs(z));
                bool real = Math.Abs(z.Imaginary) <= tol;
                List<Complex> same = open.Where(w => Complex.Abs(w - (real ? z.Real : z)) <= tol || Complex.Abs(w - Complex.Conjugate(z)) <= tol).ToList();
                open.RemoveAll(same.Contains);
                double re = clean(same.Average(w => w.Real), 1), abs2 = clean(same.Average(w => w.Real * w.Real + w.Imaginary * w.Imaginary), 1);
                if (real)
                {
                    factors.Add((new[] { -re, 1.0 }, same.Count));
                    zeros.Add(re);
                }
                else
                {
                    factors.Add((new[] { abs2, -2 * re, 1.0 }, same.Count / 2));
                    double im = Math.Sqrt(Math.Max(abs2 - re * re, 0));
                    zeros.Add(new Complex(re, im));
                    zeros.Add(new Complex(re, -im));
                }
            }
            // removable poles: a factor of Q that divides R as well
            double lead = Q[Q.Length - 1], normR = R.Max(Math.Abs);
            for (int i = 0; i < factors.Count; i++)
            {
                while (factors[i].m > 0 && normR > 0)
                {
                    divide(R, factors[i].f, out double[] s, out double[] r);
                    if (r.Max(Math.Abs) > 1e-6 * normR) break;
                    R = s;
                    factors[i] = (factors[i].f, factors[i].m - 1);
                }
            }
            if (normR == 0) return true;

            // R = sum of the numerators times Q/pow(factor,k): one column per unknown coefficient
            List<double[]> columns = new List<double[]>();
            List<(int factor, int k)> owner = new List<(int, int)>();
            for (int i = 0; i < factors.Count; i++)
            {
                for (int k = 1; k <= factors[i].m; k++)
                {
                    double[] rest = Enumerable.Range(0, factors.Count).Aggregate(new[] { lead }, (acc, j) => multiply(acc, power(factors[j].f, factors[j].m - (j == i ? k : 0))));
                    for (int d = 0; d < factors[i].f.Length - 1; d++)
                    {
                        columns.Add(multiply(power(new[] { 0.0, 1.0 }, d), rest));
                        owner.Add((i, k));
                    }
                }
            }
            double[] x = solve(columns, R);
            double scale = x.Length == 0 ? 1 : x.Max(Math.Abs);
            for (int c = 0; c < x.Length;)
            {
                (int i, int k) = owner[c];
                int d = factors[i].f.Length - 1;
                double[] num = x.Skip(c).Take(d).Select(v => clean(v, scale)).ToArray();
                if (num.Any(v => v != 0)) fractions.Add(new MCPartialFraction { num = trim(num), factor = factors[i].f, k = k });
                c += d;
            }
            return true;
        }
        /// <summary>
        /// The coefficients x with sum x[j]*columns[j] = rhs (Gauss-Jordan with column pivot).
        /// </summary>
        private static double[] solve(List<double[]> columns, double[] rhs)
        {
            int n = columns.Count;
            Complex[,] a = new Complex[n, n], b = new Complex[n, 1];
            for (int r = 0; r < n; r++)
            {
                for (int c = 0; c < n; c++) a[r, c] = r < columns[c].Length ? columns[c][r] : 0;
                b[r, 0] = r < rhs.Length ? rhs[r] : 0;
            }
            Complex[,] x = MCMat.gauss(a, b, true, true, 0) ?? throw new Exception("Die Partialbrüche konnten nicht bestimmt werden!");
            return Enumerable.Range(0, n).Select(r => x[r, 0].Real).ToArray();
        }
    }
}
