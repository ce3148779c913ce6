using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SelvaVel
{
    /// <summary>
    /// Eigenvalues and eigenvectors, numerically (see MCMatOperations.cs for the conventions).
    /// Eigenvalues come as a column Evs, sorted by real part from the largest down, and are
    /// checked at the end: A - λE must have a pivot within Const_checkTolerance (relative to the
    /// size of A), else ERROR_RESULT_APPARENTLY_FALSE.
    /// </summary>
    public partial class MCMat
    {
        private const double Const_checkTolerance = 1e-6;

        /// <summary>
        /// Shifted QR iteration (Wilkinson shift, complex, so complex pairs of a real matrix
        /// separate). The last row of the active block is split off when its elements left of
        /// the diagonal are within tol, or when its diagonal element changes by at most
        /// deltaPercentage % in a step; maxSteps steps per eigenvalue, else ERROR_ILL_CONDITIONED.
        /// H1 and H2 are not used.
        /// </summary>
        public static MCMatError calc_Eigenvalues_QRMethod(MCMat A, MCMat H1, MCMat H2, MCMat Evs, double tol, int maxSteps, double deltaPercentage)
        {
            if (!A.isQuadratic()) return MCMatError.ERROR_UNKNOWN_METHOD;
            Complex[,] a = values(A);
            Complex[] ev = new Complex[A.rows];
            for (int m = A.rows; m > 0; m--)
            {
                for (int step = 0; m > 1; step++)
                {
                    double left = Enumerable.Range(0, m - 1).Max(j => Complex.Abs(a[m - 1, j]));
                    if (left <= tol * Math.Max(1, Complex.Abs(a[m - 1, m - 1]))) break;
                    if (step >= maxSteps) return MCMatError.ERROR_ILL_CONDITIONED;
                    MCTask.cancellationToken.ThrowIfCancellationRequested();
                    Complex last = a[m - 1, m - 1];
                    qrStep(a, m);
                    if (Complex.Abs(a[m - 1, m - 1] - last) <= deltaPercentage / 100 * Complex.Abs(a[m - 1, m - 1])) break;
                }
                ev[m - 1] = a[m - 1, m - 1];
            }
            return setEigenvalues(A, Evs, ev, tol);
        }
        /// <summary>
        /// One step on the leading m x m block: a - μE = Q*R by Householder reflections, then
        /// a = R*Q + μE, with μ the eigenvalue of the last 2x2 block nearer its last element.
        /// </summary>
        private static void qrStep(Complex[,] a, int m)
        {
            Complex p = a[m - 2, m - 2], s = a[m - 1, m - 1], root = Complex.Sqrt((p - s) * (p - s) / 4 + a[m - 2, m - 1] * a[m - 1, m - 2]);
            Complex mu = (p + s) / 2 + root, mu2 = (p + s) / 2 - root;
            if (Complex.Abs(mu2 - s) < Complex.Abs(mu - s)) mu = mu2;
            Complex[,] r = new Complex[m, m], q = new Complex[m, m];
            for (int i = 0; i < m; i++)
            {
                q[i, i] = 1;
                for (int k = 0; k < m; k++) r[i, k] = a[i, k] - (i == k ? mu : 0);
            }
            for (int k = 0; k < m - 1; k++)
            {
                double norm = Math.Sqrt(Enumerable.Range(k, m - k).Sum(i => r[i, k].Magnitude * r[i, k].Magnitude));
                if (norm == 0) continue;
                Complex alpha = -(r[k, k] == 0 ? 1 : r[k, k] / r[k, k].Magnitude) * norm;
                Complex[] v = new Complex[m];
                for (int i = k; i < m; i++) v[i] = r[i, k] - (i == k ? alpha : 0);
                double vn = Math.Sqrt(v.Sum(x => x.Magnitude * x.Magnitude));
                if (vn == 0) continue;
                for (int i = k; i < m; i++) v[i] /= vn;
                for (int j = 0; j < m; j++)
                {
                    Complex t = 0;
                    for (int i = k; i < m; i++) t += Complex.Conjugate(v[i]) * r[i, j];
                    for (int i = k; i < m; i++) r[i, j] -= 2 * v[i] * t;
                }
                for (int i = 0; i < m; i++)
                {
                    Complex t = 0;
                    for (int j = k; j < m; j++) t += q[i, j] * v[j];
                    for (int j = k; j < m; j++) q[i, j] -= 2 * t * Complex.Conjugate(v[j]);
                }
            }
            for (int i = 0; i < m; i++)
            {
                for (int k = 0; k < m; k++)
                {
                    Complex t = i == k ? mu : 0;
                    for (int j = i; j < m; j++) t += r[i, j] * q[j, k];
                    a[i, k] = t;
                }
            }
        }

        /// <summary>
        /// The characteristic polynomial det(λE - A) by Faddeev-LeVerrier, its roots by the
        /// Durand-Kerner iteration: it ends when no root moves by more than p.tolerance (relative
        /// for roots beyond 1) in a step, else after p.maxSteps with ERROR_NOT_CONVERGENT_YET.
        /// </summary>
        public static MCMatError calc_Eigenvalues_PolynomMethod(MCMat A, MCMat Evs, MCPolynom.MCZeroDetectionParameters p)
        {
            if (!A.isQuadratic()) return MCMatError.ERROR_UNKNOWN_METHOD;
            Complex[,] a = values(A);
            int n = A.rows;
            Complex[] c = new Complex[n + 1];
            c[n] = 1;
            Complex[,] mk = new Complex[n, n];
            for (int k = 1; k <= n; k++)
            {
                MCTask.cancellationToken.ThrowIfCancellationRequested();
                mk = mul(a, mk);
                for (int i = 0; i < n; i++) mk[i, i] += c[n - k + 1];
                Complex[,] am = mul(a, mk);
                c[n - k] = -Enumerable.Range(0, n).Aggregate(Complex.Zero, (t, i) => t + am[i, i]) / k;
            }
            double radius = 1 + c.Take(n).Select(Complex.Abs).DefaultIfEmpty(0).Max();
            Complex[] z = Enumerable.Range(0, n).Select(k => radius * Complex.Pow(new Complex(0.4, 0.9), k)).ToArray();
            for (int step = 0; ; step++)
            {
                if (step >= p.maxSteps) return MCMatError.ERROR_NOT_CONVERGENT_YET;
                MCTask.cancellationToken.ThrowIfCancellationRequested();
                double change = 0;
                for (int i = 0; i < n; i++)
                {
                    Complex value = c.Reverse().Aggregate(Complex.Zero, (t, x) => t * z[i] + x), den = 1;
                    for (int j = 0; j < n; j++) if (j != i) den *= z[i] - z[j];
                    Complex dz = value / den;
                    z[i] -= dz;
                    change = Math.Max(change, Complex.Abs(dz) / Math.Max(1, Complex.Abs(z[i])));
                }
                if (change <= p.tolerance) break;
            }
            return setEigenvalues(A, Evs, z, p.tolerance);
        }

        /// <summary>
        /// Evs n x 1, sorted; an imaginary part within tol (relative beyond 1) is dropped.
        /// </summary>
        private static MCMatError setEigenvalues(MCMat A, MCMat Evs, Complex[] ev, double tol)
        {
            ev = ev.Select(x => Math.Abs(x.Imaginary) <= tol * Math.Max(1, x.Magnitude) ? new Complex(x.Real, 0) : x)
                .OrderByDescending(x => Math.Round(x.Real, 9)).ThenByDescending(x => x.Imaginary).ToArray();
            Complex[,] a = values(A);
            if (ev.Any(x => !isEigenvalue(a, x))) return MCMatError.ERROR_RESULT_APPARENTLY_FALSE;
            Complex[,] v = new Complex[ev.Length, 1];
            for (int i = 0; i < ev.Length; i++) v[i, 0] = ev[i];
            return setMat(Evs, v);
        }
        private static bool isEigenvalue(Complex[,] a, Complex lambda)
        {
            return decomposeLR(shifted(a, lambda), Const_checkTolerance * Math.Max(1, norm(a)), out _, out _) == null;
        }
        /// <summary>
        /// a - λE.
        /// </summary>
        private static Complex[,] shifted(Complex[,] a, Complex lambda)
        {
            Complex[,] r = (Complex[,])a.Clone();
            for (int i = 0; i < a.GetLength(0); i++) r[i, i] -= lambda;
            return r;
        }
        /// <summary>
        /// The row-sum norm.
        /// </summary>
        private static double norm(Complex[,] a)
        {
            return Enumerable.Range(0, a.GetLength(0)).Select(i => Enumerable.Range(0, a.GetLength(1)).Sum(k => Complex.Abs(a[i, k]))).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// The kernel of A - λE by Gauss-Jordan with pivoting, rank decided with tol (relative to the
        /// size of A): each free unknown in turn is set to 1 and the others to 0, one column of V
        /// each. ERROR_IN_EIGENVALUEPROBLEM if A - λE is regular.
        /// </summary>
        public static MCMatError calc_Eigenvectors_setGJP(MCMat A, MCScalar lambda, MCMat V, double tol)
        {
            if (!A.isQuadratic()) return MCMatError.ERROR_UNKNOWN_METHOD;
            int n = A.rows;
            Complex[,] a = values(A), rref = echelon(shifted(a, lambda.getComplexValue()), tol * Math.Max(1, norm(a)), out List<int> pivots);
            List<int> free = Enumerable.Range(0, n).Except(pivots).ToList();
            if (free.Count == 0) return MCMatError.ERROR_IN_EIGENVALUEPROBLEM;
            Complex[,] v = new Complex[n, free.Count];
            for (int k = 0; k < free.Count; k++)
            {
                v[free[k], k] = 1;
                for (int r = 0; r < pivots.Count; r++) v[pivots[r], k] = -rref[r, free[k]];
            }
            return setEigenvectors(a, lambda, V, v);
        }
        /// <summary>
        /// The columns of E - M⁺*M with M = A - λE (the projection onto the kernel of M, M⁺ the
        /// pseudoinverse with rank decided by tol relative to the size of A); some may be null or
        /// dependent.
        /// ERROR_IN_EIGENVALUEPROBLEM if M is regular.
        /// </summary>
        public static MCMatError calc_Eigenvectors_PseudoInverse(MCMat A, MCScalar lambda, MCMat V, double tol)
        {
            if (!A.isQuadratic()) return MCMatError.ERROR_UNKNOWN_METHOD;
            int n = A.rows;
            Complex[,] a = values(A), m = shifted(a, lambda.getComplexValue());
            tol *= Math.Max(1, norm(a));
            echelon(m, tol, out List<int> pivots);
            if (pivots.Count == n) return MCMatError.ERROR_IN_EIGENVALUEPROBLEM;
            Complex[,] pInv = pseudoInverse(m, MCMatSolveAlg.SOLVE_TYPE_GJP, tol);
            if (pInv == null) return MCMatError.ERROR_IN_EIGENVALUEPROBLEM;
            Complex[,] v = mul(pInv, m);
            for (int i = 0; i < n; i++) for (int k = 0; k < n; k++) v[i, k] = (i == k ? 1 : 0) - v[i, k];
            return setEigenvectors(a, lambda, V, v);
        }
        /// <summary>
        /// ERROR_RESULT_APPARENTLY_FALSE if the columns v miss A*v = λ*v by more than
        /// Const_checkTolerance (relative to the sizes of A and of the largest element of v).
        /// </summary>
        private static MCMatError setEigenvectors(Complex[,] a, MCScalar lambda, MCMat V, Complex[,] v)
        {
            double size = v.Cast<Complex>().Max(Complex.Abs);
            if (mul(shifted(a, lambda.getComplexValue()), v).Cast<Complex>().Any(x => Complex.Abs(x) > Const_checkTolerance * Math.Max(1, norm(a)) * size)) return MCMatError.ERROR_RESULT_APPARENTLY_FALSE;
            return setMat(V, v);
        }

        /// <summary>
        /// True if every element is within tol.
        /// </summary>
        public bool isNullVector(double tol)
        {
            return m.Cast<MCScalar>().All(x => MCScalar.abs(x) <= tol);
        }
        /// <summary>
        /// OK if v, scaled like the vectors to length 1, is not in their span within tol (rank of
        /// all of them by Gauss-Jordan with pivoting), else ERROR_SINGULARITY.
        /// </summary>
        public static MCMatError isLinearIndependent(List<MCMat> vectors, MCMat v, double tol)
        {
            List<MCMat> all = vectors.Concat(new[] { v }).ToList();
            Complex[,] a = new Complex[v.rows, all.Count];
            for (int k = 0; k < all.Count; k++)
            {
                double length = Math.Sqrt(all[k].m.Cast<MCScalar>().Sum(x => MCScalar.abs(x) * MCScalar.abs(x)));
                for (int i = 0; i < v.rows; i++) a[i, k] = all[k].m[i, 0].getComplexValue() / (length == 0 ? 1 : length);
            }
            echelon(a, tol, out List<int> pivots);
            return pivots.Count == all.Count ? MCMatError.OK : MCMatError.ERROR_SINGULARITY;
        }
    }
}
