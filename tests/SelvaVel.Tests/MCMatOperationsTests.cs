/*
 * Tests the matrix, 3D-vector and A*x = B calculations by calling MCMat directly. The `mat` helper
 * builds row-major operands and registers them in `ml`, the matrix list that every simplifier
 * built by `simp` shares with `sl` (which holds κ = 2) and `fl`. Results are compared element by
 * element as Complex arrays, via `val`, `c` and `mul`, within an absolute tolerance. Symbolic
 * results are checked after `plausibility`. The constructor installs `opt` as the main options and
 * resets the cancellation token before each test, because the cancellation test leaves the token
 * set until its last line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using SelvaVel;
using Xunit;

/// <summary>
/// The jobs of the matrix, 3D-vector and A*x = B windows, called as their workers call MCMat,
/// then the error paths.
/// </summary>
public class MCMatOperationsTests
{
    private readonly MCOptions opt = new MCOptions();
    private readonly List<MCScalar> sl = new List<MCScalar>();
    private readonly List<MCMat> ml = new List<MCMat>();
    private readonly List<MCFct> fl = new List<MCFct>();

    public MCMatOperationsTests()
    {
        // The MCMat calls below take their tolerances and step counts from `opt`, so `opt` is
        // installed as the main options before any call. Two tests also change `opt` later.
        MCOptions.setMainOptionElement(opt);
        // This clears any cancellation left by another test. Without it, every calculation here
        // would throw OperationCanceledException, as `CancelledTaskStopsTheCalculation` shows.
        MCTask.resetCtsAndToken();
        // This is `sl[0]`, the factor that `scalarProduct` and `scalarProduct3D` use. Its value 2
        // gives the doubled results, and its name appears in the symbolic expressions.
        sl.Add(new MCScalar("κ", 2.0, MCScalar.MCScalarType.VARIABLE));
    }

    /// <summary>
    /// A list matrix; an element given as text is a draft with that expression.
    /// </summary>
    private MCMat mat(string name, int rows, params object[] e)
    {
        // Column count is the element count divided by `rows`, so callers pass whole rows. The
        // last flag is true only for a three-element column such as (1, 2, 2).
        MCMat m = new MCMat(name, rows, e.Length / rows, rows == 3 && e.Length == 3);
        for (int i = 0; i < e.Length; i++)
        {
            m.m[i / m.columns, i % m.columns] = e[i] is string s ? new MCScalar(string.Empty, MCScalar.MCScalarType.DRAFT) { str_value = s } : new MCScalar(Convert.ToDouble(e[i]));
        }
        // The matrix is registered in `ml` so that simplifiers from `simp` see it by name.
        ml.Add(m);
        return m;
    }
    private static Complex[,] val(MCMat m)
    {
        Complex[,] r = new Complex[m.rows, m.columns];
        // A complex element contributes its `z_value`, a real one its `d_value`, so real and
        // complex results compare alike.
        for (int i = 0; i < m.rows; i++) for (int k = 0; k < m.columns; k++) r[i, k] = m.m[i, k].isComplex() ? m.m[i, k].z_value : m.m[i, k].d_value;
        return r;
    }
    private static Complex[,] mul(Complex[,] a, Complex[,] b)
    {
        Complex[,] r = new Complex[a.GetLength(0), b.GetLength(1)];
        // This is a plain triple-loop product. The inner index runs over `b`'s rows, which must
        // equal `a`'s columns.
        for (int i = 0; i < r.GetLength(0); i++) for (int k = 0; k < r.GetLength(1); k++) for (int j = 0; j < b.GetLength(0); j++) r[i, k] += a[i, j] * b[j, k];
        return r;
    }
    private static void near(Complex[,] expected, Complex[,] actual, double tol = 1e-9)
    {
        Assert.Equal(expected.GetLength(0), actual.GetLength(0));
        Assert.Equal(expected.GetLength(1), actual.GetLength(1));
        // The difference is compared with an absolute bound, not a relative one. The failure
        // message names the position and both values.
        for (int i = 0; i < expected.GetLength(0); i++) for (int k = 0; k < expected.GetLength(1); k++) Assert.True(Complex.Abs(expected[i, k] - actual[i, k]) < tol, $"[{i},{k}]: {expected[i, k]} != {actual[i, k]}");
    }
    private static Complex[,] c(int rows, params double[] e)
    {
        Complex[,] r = new Complex[rows, e.Length / rows];
        // Elements fill the array in row-major order, like in `mat`.
        for (int i = 0; i < e.Length; i++) r[i / r.GetLength(1), i % r.GetLength(1)] = e[i];
        return r;
    }
    /// <summary>
    /// Diagonal positions of an n×n matrix in row-major order are the indices divisible by n+1; for
    /// n = 3 these are 0, 4 and 8.
    /// </summary>
    private static Complex[,] identity(int n) { return c(n, Enumerable.Range(0, n * n).Select(i => i % (n + 1) == 0 ? 1.0 : 0).ToArray()); }
    private MCExpressionSimplify simp() { return new MCExpressionSimplify(sl, ml, fl); }
    /// <summary>
    /// Symbolic results go through this before the tests read their expression strings.
    /// </summary>
    private void plausibility(MCMat m) { new MCExpressionPlausibility(simp(), MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL).checkPlausibility(m); }

    [Fact]
    public void BasicOperationsAndTranspose()
    {
        // B's element [1, 1] is the draft "x", so adding B keeps that element symbolic.
        MCMat A = mat("A", 2, 1, 2, 3, 4), B = mat("B", 2, 0, 1, 1, "x"), C = new MCMat("AB");
        // The worked product is [[1,2],[3,4]]·[[5,6],[7,8]] = [[1·5+2·7, 1·6+2·8], [3·5+4·7,
        // 3·6+4·8]] = [[19,22],[43,50]]. The result keeps the target's name "AB".
        Assert.Equal(MCMat.MCMatError.OK, MCMat.matProduct(A, mat("B2", 2, 5, 6, 7, 8), C, null));
        near(c(2, 19, 22, 43, 50), val(C));
        Assert.Equal("AB", C.name);
        Assert.Equal(MCMat.MCMatError.OK, MCMat.scalarProduct(A, sl[0], C, null));
        near(c(2, 2, 4, 6, 8), val(C));
        // Symbolically κ stays a name and the draft element x stays in the expression.
        Assert.Equal(MCMat.MCMatError.OK, MCMat.scalarProduct(A, sl[0], C, simp()));
        plausibility(C);
        // The expression keeps κ as a name, while `d_value` carries the number 2·2 = 4.
        Assert.Equal("2*κ", C.m[0, 1].str_value);
        Assert.Equal(4.0, C.m[0, 1].d_value);
        Assert.Equal(MCMat.MCMatError.OK, MCMat.add(A, B, C, simp()));
        plausibility(C);
        // The element is 4 + x, and it stays DRAFT because x has no value.
        Assert.Equal("x+4", C.m[1, 1].str_value);
        Assert.Equal(MCScalar.MCScalarType.DRAFT, C.m[1, 1].scalarType);
        Assert.Equal(MCMat.MCMatError.OK, MCMat.minus(A, mat("B3", 2, 1, 1, 1, 1), C, null));
        near(c(2, 0, 1, 2, 3), val(C));
        // Transposing keeps the elements' expressions.
        MCMat T = new MCMat("B_T");
        // The 1×3 row [1, x, 3] becomes a 3×1 column, and the draft x moves to [1, 0].
        Assert.Equal(MCMat.MCMatError.NO_ERR, MCMat.transpose(mat("D", 1, 1, "x", 3), T));
        Assert.Equal(3, T.rows);
        Assert.Equal("x", T.m[1, 0].str_value);
        // Operands that don't fit the operation.
        Assert.Equal(MCMat.MCMatError.ERROR_UNKNOWN_METHOD, MCMat.add(A, T, C, null));
        Assert.Equal(MCMat.MCMatError.ERROR_UNKNOWN_METHOD, MCMat.matProduct(A, T, C, null));
    }

    [Fact]
    public void InverseByEachMethodAndSymbolic()
    {
        // The determinant is -1 and [0, 0] = 2 is non-zero, so each of the four methods, Gauss
        // without pivoting included, can invert it.
        MCMat A = mat("A", 3, 2, 1, 1, 1, 3, 2, 1, 0, 0);
        foreach (MCMat.MCMatSolveAlg alg in new[] { MCMat.MCMatSolveAlg.SOLVE_TYPE_G, MCMat.MCMatSolveAlg.SOLVE_TYPE_GJ, MCMat.MCMatSolveAlg.SOLVE_TYPE_GJP, MCMat.MCMatSolveAlg.SOLVE_TYPE_DET })
        {
            MCMat inv = new MCMat("A_Inv");
            Assert.Equal(MCMat.MCMatError.NONE, MCMat.inverse(A, inv, alg, opt.toleranceForInverseCalculation, null, 0));
            // Each result is checked by A·inv ≈ I, not against fixed entries, so equal inverses
            // reached by different routes all pass.
            near(identity(3), mul(val(A), val(inv)));
        }
        // Without pivoting the zero at [0,0] stops Gauss; a singular matrix stops every method.
        Assert.Equal(MCMat.MCMatError.ERROR_SINGULARITY, MCMat.inverse(mat("P", 2, 0, 1, 1, 0), new MCMat("X"), MCMat.MCMatSolveAlg.SOLVE_TYPE_G, opt.toleranceForInverseCalculation, null, 0));
        // [[1,2],[2,4]] has determinant 1·4 − 2·2 = 0, so even the pivoting method reports
        // singularity.
        Assert.Equal(MCMat.MCMatError.ERROR_SINGULARITY, MCMat.inverse(mat("S", 2, 1, 2, 2, 4), new MCMat("X"), MCMat.MCMatSolveAlg.SOLVE_TYPE_GJP, opt.toleranceForInverseCalculation, null, 0));
        MCMat symInv = new MCMat("Y");
        // The expected inverse of [[x,1],[0,1]] is [[1/x, −1/x],[0,1]]. Check:
        // [[x,1],[0,1]]·[[1/x,−1/x],[0,1]] = [[1, −1+1],[0,1]] = I.
        Assert.Equal(MCMat.MCMatError.NONE, MCMat.inverse(mat("D", 2, "x", 1, 0, 1), symInv, opt.algInverse, opt.toleranceForInverseCalculation, simp(), 0));
        plausibility(symInv);
        Assert.Equal("1/x", symInv.m[0, 0].str_value);
        Assert.Equal("-1/x", symInv.m[0, 1].str_value);
    }

    [Fact]
    public void PseudoInverseOfRankDeficientAndFullRankMatrices()
    {
        MCMat pInv = new MCMat("A_PInv");
        MCMat A = mat("A", 3, 1, 2, 2, 4, 3, 6);
        Assert.True(A.goesForLeftInverse());
        Assert.Equal(MCMat.MCMatError.OK, MCMat.pseudoInverse(A, pInv, opt.algInverse, opt.toleranceForInverseCalculation, null, 0));
        near(c(2, 1 / 70.0, 2 / 70.0, 3 / 70.0, 2 / 70.0, 4 / 70.0, 6 / 70.0), val(pInv));
        // R is 2×3 with independent rows, so R·R⁺ must be the 2×2 identity. This holds for the
        // numeric and the symbolic route alike.
        MCMat R = mat("R", 2, 1, 0, 1, 0, 1, 1);
        Assert.True(R.goesForRightInverse());
        Assert.Equal(MCMat.MCMatError.OK, MCMat.pseudoInverse(R, pInv, MCMat.MCMatSolveAlg.SOLVE_TYPE_G, opt.toleranceForInverseCalculation, null, 0));
        near(identity(2), mul(val(R), val(pInv)));
        Assert.Equal(MCMat.MCMatError.OK, MCMat.pseudoInverse(R, pInv, opt.algInverse, opt.toleranceForInverseCalculation, simp(), 0));
        plausibility(pInv);
        near(identity(2), mul(val(R), val(pInv)));
    }

    [Fact]
    public void LUDecompositionAndSingularMatrix()
    {
        // This is the same 3×3 matrix as in the determinant test. Its zero at [0, 0] makes a row
        // exchange show up in P.
        MCMat A = mat("A", 3, 0, 2, 1, 1, 1, 0, 2, 0, 3), P = new MCMat("P"), L = new MCMat("L"), R = new MCMat("R");
        MCScalar detA = new MCScalar("det_A", MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL), detP = new MCScalar(0.0), detL = new MCScalar(0.0), detR = new MCScalar(0.0);
        Assert.Equal(MCMat.MCMatError.OK, MCMat.LU_Factorization(P, A, L, R, detP, detA, detL, detR, opt.toleranceForSolver));
        // The factorization must satisfy P·A = L·R.
        near(mul(val(P), val(A)), mul(val(L), val(R)));
        // L has a unit diagonal and zeros above it. R has zeros below its diagonal.
        Assert.True(L.m[2, 2].d_value == 1 && L.m[0, 2].d_value == 0 && R.m[2, 0].d_value == 0);
        Assert.Equal(-8.0, detA.d_value, 9);
        // det(A) equals the product of the three factors' determinants: −8 here, with the sign
        // carried by det(P).
        Assert.Equal(detA.d_value, detP.d_value * detL.d_value * detR.d_value, 9);
        Assert.Equal("det_A", detA.name);
        // A singular matrix leaves P, L, R as they are and gives det(A) = 0.
        detA.d_value = 7;
        Assert.Equal(MCMat.MCMatError.ERROR_SINGULARITY, MCMat.LU_Factorization(P, mat("S", 2, 1, 2, 2, 4), L, R, detP, detA, detL, detR, opt.toleranceForSolver));
        Assert.Equal(0.0, detA.d_value);
        // P still has the 3 rows from the earlier 3×3 factorization, which shows it was not
        // rewritten.
        Assert.Equal(3, P.rows);
    }

    [Fact]
    public void DeterminantByEachMethodAgrees()
    {
        MCMat A4 = mat("A4", 4, 2, 1, 0, 3, 1, 0, 2, 1, 4, 1, 1, 0, 0, 2, 1, 1);
        foreach (MCMat A in new[] { A4, mat("A3", 3, 0, 2, 1, 1, 1, 0, 2, 0, 3) })
        {
            // The 3×3 case is worked by the first row: 0·(3−0) − 2·(3−0) + 1·(0−2) = −8.
            double expected = A.rows == 4 ? -48 : -8;
            // Method numbers 0 to 3 are cast to MCMatDetAlg. Only the last one gets a simplifier;
            // the others get null.
            for (int alg = 0; alg <= 3; alg++)
            {
                MCScalar det = new MCScalar("det_A", MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
                MCExpressionSimplify s = alg == 3 ? simp() : null;
                // The result is written into the scalar passed by ref, and the scalar keeps its
                // name "det_A".
                Assert.Equal(MCMat.MCMatError.OK, MCMat.determinant(A, ref det, (MCMat.MCMatDetAlg)alg, opt.toleranceForDeterminant, s, 0));
                Assert.Equal(expected, det.d_value, 9);
                Assert.Equal("det_A", det.name);
            }
        }
        MCScalar d = new MCScalar("d", MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
        // det([[x,1],[κ,3]]) = 3·x − 1·κ. The result stays DRAFT because x has no value.
        Assert.Equal(MCMat.MCMatError.OK, MCMat.determinant(mat("X", 2, "x", 1, "κ", 3), ref d, MCMat.MCMatDetAlg.DET_TYPE_SYMBOLIC, opt.toleranceForDeterminant, simp(), 0));
        Assert.Equal("3*x-κ", new MCExpressionPlausibility(simp(), MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL).checkPlausibility(d.getStringValue(MCOptions.MCPrecision.DISPLAY)));
        Assert.Equal(MCScalar.MCScalarType.DRAFT, d.scalarType);
        // A 1×2 matrix has no determinant.
        Assert.Equal(MCMat.MCMatError.ERROR_UNKNOWN_METHOD, MCMat.determinant(mat("N", 1, 1, 2), ref d, MCMat.MCMatDetAlg.DET_TYPE_AUTO, opt.toleranceForDeterminant, null, 0));
    }

    [Fact]
    public void EigenvaluesOfSymmetricAndRotationMatrix()
    {
        MCMat A = mat("A", 3, 2, -1, 0, -1, 2, -1, 0, -1, 2);
        // The tridiagonal matrix with 2 on the diagonal and −1 beside it has the eigenvalues 2+√2,
        // 2 and 2−√2. Both methods must list them in this order.
        Complex[,] expected = c(3, 2 + Math.Sqrt(2), 2, 2 - Math.Sqrt(2));
        MCMat evs = new MCMat("λ");
        Assert.Equal(MCMat.MCMatError.OK, MCMat.calc_Eigenvalues_QRMethod(A, null, null, evs, opt.toleranceForQREigenvalues, opt.qrSteps, opt.qrDeltaPercentage));
        near(expected, val(evs));
        MCPolynom.MCZeroDetectionParameters zdp = new MCPolynom.MCZeroDetectionParameters();
        zdp.getParamsForEvsCalculation(opt);
        Assert.Equal(MCMat.MCMatError.OK, MCMat.calc_Eigenvalues_PolynomMethod(A, evs, zdp));
        near(expected, val(evs));
        // Complex pair of a real matrix.
        Assert.Equal(MCMat.MCMatError.OK, MCMat.calc_Eigenvalues_QRMethod(mat("D", 2, 0, -1, 1, 0), null, null, evs, opt.toleranceForQREigenvalues, opt.qrSteps, opt.qrDeltaPercentage));
        near(new Complex[,] { { Complex.ImaginaryOne }, { -Complex.ImaginaryOne } }, val(evs));
        // Step limits.
        Assert.Equal(MCMat.MCMatError.ERROR_ILL_CONDITIONED, MCMat.calc_Eigenvalues_QRMethod(A, null, null, evs, opt.toleranceForQREigenvalues, 0, opt.qrDeltaPercentage));
        opt.maxPolynomEvsSteps = 2;
        zdp.getParamsForEvsCalculation(opt);
        Assert.Equal(MCMat.MCMatError.ERROR_NOT_CONVERGENT_YET, MCMat.calc_Eigenvalues_PolynomMethod(A, evs, zdp));
    }

    /// <summary>
    /// The eigenvector worker for all λ: each λ's columns, kept when not null and independent.
    /// </summary>
    [Theory]
    [InlineData(MCMat.MCMatEigenvectorAlg.FIRST_ALG_GJP)]
    [InlineData(MCMat.MCMatEigenvectorAlg.SECOND_ALG_PSEUDOINVERSE)]
    public void EigenvectorsForAllEigenvalues(MCMat.MCMatEigenvectorAlg alg)
    {
        MCMat A = mat("A", 3, 2, 0, 0, 0, 3, 1, 0, 1, 3), evs = new MCMat("λ");
        Assert.Equal(MCMat.MCMatError.OK, MCMat.calc_Eigenvalues_QRMethod(A, null, null, evs, opt.toleranceForQREigenvalues, opt.qrSteps, opt.qrDeltaPercentage));
        List<MCMat> kept = new List<MCMat>();
        MCMat helpMat = new MCMat("eVector");
        for (int i = 0; i < evs.rows; i++)
        {
            // A λ within a relative distance of an earlier one (|λᵢ − λⱼ| ≤
            // |λᵢ|·eigenvaluesDifferencePercentage) is skipped. Its vectors already come from the
            // earlier λ.
            bool duplicate = Enumerable.Range(0, i).Any(j => MCScalar.abs(evs.m[i, 0] - evs.m[j, 0]) <= MCScalar.abs(evs.m[i, 0]) * opt.eigenvaluesDifferencePercentage);
            if (duplicate) continue;
            evs.m[i, 0].alterGanzzahlWithTolerance(opt.eigenvaluesGanzzahlTolerance);
            MCMat.MCMatError rc = alg == MCMat.MCMatEigenvectorAlg.FIRST_ALG_GJP ? MCMat.calc_Eigenvectors_setGJP(A, evs.m[i, 0], helpMat, opt.toleranceForEigenvectorsGJP) :
                MCMat.calc_Eigenvectors_PseudoInverse(A, evs.m[i, 0], helpMat, opt.toleranceForEigenvectorsPseudoInv);
            Assert.Equal(MCMat.MCMatError.OK, rc);
            // Collecting stops once there are as many vectors as A has columns.
            for (int j = 0; kept.Count < A.columns && j < helpMat.columns; j++)
            {
                MCMat v = new MCMat("tmpEVec_" + i + "_" + j, helpMat.rows, 1);
                for (int k = 0; k < helpMat.rows; k++) v.m[k, 0] = helpMat.m[k, j];
                // A column is kept only if it is not a null vector and it is linearly independent
                // of the vectors already kept.
                if (!v.isNullVector(opt.toleranceForEigenvectorsIsNullvector) && MCMat.isLinearIndependent(kept, v, opt.toleranceForEigenvectorsLinearIndependence) == MCMat.MCMatError.OK) kept.Add(v);
                Complex[,] av = mul(val(A), val(v));
                // Every column, kept or not, must satisfy A·v = λ·v in its real parts.
                near(new Complex[,] { { av[0, 0] }, { av[1, 0] }, { av[2, 0] } }, new Complex[,] { { evs.m[i, 0].d_value * v.m[0, 0].d_value }, { evs.m[i, 0].d_value * v.m[1, 0].d_value }, { evs.m[i, 0].d_value * v.m[2, 0].d_value } });
            }
        }
        Assert.Equal(3, kept.Count);
        // λ = 3 is no eigenvalue.
        Assert.Equal(MCMat.MCMatError.ERROR_IN_EIGENVALUEPROBLEM, MCMat.calc_Eigenvectors_setGJP(A, new MCScalar(3.0), helpMat, opt.toleranceForEigenvectorsGJP));
        Assert.Equal(MCMat.MCMatError.ERROR_IN_EIGENVALUEPROBLEM, MCMat.calc_Eigenvectors_PseudoInverse(A, new MCScalar(3.0), helpMat, opt.toleranceForEigenvectorsPseudoInv));
    }

    [Fact]
    public void VectorOperations()
    {
        // |a| = √(1+4+4) = 3. b's third element is the draft x.
        MCMat a = mat("a", 3, 1, 2, 2), b = mat("b", 3, 0, 1, "x"), r = new MCMat("ab");
        MCScalar len = new MCScalar("len_a", MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
        Assert.Equal(MCMat.MCMatError.NONE, MCMat.length3D(a, ref len, null, 0));
        Assert.Equal(3.0, len.d_value, 12);
        Assert.Equal(MCMat.MCMatError.NONE, MCMat.length3D(a, ref len, simp(), 0));
        Assert.Equal(3.0, len.d_value, 12);
        MCMat b2 = mat("b2", 3, 0, 1, 3);
        // a × b2 = (2·3 − 2·1, 2·0 − 1·3, 1·1 − 2·0) = (4, −3, 1).
        Assert.Equal(MCMat.MCMatError.NOERROR, MCMat.crossProduct3D(a, b2, r, null));
        near(c(3, 4, -3, 1), val(r));
        Assert.True(r.is3dVector);
        MCScalar s = new MCScalar("s", MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
        // a · b2 = 0 + 2 + 6 = 8, and a · b = 0 + 2 + 2x = 2x + 2.
        Assert.Equal(MCMat.MCMatError.NOERROR, MCMat.dotProduct3D(a, b2, ref s, null));
        Assert.Equal(8.0, s.d_value);
        Assert.Equal(MCMat.MCMatError.NOERROR, MCMat.dotProduct3D(a, b, ref s, simp()));
        Assert.Equal("2*x+2", new MCExpressionPlausibility(simp(), MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL).checkPlausibility(s.str_value));
        // Each element is scaled by κ = 2.
        Assert.Equal(MCMat.MCMatError.NOERROR, MCMat.scalarProduct3D(a, sl[0], r, null));
        near(c(3, 2, 4, 4), val(r));
        Assert.Equal(MCMat.MCMatError.NOERROR, MCMat.add3D(a, b2, r, null));
        near(c(3, 1, 3, 5), val(r));
        Assert.Equal(MCMat.MCMatError.NOERROR, MCMat.minus3D(a, b2, r, null));
        near(c(3, 1, 1, -1), val(r));
        // A 1×3 row is not accepted as a 3D vector.
        Assert.Equal(MCMat.MCMatError.ERROR_UNKNOWN_METHOD, MCMat.add3D(a, mat("M", 1, 1, 2, 3), r, null));
    }

    /// <summary>
    /// The A*x = B window's worker with each method.
    /// </summary>
    private MCMat.MCMatError solve(MCMat A, MCMat X, MCMat B, MCMat.MCMatSolveAlg alg, MCSolvingAxbIterativeParameters it = null)
    {
        // Without given parameters the defaults of a new MCSolvingAxbIterativeParameters apply.
        // The error-path tests rely on these.
        it = it ?? new MCSolvingAxbIterativeParameters();
        // Only the symbolic determinant method gets a simplifier.
        return MCMat.solve(A, X, B, alg, opt.toleranceForSolver, alg == MCMat.MCMatSolveAlg.SOLVE_TYPE_SYMBOLIC_DET ? simp() : null, it.maxSteps, it.deltaPercentage, it.sorOmega);
    }

    [Fact]
    public void SolveByEachMethodAgreesWithTheDirectSolution()
    {
        // Diagonally dominant, so the iterative methods converge.
        MCMat A = mat("A", 3, 4, 1, 0, 1, 5, 2, 0, 2, 6), B = mat("B", 3, 5, 8, 8, 1, 2, 3);
        MCSolvingAxbIterativeParameters it = new MCSolvingAxbIterativeParameters();
        it.getIterativeParametersFromOptions(opt);
        it.sorOmega = 1.2;
        // Method numbers 0 to 10 are cast to MCMatSolveAlg, and every one must reproduce B as A·X.
        for (int alg = 0; alg <= 10; alg++)
        {
            MCMat X = new MCMat("xs");
            Assert.Equal(MCMat.MCMatError.NONE, solve(A, X, B, (MCMat.MCMatSolveAlg)alg, it));
            if (alg == 10) plausibility(X);
            // The looser 1e-6 leaves room for the iterative methods, which stop at a convergence
            // threshold.
            near(val(B), mul(val(A), val(X)), 1e-6);
        }
        // Symbolic Cramer with a draft element.
        MCMat Xs = new MCMat("xs");
        // With diag(x, 2) and right side (1, 4), Cramer's rule gives x₁ = 1/x and x₂ = 4/2 = 2.
        Assert.Equal(MCMat.MCMatError.NONE, solve(mat("D", 2, "x", 0, 0, 2), Xs, mat("E", 2, 1, 4), MCMat.MCMatSolveAlg.SOLVE_TYPE_SYMBOLIC_DET));
        plausibility(Xs);
        Assert.Equal("1/x", Xs.m[0, 0].str_value);
    }

    [Fact]
    public void SolveErrorPaths()
    {
        // X starts as a 1×1 matrix holding 9, so a solve that touches it shows up.
        MCMat S = mat("S", 2, 1, 2, 2, 4), B = mat("B", 2, 1, 1), X = mat("xs", 1, 9);
        // Methods 0 to 6 are each expected to report the singularity of S.
        for (int alg = 0; alg <= 6; alg++) Assert.Equal(MCMat.MCMatError.ERROR_SINGULARITY, solve(S, X, B, (MCMat.MCMatSolveAlg)alg));
        Assert.Equal(MCMat.MCMatError.ERROR_SINGULARITY, solve(S, X, B, MCMat.MCMatSolveAlg.SOLVE_TYPE_SYMBOLIC_DET));
        // [[0,1],[1,0]] is regular, but Jacobi divides by its zero diagonal.
        Assert.Equal(MCMat.MCMatError.ERROR_SINGULARITY, solve(mat("Z", 2, 0, 1, 1, 0), X, B, MCMat.MCMatSolveAlg.SOLVE_TYPE_JACOBI));
        // A failed solve leaves X as it was.
        Assert.Equal(9.0, X.m[0, 0].d_value);
        // B has 3 rows while S has 2.
        Assert.Equal(MCMat.MCMatError.ERROR_UNKNOWN_METHOD, solve(S, X, mat("B3", 3, 1, 1, 1), MCMat.MCMatSolveAlg.SOLVE_TYPE_GJP));
        // Not diagonally dominant: Jacobi diverges and stops at the step limit with its last step in X.
        MCSolvingAxbIterativeParameters it = new MCSolvingAxbIterativeParameters { maxSteps = 20 };
        Assert.Equal(MCMat.MCMatError.ERROR_NOT_CONVERGENT_YET, solve(mat("W", 2, 1, 3, 2, 1), X, B, MCMat.MCMatSolveAlg.SOLVE_TYPE_JACOBI, it));
        // Here X has been rewritten to 2 rows, unlike after the singular cases above.
        Assert.Equal(2, X.rows);
    }

    [Fact]
    public void CancelledTaskStopsTheCalculation()
    {
        MCMat A = mat("A", 3, 4, 1, 0, 1, 5, 2, 0, 2, 6), B = mat("B", 3, 5, 8, 8);
        // The task never completes. After this call the following calculations throw
        // OperationCanceledException instead of returning an error code.
        Assert.True(MCTask.questionForCancellation(new TaskCompletionSource<bool>().Task));
        Assert.ThrowsAny<OperationCanceledException>(() => solve(A, new MCMat("xs"), B, MCMat.MCMatSolveAlg.SOLVE_TYPE_GAUSS_SEIDEL));
        Assert.ThrowsAny<OperationCanceledException>(() => MCMat.calc_Eigenvalues_QRMethod(A, null, null, new MCMat("λ"), opt.toleranceForQREigenvalues, opt.qrSteps, opt.qrDeltaPercentage));
        // The reset comes last so that the token is clear again after this test.
        MCTask.resetCtsAndToken();
    }
}
