using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SelvaVel
{
    /// <summary>
    /// Input and result of a zero detection: the function mcFct in the variable t (the scalar the
    /// evaluator mcExpressionEval reads; mcAbFct is the abstract function it stands in for), the
    /// start values x1 (x(1) and x(2), or p and q of Bairstow's factor t²+p*t+q), the limits, and
    /// the zeros solution with their function values fx0 and the iteration table data.
    /// </summary>
    public class MCNumericZeroParameters
    {
        public MCZeroDetection.MCDetectionMethod mcMethod;
        public MCScalar t;
        public MCFct mcAbFct;
        public MCExpressionEval mcExpressionEval;
        public MCFct mcFct;
        public double[] x1;
        public int maxSteps;
        /// <summary>
        /// Stop when an iterate changes by at most this percentage of its value.
        /// </summary>
        public double percentDelta;
        /// <summary>
        /// Stop when |f(x)| is at most this.
        /// </summary>
        public double zeroFxTolerance;
        public MCScalar[] solution;
        public MCScalar[] fx0;
        public MCScalar[][] data;

        public MCNumericZeroParameters()
        {
            this.x1 = new double[2];
            getZeroDetectionParametersFromOptions(MCOptions.getMainOptionElement());
        }

        public void getZeroDetectionParametersFromOptions(MCOptions o)
        {
            this.mcMethod = o.numZeroDetectionMethod;
            this.maxSteps = o.numZeroDetectionMaxSteps;
            this.percentDelta = o.numZeroDetectionDeltaPercentage;
            this.zeroFxTolerance = o.numZeroDetectionTolerance;
        }
        /// <summary>
        /// Takes over the method and its limits.
        /// </summary>
        public void getNumericOptionParametersFrom(MCNumericZeroParameters src)
        {
            this.mcMethod = src.mcMethod;
            this.maxSteps = src.maxSteps;
            this.percentDelta = src.percentDelta;
            this.zeroFxTolerance = src.zeroFxTolerance;
        }
        public MCNumericZeroParameters getCopy()
        {
            MCNumericZeroParameters c = (MCNumericZeroParameters)MemberwiseClone();
            c.x1 = (double[])x1.Clone();
            return c;
        }
    }

    /// <summary>
    /// Numeric zero detection. The combo boxes cast their index to MCDetectionMethod, so the
    /// values are fixed.
    /// Interval halving and regula falsi need a sign change between x(1) and x(2); the secant
    /// method starts from both, Newton from x(1) with the symbolic derivative (numeric where
    /// there is none). Bairstow splits the quadratic factor t²+p*t+q off a polynomial, starting
    /// from p and q, and Bairstow for all roots repeats that until every root is found. The
    /// iteration stops at |f(x)| within zeroFxTolerance or a step within percentDelta percent,
    /// else after maxSteps with NO_CONVERGENCE.
    /// </summary>
    public static partial class MCZeroDetection
    {
        public enum MCDetectionMethod { INTERVALL, REGULA_FALSI, SECANT, NEWTON, BAIRSTOW, BAIRSTOW_ALL }
        public enum MCZeroDetectionError { UNDEF, OK, EXCEPTION, ERROR_INTERVALL, CANCELED, NO_CONVERGENCE, DERIVATIVE_ZERO, NO_POLYNOM }

        /// <summary>
        /// Solves p.mcFct = 0 in p.t with p.mcMethod; t gets its value back afterwards. The rows of
        /// p.data: x1, x2, x3, f(x1), f(x2), f(x3) for interval halving and regula falsi; xn, f(xn)
        /// for the secant method; xn, f(xn), f'(xn) for Newton; p, q, x1, x2, f(x1), f(x2) for
        /// Bairstow.
        /// </summary>
        public static MCZeroDetectionError getZeroIntersections(MCNumericZeroParameters p)
        {
            List<MCScalar[]> rows = new List<MCScalar[]>();
            MCScalar tOrg = p.t.getCopy();
            p.solution = null;
            p.fx0 = null;
            try
            {
                switch (p.mcMethod)
                {
                    case MCDetectionMethod.INTERVALL:
                    case MCDetectionMethod.REGULA_FALSI:
                        return bracket(p, rows);
                    case MCDetectionMethod.SECANT:
                        return secant(p, rows);
                    case MCDetectionMethod.NEWTON:
                        return newton(p, rows);
                    default:
                        return bairstow(p, rows);
                }
            }
            finally
            {
                p.t.getNumericValueFrom(tOrg);
                p.data = rows.Count > 0 ? rows.ToArray() : null;
            }
        }

        private static MCScalar s(double? x) { return x.HasValue ? new MCScalar(x.Value) : null; }

        private static double f(MCNumericZeroParameters p, string fctStr, double x)
        {
            MCTask.cancellationToken.ThrowIfCancellationRequested();
            p.t.getNumericValueFrom(new MCScalar(x));
            MCSymTab r = p.mcExpressionEval.eval(fctStr, 0);
            if (!r.isRealScalar()) throw new Exception("Die Funktion liefert bei " + p.t.name + " = " + MCExpression.getValueString(x, null) + " keinen reellen Wert!");
            return r.mcScalar.d_value;
        }
        private static bool converged(MCNumericZeroParameters p, double xOld, double x, double fx)
        {
            return Math.Abs(fx) <= p.zeroFxTolerance || Math.Abs(x - xOld) <= p.percentDelta / 100 * Math.Abs(x);
        }
        private static MCZeroDetectionError found(MCNumericZeroParameters p, double x, double fx)
        {
            p.solution = new[] { new MCScalar(x) };
            p.fx0 = new[] { new MCScalar(fx) };
            return MCZeroDetectionError.OK;
        }

        private static MCZeroDetectionError bracket(MCNumericZeroParameters p, List<MCScalar[]> rows)
        {
            double x1 = p.x1[0], x2 = p.x1[1], f1 = f(p, p.mcFct.fctStr, x1), f2 = f(p, p.mcFct.fctStr, x2), xOld = double.NaN;
            if (f1 == 0) return found(p, x1, f1);
            if (f2 == 0) return found(p, x2, f2);
            if (Math.Sign(f1) == Math.Sign(f2) || double.IsNaN(f1) || double.IsNaN(f2))
            {
                rows.Add(new[] { s(x1), s(x2), null, s(f1), s(f2), null });
                return MCZeroDetectionError.ERROR_INTERVALL;
            }
            for (int i = 0; i < p.maxSteps; i++)
            {
                double x3 = p.mcMethod == MCDetectionMethod.INTERVALL ? (x1 + x2) / 2 : x2 - f2 * (x2 - x1) / (f2 - f1), f3 = f(p, p.mcFct.fctStr, x3);
                rows.Add(new[] { s(x1), s(x2), s(x3), s(f1), s(f2), s(f3) });
                if (converged(p, xOld, x3, f3)) return found(p, x3, f3);
                if (Math.Sign(f3) == Math.Sign(f1)) (x1, f1) = (x3, f3);
                else (x2, f2) = (x3, f3);
                xOld = x3;
            }
            return MCZeroDetectionError.NO_CONVERGENCE;
        }

        private static MCZeroDetectionError secant(MCNumericZeroParameters p, List<MCScalar[]> rows)
        {
            double x0 = p.x1[0], x1 = p.x1[1], f0 = f(p, p.mcFct.fctStr, x0), f1 = f(p, p.mcFct.fctStr, x1);
            rows.Add(new[] { s(x0), s(f0) });
            rows.Add(new[] { s(x1), s(f1) });
            for (int i = 0; i < p.maxSteps; i++)
            {
                if (f1 == f0) return MCZeroDetectionError.DERIVATIVE_ZERO;
                double x2 = x1 - f1 * (x1 - x0) / (f1 - f0), f2 = f(p, p.mcFct.fctStr, x2);
                rows.Add(new[] { s(x2), s(f2) });
                if (converged(p, x1, x2, f2)) return found(p, x2, f2);
                (x0, f0, x1, f1) = (x1, f1, x2, f2);
            }
            return MCZeroDetectionError.NO_CONVERGENCE;
        }

        private static MCZeroDetectionError newton(MCNumericZeroParameters p, List<MCScalar[]> rows)
        {
            string dfStr = null;
            try
            {
                dfStr = new MCExpressionDerivative(new MCExpressionSimplify(p.mcExpressionEval)).derive(p.mcFct.fctStr, p.t.name, true, true).str;
            }
            catch (Exception e) when (!MCTask.isOperationCanceledException(e))
            {
                // no symbolic derivative: central differences below
            }
            Func<double, double> df = x => dfStr != null ? f(p, dfStr, x) :
                (f(p, p.mcFct.fctStr, x + 1e-6 * Math.Max(1, Math.Abs(x))) - f(p, p.mcFct.fctStr, x - 1e-6 * Math.Max(1, Math.Abs(x)))) / (2e-6 * Math.Max(1, Math.Abs(x)));
            double xn = p.x1[0], fx = f(p, p.mcFct.fctStr, xn);
            for (int i = 0; i < p.maxSteps; i++)
            {
                double d = df(xn);
                rows.Add(new[] { s(xn), s(fx), s(d) });
                if (Math.Abs(fx) <= p.zeroFxTolerance) return found(p, xn, fx);
                if (d == 0) return MCZeroDetectionError.DERIVATIVE_ZERO;
                double x = xn - fx / d;
                fx = f(p, p.mcFct.fctStr, x);
                if (converged(p, xn, x, fx))
                {
                    rows.Add(new[] { s(x), s(fx), null });
                    return found(p, x, fx);
                }
                xn = x;
            }
            return MCZeroDetectionError.NO_CONVERGENCE;
        }

        /// <summary>
        /// Bairstow: the two zeros of the factor found from p, q (one for a linear polynomial), or
        /// all zeros.
        /// </summary>
        private static MCZeroDetectionError bairstow(MCNumericZeroParameters p, List<MCScalar[]> rows)
        {
            double[] c;
            try
            {
                c = MCPolynom.getCoefficients(p.mcExpressionEval, p.mcFct.fctStr, p.t.name, false);
            }
            catch (MCPolynom.MCPolynomException)
            {
                return MCZeroDetectionError.NO_POLYNOM;
            }
            if (c.Length < 2) return MCZeroDetectionError.NO_POLYNOM;
            Complex[] roots;
            if (p.mcMethod == MCDetectionMethod.BAIRSTOW_ALL)
            {
                if (!bairstowAll(c, p.zeroFxTolerance, p.maxSteps, rows, out roots)) return MCZeroDetectionError.NO_CONVERGENCE;
            }
            else if (c.Length <= 3)
            {
                roots = lowDegreeRoots(c, rows, c);
            }
            else
            {
                double pp = p.x1[0], q = p.x1[1];
                double[] a = c.Reverse().Select(x => x / c[c.Length - 1]).ToArray();
                if (!bairstowFactor(a, ref pp, ref q, p.zeroFxTolerance, p.maxSteps, rows, c, out _)) return MCZeroDetectionError.NO_CONVERGENCE;
                roots = quadraticRoots(pp, q);
            }
            p.solution = roots.Select(MCExpressionEval.toScalar).ToArray();
            p.fx0 = roots.Select(z => MCExpressionEval.toScalar(horner(c, z))).ToArray();
            return MCZeroDetectionError.OK;
        }

        #region Bairstow
        private static Complex horner(double[] c, Complex z)
        {
            Complex r = 0;
            for (int k = c.Length - 1; k >= 0; k--) r = r * z + c[k];
            return r;
        }
        private static Complex[] quadraticRoots(double p, double q)
        {
            double d = p * p / 4 - q;
            if (d < 0) return new[] { new Complex(-p / 2, Math.Sqrt(-d)), new Complex(-p / 2, -Math.Sqrt(-d)) };
            double x = -p / 2 - (p < 0 ? -1 : 1) * Math.Sqrt(d);
            return x == 0 ? new Complex[] { 0, -p } : new Complex[] { x, q / x };
        }
        private static MCScalar[] row(double p, double q, Complex[] z, double[] org)
        {
            return new[] { new MCScalar(p), new MCScalar(q), MCExpressionEval.toScalar(z[0]), z.Length > 1 ? MCExpressionEval.toScalar(z[1]) : null,
                MCExpressionEval.toScalar(horner(org, z[0])), z.Length > 1 ? MCExpressionEval.toScalar(horner(org, z[1])) : null };
        }
        /// <summary>
        /// The zeros of a polynomial of degree 1 or 2 (coefficients from the lowest power).
        /// </summary>
        private static Complex[] lowDegreeRoots(double[] c, List<MCScalar[]> rows, double[] org)
        {
            Complex[] z = c.Length == 2 ? new Complex[] { -c[0] / c[1] } : quadraticRoots(c[1] / c[2], c[0] / c[2]);
            rows.Add(c.Length == 2 ? new[] { null, null, MCExpressionEval.toScalar(z[0]), null, MCExpressionEval.toScalar(horner(org, z[0])), null } :
                row(c[1] / c[2], c[0] / c[2], z, org));
            return z;
        }

        /// <summary>
        /// Bairstow's iteration for the factor t²+p*t+q of the monic polynomial a (highest power
        /// first, degree at least 3): Newton's method on the remainder. True when the remainder is
        /// within tol or the step is down to the rounding; quotient is a divided by the factor.
        /// </summary>
        private static bool bairstowFactor(double[] a, ref double p, ref double q, double tol, int maxSteps, List<MCScalar[]> rows, double[] org, out double[] quotient)
        {
            int n = a.Length - 1;
            double[] b = new double[n + 1], c = new double[n + 1];
            bool tiny = false;
            for (int step = 0; ; step++)
            {
                MCTask.cancellationToken.ThrowIfCancellationRequested();
                b[0] = a[0];
                b[1] = a[1] - p * b[0];
                for (int k = 2; k <= n; k++) b[k] = a[k] - p * b[k - 1] - q * b[k - 2];
                c[0] = b[0];
                c[1] = b[1] - p * c[0];
                for (int k = 2; k < n; k++) c[k] = b[k] - p * c[k - 1] - q * c[k - 2];
                rows.Add(row(p, q, quadraticRoots(p, q), org));
                quotient = b.Take(n - 1).ToArray();
                if (Math.Abs(b[n - 1]) + Math.Abs(b[n]) <= tol || tiny) return true;
                double det = c[n - 2] * c[n - 2] - c[n - 3] * c[n - 1];
                if (step >= maxSteps || det == 0 || double.IsNaN(det) || double.IsInfinity(det)) return false;
                double dp = (b[n - 1] * c[n - 2] - b[n] * c[n - 3]) / det, dq = (b[n] * c[n - 2] - b[n - 1] * c[n - 1]) / det;
                p += dp;
                q += dq;
                tiny = Math.Abs(dp) + Math.Abs(dq) <= 1e-14 * (1 + Math.Abs(p) + Math.Abs(q));
            }
        }

        /// <summary>
        /// All zeros of the polynomial c (coefficients from the lowest power): quadratic factors
        /// split off by Bairstow one after the other, each tried from several start values. False
        /// if a factor can't be found.
        /// </summary>
        internal static bool bairstowAll(double[] c, double tol, int maxSteps, List<MCScalar[]> rows, out Complex[] roots)
        {
            int deg = c.Length - 1;
            while (deg > 0 && c[deg] == 0) deg--;
            double[] org = c.Take(deg + 1).ToArray();
            double[] a = org.Reverse().Select(x => x / org[deg]).ToArray();
            List<Complex> found = new List<Complex>();
            Random rnd = new Random(1);
            while (a.Length > 3)
            {
                bool ok = false;
                for (int attempt = 0; attempt < 20 && !ok; attempt++)
                {
                    double p = attempt == 0 ? 0 : 4 * rnd.NextDouble() - 2, q = attempt == 0 ? 0 : 4 * rnd.NextDouble() - 2;
                    ok = bairstowFactor(a, ref p, ref q, tol, maxSteps, rows, org, out double[] quotient);
                    if (ok)
                    {
                        found.AddRange(quadraticRoots(p, q));
                        a = quotient;
                    }
                }
                if (!ok)
                {
                    roots = null;
                    return false;
                }
            }
            if (a.Length > 1) found.AddRange(lowDegreeRoots(a.Reverse().ToArray(), rows, org));
            roots = found.ToArray();
            return true;
        }
        #endregion Bairstow
    }
}
