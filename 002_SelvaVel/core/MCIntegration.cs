using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaVel
{
    /// <summary>
    /// Result of a symbolic integration: the antiderivative integralResultStr, for a definite
    /// integral also F(b)-F(a) as bestimmtesIntegralResultStr and its value resultValue (0 else).
    /// </summary>
    public class MCIntegrationResult
    {
        public MCScalar resultValue = new MCScalar(0.0);
        public string integralResultStr = string.Empty;
        public string bestimmtesIntegralResultStr = string.Empty;

        /// <summary>
        /// The message that the poles of varName between the bounds (at most maxListed of them
        /// listed) forbid the integral.
        /// </summary>
        public static string getPoleErrorMessage(List<MCScalar> poles, string varName, int maxListed)
        {
            string list = string.Concat(poles.Take(maxListed).Select(x => "\t" + varName + " = " + x.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false) + "\r\n"));
            return "- Zwischen den Integrationsgrenzen liegen [" + poles.Count + "] Polstelle(n) der Funktion, das bestimmte Integral existiert nicht:\r\n" +
                list + (poles.Count > maxListed ? "\t...\r\n" : string.Empty);
        }
    }

    /// <summary>
    /// A pole at a single point, a zero of the denominator.
    /// </summary>
    public class MCIntPoleSingle
    {
        private readonly MCScalar pole;

        public MCIntPoleSingle(MCScalar pole) { this.pole = pole; }

        /// <summary>
        /// Adds the pole to poles if it is real and lies between a and b, bounds included.
        /// </summary>
        public void getPolesInBetween(List<MCScalar> poles, double a, double b)
        {
            double x = MCScalar.Re(pole);
            if (MCScalar.Im(pole) == 0 && x >= Math.Min(a, b) && x <= Math.Max(a, b)) poles.Add(new MCScalar(x));
        }
    }

    /// <summary>
    /// Numeric and symbolic integration of p.mcFct by p.variable from p.a to p.b.
    /// </summary>
    public static partial class MCIntegration
    {
        public enum MCIntegrationReturnCode
        {
            NO_ERROR = 0, UNDEF, PARTIALLY_OR_COMPLETELY_NO_SOLUTION, SOLUTION_NO_REAL_SCALAR, VALUE_NOT_VALID, EXCEPTION, CANCELLED_BY_USER
        }

        private sealed class MCNoRealValueException : Exception { }

        /// <summary>
        /// The integral by p.method with h = (b-a)/n: rectangles (left, right), trapezoids,
        /// midpoints, Simpson, Romberg (the trapezoid sums for 1, 2, 4 ... n intervals
        /// extrapolated) or adaptive Simpson (to precision percent of the integral, at most
        /// maxDepth halvings). A matrix integrand is integrated element by element: result has
        /// its shape (1x1 for a scalar), data one page per element. A page holds x and f(x) per
        /// point (n+1 rows), for Romberg the triangle page[k, j] = T(j,k).
        /// The variable is varied in the list the evaluator reads and gets its value back.
        /// </summary>
        public static MCIntegrationReturnCode doNumericIntegration(MCExpressionEval eval, MCIntegrationParameters p, out double[][,] data, out MCMat result)
        {
            data = null;
            result = null;
            MCScalar x = eval.findScalar(p.variable.name) ?? p.variable, xOrg = x.getCopy();
            int rows = 1, cols = 1;
            Func<double, double[]> f = t =>
            {
                MCTask.cancellationToken.ThrowIfCancellationRequested();
                x.getNumericValueFrom(new MCScalar(t));
                MCSymTab r = eval.eval(p.mcFct.fctStr, 0);
                MCScalar[] v = r.isMatrix() ? r.mcMat.m.Cast<MCScalar>().ToArray() : new[] { r.mcScalar };
                if (r.isMatrix()) (rows, cols) = (r.mcMat.rows, r.mcMat.columns);
                if (v.Any(s => s.isComplex())) throw new MCNoRealValueException();
                return v.Select(s => s.d_value).ToArray();
            };
            try
            {
                double[] I = integrate(f, p, out data);
                result = new MCMat(string.Empty, rows, cols);
                for (int i = 0; i < rows; i++) for (int k = 0; k < cols; k++) result.m[i, k] = new MCScalar(I[i * cols + k]);
                return I.All(double.IsFinite) ? MCIntegrationReturnCode.NO_ERROR : MCIntegrationReturnCode.VALUE_NOT_VALID;
            }
            catch (MCNoRealValueException)
            {
                return MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR;
            }
            finally
            {
                x.getNumericValueFrom(xOrg);
            }
        }

        private static double[][,] pages(int dim, int rows, int cols)
        {
            return Enumerable.Range(0, dim).Select(_ => new double[rows, cols]).ToArray();
        }

        private static double[] sum(Func<double, double[]> f, MCIntegrationParameters.MCIntegrationMethod m, double a, double b, int n, out double[][,] data)
        {
            double h = (b - a) / n;
            int from = m == MCIntegrationParameters.MCIntegrationMethod.Rechteck_rechtsseitig ? 1 : 0;
            int to = m == MCIntegrationParameters.MCIntegrationMethod.Rechteck_linksseitig || m == MCIntegrationParameters.MCIntegrationMethod.Mittelpunkt ? n - 1 : n;
            double[] xs = new double[n + 1];
            double[][] ys = new double[n + 1][];
            for (int i = 0; i <= n; i++)
            {
                xs[i] = a + (m == MCIntegrationParameters.MCIntegrationMethod.Mittelpunkt ? i + 0.5 : i) * h;
                if (i >= from && i <= to) ys[i] = f(xs[i]);
            }
            int dim = ys[from].Length;
            data = pages(dim, n + 1, 2);
            double[] I = new double[dim];
            for (int i = 0; i <= n; i++)
            {
                double w = i < from || i > to ? 0 :
                    m == MCIntegrationParameters.MCIntegrationMethod.Trapez && (i == 0 || i == n) ? 0.5 :
                    m == MCIntegrationParameters.MCIntegrationMethod.Simpson ? (i == 0 || i == n ? 1 : i % 2 == 1 ? 4 : 2) / 3.0 : 1;
                for (int c = 0; c < dim; c++)
                {
                    data[c][i, 0] = xs[i];
                    data[c][i, 1] = ys[i]?[c] ?? 0;
                    if (w != 0) I[c] += w * ys[i][c] * h;
                }
            }
            return I;
        }

        private static double[] romberg(Func<double, double[]> f, double a, double b, int n, out double[][,] data)
        {
            int m = 0;
            while ((2 << m) <= n) m++;
            n = 1 << m;
            double[][] ys = Enumerable.Range(0, n + 1).Select(i => f(a + i * (b - a) / n)).ToArray();
            int dim = ys[0].Length;
            data = pages(dim, m + 1, m + 1);
            double[] I = new double[dim];
            for (int c = 0; c < dim; c++)
            {
                double[,] T = new double[m + 1, m + 1];
                for (int j = 0; j <= m; j++)
                {
                    int step = n >> j;
                    double s = (ys[0][c] + ys[n][c]) / 2;
                    for (int i = step; i < n; i += step) s += ys[i][c];
                    T[j, 0] = s * (b - a) / (1 << j);
                    for (int k = 1; k <= j; k++) T[j, k] = T[j, k - 1] + (T[j, k - 1] - T[j - 1, k - 1]) / (Math.Pow(4, k) - 1);
                }
                for (int j = 0; j <= m; j++) for (int k = 0; k <= j; k++) data[c][k, j] = T[j, k];
                I[c] = T[m, m];
            }
            return I;
        }

        private static double[] adaptive(Func<double, double[]> f, double a, double b, double relTol, int maxDepth, out double[][,] data)
        {
            SortedDictionary<double, double[]> pts = new SortedDictionary<double, double[]>();
            Func<double, double[]> g = t => pts.TryGetValue(t, out double[] v) ? v : pts[t] = f(t);
            Func<double, double, double[], double[], double[], double[]> simpson = (l, r, fl, fm, fr) =>
                fl.Select((_, c) => (r - l) / 6 * (fl[c] + 4 * fm[c] + fr[c])).ToArray();
            double[] fa = g(a), fmid = g((a + b) / 2), fb = g(b), whole = simpson(a, b, fa, fmid, fb);
            double[] tol = whole.Select(w => Math.Abs(w) * relTol).ToArray();
            Func<double, double, double[], double[], double[], double[], double[], int, double[]> step = null;
            step = (l, r, fl, fm, fr, s, t, depth) =>
            {
                double m = (l + r) / 2;
                double[] flm = g((l + m) / 2), fmr = g((m + r) / 2), left = simpson(l, m, fl, flm, fm), right = simpson(m, r, fm, fmr, fr);
                double[] diff = left.Select((v, c) => v + right[c] - s[c]).ToArray();
                if (depth <= 1 || diff.Select((d, c) => Math.Abs(d) <= 15 * t[c]).All(ok => ok))
                {
                    return diff.Select((d, c) => left[c] + right[c] + d / 15).ToArray();
                }
                double[] half = t.Select(v => v / 2).ToArray();
                double[] il = step(l, m, fl, flm, fm, left, half, depth - 1), ir = step(m, r, fm, fmr, fr, right, half, depth - 1);
                return il.Select((v, c) => v + ir[c]).ToArray();
            };
            double[] I = step(a, b, fa, fmid, fb, whole, tol, maxDepth);
            data = pages(I.Length, pts.Count, 2);
            int i = 0;
            foreach (KeyValuePair<double, double[]> pt in pts)
            {
                for (int c = 0; c < I.Length; c++)
                {
                    data[c][i, 0] = pt.Key;
                    data[c][i, 1] = pt.Value[c];
                }
                i++;
            }
            return I;
        }

        /// <summary>
        /// The antiderivative of p.mcFct by p.variable (what can't be solved stays as
        /// Int(term,x): PARTIALLY_OR_COMPLETELY_NO_SOLUTION); for a definite integral F(b)-F(a)
        /// with the bounds as typed, and its value: SOLUTION_NO_REAL_SCALAR if it is complex,
        /// VALUE_NOT_VALID if it can't be computed.
        /// </summary>
        public static MCIntegrationReturnCode doSymbolicIntegration(MCExpressionIntegration ei, MCIntegrationParameters p, out MCIntegrationResult r)
        {
            r = new MCIntegrationResult();
            string x = p.variable.name;
            MCExprValue<MCExprNode> v = new MCExprSymbolicEngine(ei).walk(MCExpression.prepareForProcessing(p.mcFct.fctStr), 0);
            if (v.isMatrix) throw new Exception("Die Integrations-Funktion ist eine Matrix und kein Skalar!");
            (MCExprNode F, MCExprNode rest) = ei.integrate(v.s, x);
            MCExprSym t = new MCExprSym(x);
            r.integralResultStr = (rest == null ? F : MCExprNode.add(F, MCExprNode.call("Int", rest, t))).ToString();
            if (!p.isBestimmt) return rest == null ? MCIntegrationReturnCode.NO_ERROR : MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION;

            MCExprNode A = bound(ei, p.a), B = bound(ei, p.b);
            Func<MCExprNode, MCExprNode> at = v => VASymbolic.substitute(F, new Dictionary<string, MCExprNode> { [x] = v });
            MCExprNode def = MCExprNode.sub(at(B), at(A));
            if (rest != null) def = MCExprNode.add(def, MCExprNode.call("Int", rest, t, A, B));
            r.bestimmtesIntegralResultStr = def.ToString();
            if (rest != null) return MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION;
            try
            {
                MCSymTab s = ei.eval(r.bestimmtesIntegralResultStr, 0);
                if (!s.isScalar() || !double.IsFinite(s.mcScalar.d_value) || !double.IsFinite(s.mcScalar.z_value.Imaginary)) return MCIntegrationReturnCode.VALUE_NOT_VALID;
                r.resultValue = s.mcScalar;
                return s.mcScalar.isReal() ? MCIntegrationReturnCode.NO_ERROR : MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR;
            }
            catch (Exception e) when (!MCTask.isOperationCanceledException(e))
            {
                return MCIntegrationReturnCode.VALUE_NOT_VALID;
            }
        }
        /// <summary>
        /// A bound as typed (its str_value), else its number.
        /// </summary>
        private static MCExprNode bound(MCExpressionIntegration ei, MCScalar s)
        {
            return string.IsNullOrEmpty(s.str_value) ? new MCExprNum(s.d_value) : new MCExprSymbolicEngine(ei).walk(s.str_value, 0).s;
        }
    }
}
