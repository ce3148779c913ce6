using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace SelvaVel
{
    /// <summary>
    /// The operations of the matrix, 3D-vector and A*x = B windows. Each fills the result it is
    /// handed (size and elements; the name stays) and returns OK, or the error value the window
    /// shows: operands that don't fit the operation give ERROR_UNKNOWN_METHOD, as the windows use
    /// it, a pivot within the tolerance ERROR_SINGULARITY. A simplifier (simp) makes an operation
    /// symbolic: it runs element by element on the expression tree against simp's lists, where the
    /// operands stand under their names; null computes with the elements' values. level is the
    /// nesting depth of the call (0 from the windows). Long loops honour MCTask.cancellationToken.
    /// </summary>
    public partial class MCMat
    {
        public bool goesForLeftInverse() { return rows > columns; }
        public bool goesForRightInverse() { return rows < columns; }

        public static bool isIterativeSolver(MCMatSolveAlg alg)
        {
            return alg == MCMatSolveAlg.SOLVE_TYPE_JACOBI || alg == MCMatSolveAlg.SOLVE_TYPE_GAUSS_SEIDEL || alg == MCMatSolveAlg.SOLVE_TYPE_SOR;
        }
        public static bool isSymbolicSolver(MCMatSolveAlg alg) { return alg == MCMatSolveAlg.SOLVE_TYPE_SYMBOLIC_DET; }

        #region basic operations
        public static MCMatError matProduct(MCMat A, MCMat B, MCMat C, MCExpressionSimplify simp)
        {
            return A.columns != B.rows ? MCMatError.ERROR_UNKNOWN_METHOD : setMat(C, calc(simp, false, A, B, null, "a*b"));
        }
        public static MCMatError scalarProduct(MCMat A, MCScalar k, MCMat C, MCExpressionSimplify simp)
        {
            return setMat(C, calc(simp, false, A, null, k, "k*a"));
        }
        public static MCMatError add(MCMat A, MCMat B, MCMat C, MCExpressionSimplify simp)
        {
            return !sameSize(A, B) ? MCMatError.ERROR_UNKNOWN_METHOD : setMat(C, calc(simp, false, A, B, null, "a+b"));
        }
        public static MCMatError minus(MCMat A, MCMat B, MCMat C, MCExpressionSimplify simp)
        {
            return !sameSize(A, B) ? MCMatError.ERROR_UNKNOWN_METHOD : setMat(C, calc(simp, false, A, B, null, "a-b"));
        }
        /// <summary>
        /// T takes copies of A's elements, expressions included.
        /// </summary>
        public static MCMatError transpose(MCMat A, MCMat T)
        {
            MCScalar[,] e = new MCScalar[A.columns, A.rows];
            for (int i = 0; i < A.rows; i++) for (int k = 0; k < A.columns; k++) e[k, i] = A.m[i, k].getCopy();
            return setMat(T, e);
        }
        private static bool sameSize(MCMat A, MCMat B) { return A.rows == B.rows && A.columns == B.columns; }
        #endregion basic operations

        #region 3D vectors
        /// <summary>
        /// The vector operations use the first 3 components of a 3D vector (3x1 or 4x1).
        /// </summary>
        public static MCMatError length3D(MCMat v, ref MCScalar len, MCExpressionSimplify simp, int level)
        {
            return !is3D(v) ? MCMatError.ERROR_UNKNOWN_METHOD : setScalar(len, calc(simp, true, v, null, null, "Len(a)")[0, 0], simp);
        }
        public static MCMatError crossProduct3D(MCMat a, MCMat b, MCMat c, MCExpressionSimplify simp)
        {
            return !is3D(a) || !is3D(b) ? MCMatError.ERROR_UNKNOWN_METHOD : setMat(c, calc(simp, true, a, b, null, "a2*b3-a3*b2", "a3*b1-a1*b3", "a1*b2-a2*b1"), true);
        }
        public static MCMatError dotProduct3D(MCMat a, MCMat b, ref MCScalar s, MCExpressionSimplify simp)
        {
            return !is3D(a) || !is3D(b) ? MCMatError.ERROR_UNKNOWN_METHOD : setScalar(s, calc(simp, true, a, b, null, "a1*b1+a2*b2+a3*b3")[0, 0], simp);
        }
        public static MCMatError scalarProduct3D(MCMat a, MCScalar k, MCMat c, MCExpressionSimplify simp)
        {
            return !is3D(a) ? MCMatError.ERROR_UNKNOWN_METHOD : setMat(c, calc(simp, true, a, null, k, "k*a"), true);
        }
        public static MCMatError add3D(MCMat a, MCMat b, MCMat c, MCExpressionSimplify simp)
        {
            return !is3D(a) || !is3D(b) ? MCMatError.ERROR_UNKNOWN_METHOD : setMat(c, calc(simp, true, a, b, null, "a+b"), true);
        }
        public static MCMatError minus3D(MCMat a, MCMat b, MCMat c, MCExpressionSimplify simp)
        {
            return !is3D(a) || !is3D(b) ? MCMatError.ERROR_UNKNOWN_METHOD : setMat(c, calc(simp, true, a, b, null, "a-b"), true);
        }
        private static bool is3D(MCMat v) { return v.columns == 1 && v.rows >= 3; }
        #endregion 3D vectors

        #region determinant, inverse, LU decomposition
        /// <summary>
        /// DET_TYPE_AUTO takes the definition up to 3x3, else the LU decomposition; a numeric
        /// determinant within tol is 0. DET_TYPE_SYMBOLIC needs simp.
        /// </summary>
        public static MCMatError determinant(MCMat A, ref MCScalar det, MCMatDetAlg alg, double tol, MCExpressionSimplify simp, int level)
        {
            if (!A.isQuadratic()) return MCMatError.ERROR_UNKNOWN_METHOD;
            if (alg == MCMatDetAlg.DET_TYPE_SYMBOLIC) return setScalar(det, calc(simp, false, A, null, null, "det(a)")[0, 0], simp);
            if (alg == MCMatDetAlg.DET_TYPE_AUTO) alg = A.rows <= 3 ? MCMatDetAlg.DET_TYPE_RECURSIVE : MCMatDetAlg.DET_TYPE_LR;
            if (alg != MCMatDetAlg.DET_TYPE_RECURSIVE && alg != MCMatDetAlg.DET_TYPE_LR) return MCMatError.ERROR_UNKNOWN_METHOD;
            Complex d = alg == MCMatDetAlg.DET_TYPE_RECURSIVE ? laplace(values(A)) : detLR(values(A), tol);
            return setScalar(det, MCExpressionEval.toScalar(Complex.Abs(d) <= tol ? 0 : d), null);
        }
        /// <summary>
        /// Numerically A*Inv = E solved by alg (a direct method); symbolically the adjugate divided
        /// by the determinant.
        /// </summary>
        public static MCMatError inverse(MCMat A, MCMat Inv, MCMatSolveAlg alg, double tol, MCExpressionSimplify simp, int level)
        {
            if (!A.isQuadratic()) return MCMatError.ERROR_UNKNOWN_METHOD;
            if (simp != null) return setMat(Inv, calc(simp, false, A, null, null, "Inv(a)"));
            MCMatError rc = solveDirect(values(A), identity(A.rows), out Complex[,] x, alg, tol);
            return rc == MCMatError.OK ? setMat(Inv, x) : rc;
        }
        /// <summary>
        /// The Moore-Penrose inverse. Numerically from the full-rank factorization A = C*F (C the
        /// pivot columns of A, F the rows of its reduced echelon form, rank decided with tol):
        /// PInv = F^H*(F*F^H)^-1*(C^H*C)^-1*C^H, the inner inverses by alg, so a rank-deficient A
        /// has one as well. Symbolically the left inverse (A^T*A)^-1*A^T for more rows than
        /// columns, else the right inverse A^T*(A*A^T)^-1.
        /// </summary>
        public static MCMatError pseudoInverse(MCMat A, MCMat PInv, MCMatSolveAlg alg, double tol, MCExpressionSimplify simp, int level)
        {
            if (simp != null) return setMat(PInv, calc(simp, false, A, null, null, A.goesForLeftInverse() ? "Inv(Tp(a)*a)*Tp(a)" : "Tp(a)*Inv(a*Tp(a))"));
            Complex[,] p = pseudoInverse(values(A), alg, tol);
            return p == null ? MCMatError.ERROR_SINGULARITY : setMat(PInv, p);
        }
        /// <summary>
        /// P*A = L*R with row pivoting: P a permutation, L lower triangular with unit diagonal, R
        /// upper triangular; the determinants are written into the scalars handed in. P, L and R
        /// may be A itself. A pivot within tol leaves P, L and R as they are, sets det(A) to 0 and
        /// gives ERROR_SINGULARITY.
        /// </summary>
        public static MCMatError LU_Factorization(MCMat P, MCMat A, MCMat L, MCMat R, MCScalar detP, MCScalar detA, MCScalar detL, MCScalar detR, double tol)
        {
            if (!A.isQuadratic()) return MCMatError.ERROR_UNKNOWN_METHOD;
            int n = A.rows;
            Complex[,] lr = decomposeLR(values(A), tol, out int[] perm, out int sign);
            if (lr == null)
            {
                setScalar(detA, new MCScalar(0.0), null);
                return MCMatError.ERROR_SINGULARITY;
            }
            Complex[,] p = new Complex[n, n], l = new Complex[n, n], r = new Complex[n, n];
            Complex dR = 1;
            for (int i = 0; i < n; i++)
            {
                p[i, perm[i]] = 1;
                dR *= lr[i, i];
                for (int k = 0; k < n; k++)
                {
                    l[i, k] = i > k ? lr[i, k] : i == k ? 1 : 0;
                    r[i, k] = i <= k ? lr[i, k] : 0;
                }
            }
            setMat(P, p);
            setMat(L, l);
            setMat(R, r);
            setScalar(detP, new MCScalar(sign), null);
            setScalar(detL, new MCScalar(1.0), null);
            setScalar(detR, MCExpressionEval.toScalar(dR), null);
            return setScalar(detA, MCExpressionEval.toScalar(sign * dR), null);
        }
        #endregion determinant, inverse, LU decomposition

        #region A*X = B
        /// <summary>
        /// Solves A*X = B (A n x n, B n x k) by alg; tol is the zero pivot. The iterative methods
        /// start from X = 0 and end when the change between two steps is at most deltaPercentage %
        /// of the largest element, or after maxSteps with ERROR_NOT_CONVERGENT_YET and the last
        /// step in X; SOR relaxes with omega. SOLVE_TYPE_SYMBOLIC_DET is Cramer's rule with simp.
        /// X may be A or B; it is only written with a result.
        /// </summary>
        public static MCMatError solve(MCMat A, MCMat X, MCMat B, MCMatSolveAlg alg, double tol, MCExpressionSimplify simp, int maxSteps, double deltaPercentage, double omega)
        {
            if (!A.isQuadratic() || A.rows != B.rows) return MCMatError.ERROR_UNKNOWN_METHOD;
            if (isSymbolicSolver(alg)) return cramer(A, X, B, simp);
            Complex[,] x;
            MCMatError rc = isIterativeSolver(alg) ? iterate(values(A), values(B), out x, alg, tol, maxSteps, deltaPercentage, omega) :
                solveDirect(values(A), values(B), out x, alg, tol);
            if (x != null) setMat(X, x);
            return rc;
        }

        private static MCMatError solveDirect(Complex[,] a, Complex[,] b, out Complex[,] x, MCMatSolveAlg alg, double tol)
        {
            switch (alg)
            {
                case MCMatSolveAlg.SOLVE_TYPE_G: x = gauss(a, b, false, false, tol); break;
                case MCMatSolveAlg.SOLVE_TYPE_GJ: x = gauss(a, b, false, true, tol); break;
                case MCMatSolveAlg.SOLVE_TYPE_GP: x = gauss(a, b, true, false, tol); break;
                case MCMatSolveAlg.SOLVE_TYPE_GJP: x = gauss(a, b, true, true, tol); break;
                case MCMatSolveAlg.SOLVE_TYPE_INVERSE:
                    x = gauss(a, identity(a.GetLength(0)), true, true, tol);
                    if (x != null) x = mul(x, b);
                    break;
                case MCMatSolveAlg.SOLVE_TYPE_DET: x = cramer(a, b, m => detLR(m, tol), d => Complex.Abs(d) <= tol, Complex.Divide); break;
                case MCMatSolveAlg.SOLVE_TYPE_LR: x = solveLR(a, b, tol); break;
                default:
                    x = null;
                    return MCMatError.ERROR_UNKNOWN_METHOD;
            }
            return x == null ? MCMatError.ERROR_SINGULARITY : MCMatError.OK;
        }

        /// <summary>
        /// Gauss elimination on [a | b], with or without choosing the largest pivot of the column,
        /// and Gauss-Jordan (eliminating above the pivot too); then back substitution. null if a
        /// pivot is within tol.
        /// </summary>
        internal static Complex[,] gauss(Complex[,] a0, Complex[,] b0, bool pivoting, bool jordan, double tol)
        {
            Complex[,] a = (Complex[,])a0.Clone(), b = (Complex[,])b0.Clone();
            int n = a.GetLength(0), k = b.GetLength(1);
            for (int c = 0; c < n; c++)
            {
                MCTask.cancellationToken.ThrowIfCancellationRequested();
                int p = c;
                for (int i = c + 1; pivoting && i < n; i++) if (Complex.Abs(a[i, c]) > Complex.Abs(a[p, c])) p = i;
                if (Complex.Abs(a[p, c]) <= tol) return null;
                swapRows(a, p, c);
                swapRows(b, p, c);
                for (int i = jordan ? 0 : c + 1; i < n; i++)
                {
                    if (i == c) continue;
                    Complex f = a[i, c] / a[c, c];
                    for (int j = c; j < n; j++) a[i, j] -= f * a[c, j];
                    for (int j = 0; j < k; j++) b[i, j] -= f * b[c, j];
                }
            }
            Complex[,] x = new Complex[n, k];
            for (int i = n - 1; i >= 0; i--)
            {
                for (int j = 0; j < k; j++)
                {
                    Complex s = b[i, j];
                    for (int l = i + 1; l < n; l++) s -= a[i, l] * x[l, j];
                    x[i, j] = s / a[i, i];
                }
            }
            return x;
        }
        /// <summary>
        /// Cramer's rule: x_ij = det(a with column i replaced by column j of b) / det(a); null if
        /// det(a) is zero.
        /// </summary>
        private static T[,] cramer<T>(T[,] a, T[,] b, Func<T[,], T> det, Func<T, bool> isZero, Func<T, T, T> div)
        {
            int n = a.GetLength(0), k = b.GetLength(1);
            T d = det(a);
            if (isZero(d)) return null;
            T[,] x = new T[n, k];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < k; j++)
                {
                    T[,] ai = (T[,])a.Clone();
                    for (int r = 0; r < n; r++) ai[r, i] = b[r, j];
                    x[i, j] = div(det(ai), d);
                }
            }
            return x;
        }
        /// <summary>
        /// Cramer's rule on the expression tree; a determinant that simplifies to 0 is singular.
        /// </summary>
        private static MCMatError cramer(MCMat A, MCMat X, MCMat B, MCExpressionSimplify simp)
        {
            MCExprSymbolicEngine e = new MCExprSymbolicEngine(simp);
            Func<MCExprNode[,], MCExprNode> det = m => e.walk(MCExprNode.parse("det(m)"), new Dictionary<string, MCExprValue<MCExprNode>> { { "m", new MCExprValue<MCExprNode>(m) } }, 0).s;
            MCExprNode[,] x = cramer(e.walk(new MCExprSym(A.name), null, 0).m, e.walk(new MCExprSym(B.name), null, 0).m, det, d => MCExprNode.isNum(d, 0), MCExprNode.div);
            return x == null ? MCMatError.ERROR_SINGULARITY : setMat(X, toScalars(new MCExprValue<MCExprNode>(x), MCExpressionSimplify.toScalar));
        }
        private static Complex[,] solveLR(Complex[,] a, Complex[,] b, double tol)
        {
            Complex[,] lr = decomposeLR(a, tol, out int[] perm, out _);
            if (lr == null) return null;
            int n = a.GetLength(0), k = b.GetLength(1);
            Complex[,] x = new Complex[n, k];
            for (int j = 0; j < k; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    x[i, j] = b[perm[i], j];
                    for (int l = 0; l < i; l++) x[i, j] -= lr[i, l] * x[l, j];
                }
                for (int i = n - 1; i >= 0; i--)
                {
                    for (int l = i + 1; l < n; l++) x[i, j] -= lr[i, l] * x[l, j];
                    x[i, j] /= lr[i, i];
                }
            }
            return x;
        }
        /// <summary>
        /// Jacobi (all of a step from the last one), Gauss-Seidel (each new value at once) and SOR
        /// (Gauss-Seidel relaxed by omega). The diagonal is used as it is; an element within tol
        /// gives ERROR_SINGULARITY.
        /// </summary>
        private static MCMatError iterate(Complex[,] a, Complex[,] b, out Complex[,] x, MCMatSolveAlg alg, double tol, int maxSteps, double deltaPercentage, double omega)
        {
            int n = a.GetLength(0), k = b.GetLength(1);
            x = null;
            for (int i = 0; i < n; i++) if (Complex.Abs(a[i, i]) <= tol) return MCMatError.ERROR_SINGULARITY;
            x = new Complex[n, k];
            double w = alg == MCMatSolveAlg.SOLVE_TYPE_SOR ? omega : 1;
            for (int step = 0; step < maxSteps; step++)
            {
                MCTask.cancellationToken.ThrowIfCancellationRequested();
                Complex[,] last = (Complex[,])x.Clone();
                double change = 0, size = 0;
                for (int j = 0; j < k; j++)
                {
                    for (int i = 0; i < n; i++)
                    {
                        Complex s = b[i, j];
                        for (int l = 0; l < n; l++) if (l != i) s -= a[i, l] * (alg == MCMatSolveAlg.SOLVE_TYPE_JACOBI ? last[l, j] : x[l, j]);
                        x[i, j] = (1 - w) * last[i, j] + w * s / a[i, i];
                        change = Math.Max(change, Complex.Abs(x[i, j] - last[i, j]));
                        size = Math.Max(size, Complex.Abs(x[i, j]));
                    }
                }
                if (change <= deltaPercentage / 100 * size) return MCMatError.OK;
            }
            return MCMatError.ERROR_NOT_CONVERGENT_YET;
        }
        #endregion A*X = B

        #region helpers
        /// <summary>
        /// The value of expression(s) with A and B bound to a and b and k to k: numerically with
        /// simp null, else symbolically through simp (see MCExprSymbolicEngine: an element is its
        /// number or the expression of a draft, a scalar its name unless its value is fixed). For
        /// 3D vectors a and b are the first 3 components and a1..a3, b1..b3 their elements.
        /// Several expressions give a column.
        /// </summary>
        private static MCScalar[,] calc(MCExpressionSimplify simp, bool vector3D, MCMat A, MCMat B, MCScalar k, params string[] expressions)
        {
            if (simp != null) return toScalars(calc(new MCExprSymbolicEngine(simp), vector3D, A, B, k, expressions), MCExpressionSimplify.toScalar);
            MCExpressionEval eval = new MCExpressionEval(k == null ? null : new List<MCScalar> { k }, new[] { A, B }.Where(x => x != null).ToList(), null);
            return toScalars(calc(new MCExprNumericEngine(eval), vector3D, A, B, k, expressions), MCExpressionEval.toScalar);
        }
        private static MCExprValue<T> calc<T>(MCExprEngine<T> e, bool vector3D, MCMat A, MCMat B, MCScalar k, string[] expressions)
        {
            Dictionary<string, MCExprValue<T>> bound = new Dictionary<string, MCExprValue<T>>();
            foreach ((string n, MCMat m) in new[] { ("a", A), ("b", B) }.Where(x => x.Item2 != null))
            {
                T[,] v = e.walk(new MCExprSym(m.name), null, 0).m;
                if (vector3D)
                {
                    v = new T[,] { { v[0, 0] }, { v[1, 0] }, { v[2, 0] } };
                    for (int i = 0; i < 3; i++) bound[n + (i + 1)] = new MCExprValue<T>(v[i, 0]);
                }
                bound[n] = new MCExprValue<T>(v);
            }
            if (k != null) bound["k"] = e.walk(new MCExprSym(k.name), null, 0);
            if (expressions.Length == 1) return e.walk(MCExprNode.parse(expressions[0]), bound, 0);
            T[,] r = new T[expressions.Length, 1];
            for (int i = 0; i < expressions.Length; i++) r[i, 0] = e.walk(MCExprNode.parse(expressions[i]), bound, 0).s;
            return new MCExprValue<T>(r);
        }
        private static MCScalar[,] toScalars<T>(MCExprValue<T> v, Func<T, MCScalar> toScalar)
        {
            T[,] m = v.isMatrix ? v.m : new T[,] { { v.s } };
            MCScalar[,] r = new MCScalar[m.GetLength(0), m.GetLength(1)];
            for (int i = 0; i < r.GetLength(0); i++) for (int k = 0; k < r.GetLength(1); k++) r[i, k] = toScalar(m[i, k]);
            return r;
        }
        /// <summary>
        /// The values of A's elements; a draft has none.
        /// </summary>
        private static Complex[,] values(MCMat A)
        {
            return new MCExprNumericEngine(new MCExpressionEval(null, new List<MCMat> { A }, null)).walk(new MCExprSym(A.name), null, 0).m;
        }

        /// <summary>
        /// M takes size and elements; its name stays.
        /// </summary>
        private static MCMatError setMat(MCMat M, MCScalar[,] e, bool vector3D = false)
        {
            M.rows = e.GetLength(0);
            M.columns = e.GetLength(1);
            M.is3dVector = vector3D;
            M.m = e;
            return MCMatError.OK;
        }
        private static MCMatError setMat(MCMat M, Complex[,] v)
        {
            return setMat(M, toScalars(new MCExprValue<Complex>(v), MCExpressionEval.toScalar));
        }
        /// <summary>
        /// s takes value's number and expression; its name stays. A symbolic expression gets its
        /// value where simp can compute it, else s is a draft.
        /// </summary>
        private static MCMatError setScalar(MCScalar s, MCScalar value, MCExpressionSimplify simp)
        {
            s.str_value = value.str_value;
            s.getNumericValueFrom(value);
            bool draft = value.scalarType == MCScalar.MCScalarType.DRAFT;
            if (draft)
            {
                try
                {
                    s.getNumericValueFrom(simp.eval(value.str_value).mcScalar);
                    draft = false;
                }
                catch (Exception e) when (!MCTask.isOperationCanceledException(e)) { }
            }
            if (draft || s.scalarType == MCScalar.MCScalarType.DRAFT) s.scalarType = draft ? MCScalar.MCScalarType.DRAFT : MCScalar.MCScalarType.INTERMEDIATE;
            return MCMatError.OK;
        }

        private static Complex[,] identity(int n)
        {
            Complex[,] e = new Complex[n, n];
            for (int i = 0; i < n; i++) e[i, i] = 1;
            return e;
        }
        private static Complex[,] mul(Complex[,] a, Complex[,] b)
        {
            Complex[,] r = new Complex[a.GetLength(0), b.GetLength(1)];
            for (int i = 0; i < r.GetLength(0); i++)
                for (int k = 0; k < r.GetLength(1); k++)
                    for (int j = 0; j < a.GetLength(1); j++) r[i, k] += a[i, j] * b[j, k];
            return r;
        }
        /// <summary>
        /// The conjugate transpose.
        /// </summary>
        private static Complex[,] adjoint(Complex[,] a)
        {
            Complex[,] r = new Complex[a.GetLength(1), a.GetLength(0)];
            for (int i = 0; i < a.GetLength(0); i++) for (int k = 0; k < a.GetLength(1); k++) r[k, i] = Complex.Conjugate(a[i, k]);
            return r;
        }
        private static void swapRows(Complex[,] a, int p, int k)
        {
            for (int j = 0; p != k && j < a.GetLength(1); j++) (a[p, j], a[k, j]) = (a[k, j], a[p, j]);
        }

        /// <summary>
        /// Determinant by the definition: expansion along the first row.
        /// </summary>
        private static Complex laplace(Complex[,] a)
        {
            int n = a.GetLength(0);
            if (n == 0) return 1;
            Complex d = 0;
            for (int j = 0; j < n; j++)
            {
                MCTask.cancellationToken.ThrowIfCancellationRequested();
                if (a[0, j] == 0) continue;
                d += (j % 2 == 0 ? 1 : -1) * a[0, j] * laplace(MCExprEngine<Complex>.minor(a, 0, j));
            }
            return d;
        }
        /// <summary>
        /// L and R of P*A = L*R in one matrix (L below the unit diagonal), the row of A in each
        /// row (perm) and the sign of P; null if a pivot is within tol.
        /// </summary>
        private static Complex[,] decomposeLR(Complex[,] a0, double tol, out int[] perm, out int sign)
        {
            Complex[,] a = (Complex[,])a0.Clone();
            int n = a.GetLength(0);
            perm = Enumerable.Range(0, n).ToArray();
            sign = 1;
            for (int k = 0; k < n; k++)
            {
                MCTask.cancellationToken.ThrowIfCancellationRequested();
                int p = k;
                for (int i = k + 1; i < n; i++) if (Complex.Abs(a[i, k]) > Complex.Abs(a[p, k])) p = i;
                if (Complex.Abs(a[p, k]) <= tol) return null;
                if (p != k)
                {
                    swapRows(a, p, k);
                    (perm[p], perm[k]) = (perm[k], perm[p]);
                    sign = -sign;
                }
                for (int i = k + 1; i < n; i++)
                {
                    a[i, k] /= a[k, k];
                    for (int j = k + 1; j < n; j++) a[i, j] -= a[i, k] * a[k, j];
                }
            }
            return a;
        }
        /// <summary>
        /// 0 if a pivot is within tol.
        /// </summary>
        internal static Complex detLR(Complex[,] a, double tol)
        {
            Complex[,] lr = decomposeLR(a, tol, out _, out int sign);
            Complex d = sign;
            for (int i = 0; lr != null && i < a.GetLength(0); i++) d *= lr[i, i];
            return lr == null ? 0 : d;
        }
        /// <summary>
        /// The reduced row echelon form by Gauss-Jordan with the largest pivot of each column; a
        /// column whose pivot is within tol stays free. pivots are the pivot columns, one per row.
        /// </summary>
        private static Complex[,] echelon(Complex[,] a0, double tol, out List<int> pivots)
        {
            Complex[,] a = (Complex[,])a0.Clone();
            int m = a.GetLength(0), n = a.GetLength(1);
            pivots = new List<int>();
            for (int c = 0; c < n && pivots.Count < m; c++)
            {
                MCTask.cancellationToken.ThrowIfCancellationRequested();
                int row = pivots.Count, p = row;
                for (int i = row + 1; i < m; i++) if (Complex.Abs(a[i, c]) > Complex.Abs(a[p, c])) p = i;
                if (Complex.Abs(a[p, c]) <= tol) continue;
                swapRows(a, p, row);
                Complex piv = a[row, c];
                for (int j = 0; j < n; j++) a[row, j] /= piv;
                for (int i = 0; i < m; i++)
                {
                    Complex f = a[i, c];
                    if (i == row || f == 0) continue;
                    for (int j = 0; j < n; j++) a[i, j] -= f * a[row, j];
                }
                pivots.Add(c);
            }
            return a;
        }
        /// <summary>
        /// See pseudoInverse; null if an inner inverse fails.
        /// </summary>
        private static Complex[,] pseudoInverse(Complex[,] a, MCMatSolveAlg alg, double tol)
        {
            int m = a.GetLength(0), n = a.GetLength(1);
            Complex[,] rref = echelon(a, tol, out List<int> pivots);
            int r = pivots.Count;
            if (r == 0) return new Complex[n, m];
            Complex[,] c = new Complex[m, r], f = new Complex[r, n];
            for (int k = 0; k < r; k++)
            {
                for (int i = 0; i < m; i++) c[i, k] = a[i, pivots[k]];
                for (int j = 0; j < n; j++) f[k, j] = rref[k, j];
            }
            if (solveDirect(mul(f, adjoint(f)), identity(r), out Complex[,] ff, alg, tol) != MCMatError.OK ||
                solveDirect(mul(adjoint(c), c), identity(r), out Complex[,] cc, alg, tol) != MCMatError.OK) return null;
            return mul(mul(adjoint(f), ff), mul(cc, adjoint(c)));
        }
        #endregion helpers
    }
}
