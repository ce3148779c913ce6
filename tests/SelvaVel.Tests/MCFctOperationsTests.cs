/*
 * Runs the function operations of the core (symbolic and numeric differentiation, numeric and
 * symbolic integration, zero detection, polynomial division and partial fractions), building their
 * parameter objects the way the operation windows fill them, and then drives their error paths.
 * Every evaluator is built over the instance's shared scalar, matrix and function lists. Those
 * start with only the variables x = 1.3 and y = 0.7, and a test adds the matrices and functions it
 * needs. Several asserts check that x still holds 1.3 after a numeric routine has varied it. The
 * helpers zeroParameters, partialFractions and poles assemble the inputs and post-processing that
 * more than one test needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelvaVel;
using Xunit;
using Method = SelvaVel.MCIntegrationParameters.MCIntegrationMethod;
using IntRc = SelvaVel.MCIntegration.MCIntegrationReturnCode;
using ZeroMethod = SelvaVel.MCZeroDetection.MCDetectionMethod;
using ZeroRc = SelvaVel.MCZeroDetection.MCZeroDetectionError;
using PolRc = SelvaVel.MCPolynom.MCPolynomOperationError;

/// <summary>
/// Operationen > Funktionen: differentiation, integration, zeros, polynomial division and partial
/// fractions, called as the workers of the windows call the core, then the error paths.
/// </summary>
public class MCFctOperationsTests
{
    /// <summary>
    /// The symbol lists handed to every evaluator; xUnit builds a new instance for each test, so
    /// additions to ml and fl never carry over between tests.
    /// </summary>
    private readonly List<MCScalar> sl = new List<MCScalar>();
    private readonly List<MCMat> ml = new List<MCMat>();
    private readonly List<MCFct> fl = new List<MCFct>();
    /// <summary>
    /// 1.3 is the point at which numeric derivatives are taken and the value that numeric routines
    /// must restore when they finish.
    /// </summary>
    private readonly MCScalar x = new MCScalar("x", 1.3, MCScalar.MCScalarType.VARIABLE);
    private readonly MCScalar y = new MCScalar("y", 0.7, MCScalar.MCScalarType.VARIABLE);

    public MCFctOperationsTests()
    {
        // Both calls run before any evaluator is built, so each test works with fresh default
        // options.
        MCOptions.setMainOptionElement(new MCOptions());
        MCTask.resetCtsAndToken();
        sl.Add(x);
        sl.Add(y);
    }

    /// <summary>
    /// MCWindowOpFctDiff.symbolicActionWorker / numericActionWorker with one and two variables,
    /// scalar and matrix.
    /// </summary>
    [Fact]
    public void Differentiate_SymbolicAndNumericAgree()
    {
        MCExpressionSimplify simp = new MCExpressionSimplify(sl, ml, fl);
        MCExpressionDerivative der = new MCExpressionDerivative(simp);
        // The input goes through the same preparation the window applies; the expected derivative
        // strings show the prepared form without spaces.
        string f = MCExpression.prepareForProcessing("pow(x, 3) * sin(x)");
        Assert.False(simp.containsMatrix(f));
        // Product rule: d/dx x³·sin x = 3x²·sin x + x³·cos x, which is the exact string the
        // symbolic result must match.
        MCExpressionDerivative.MCDerResult r = der.derive(f, "x", true, true);
        Assert.Equal("3*pow(x,2)*sin(x)+pow(x,3)*cos(x)", r.str);
        // Evaluating the symbolic derivative at the current x = 1.3 gives the reference value for
        // the numeric derivative below.
        double value = new MCExpressionEval(simp).eval(r.str, 0).mcScalar.d_value;

        // n is the order of the derivative, and m[0] holds the variable of the first
        // differentiation.
        MCNumericDerivativeParameters p = new MCNumericDerivativeParameters { n = 1 };
        p.m[0] = new MCNumericDerivativeParameters.MCElement { diffVarScalar = x };
        p.mcFct = new MCFct("FctToDerive", f);
        MCExpressionEval eval = new MCExpressionEval(simp);
        Assert.Equal(MCDerivative.MCDerivativeReturnCode.NO_ERROR, MCDerivative.doNumericDerivativeCalculation(eval, p, out MCScalar d));
        // The numeric and symbolic results must agree after both are rounded to 6 decimal places.
        Assert.Equal(value, d.d_value, 6);
        Assert.Equal(1.3, x.d_value);

        // d²/dxdy and, with the same name twice, d²/dx² of x²y
        Assert.Equal("2*x", der.deriveTwice("pow(x,2)*y", "x", "y", true, true).str);
        // A second element with y makes this the mixed derivative ∂²/∂x∂y of x²y = 2x, which is
        // 2.6 at x = 1.3.
        p.m[1] = new MCNumericDerivativeParameters.MCElement { diffVarScalar = y };
        p.n = 2;
        p.mcFct = new MCFct("FctToDerive", "pow(x,2)*y");
        MCDerivative.doNumericDerivativeCalculation(eval, p, out d);
        Assert.Equal(2.6, d.d_value, 4);
        // Reusing the x element for the second step gives ∂²/∂x² of x²y = 2y, which is 1.4 at y =
        // 0.7.
        p.m[1] = p.m[0];
        MCDerivative.doNumericDerivativeCalculation(eval, p, out d);
        Assert.Equal(1.4, d.d_value, 4);

        // a matrix: simplified first, then element by element
        MCMat a = new MCMat("A", 2, 1);
        // A = (1, 2)ᵀ has to be in ml before containsMatrix and simplify can recognise the name A.
        a.m[0, 0] = new MCScalar(1.0);
        a.m[1, 0] = new MCScalar(2.0);
        ml.Add(a);
        Assert.True(simp.containsMatrix("A*sqr(x)"));
        // The matrix expression is simplified into a matrix of element expressions first, and that
        // matrix is then derived element by element.
        MCSymTab r2 = simp.simplify("A*sqr(x)", 0);
        MCMat dm = der.derive(r2.mcMat, "x", true, true).mcMat;
        Assert.Equal(new[] { "2*x", "4*x" }, dm.m.Cast<MCScalar>().Select(e => e.str_value));
        // For -A*x the derivatives are the constants -1 and -2, so they are compared as numbers
        // rather than as strings.
        Assert.Equal(new[] { -1.0, -2.0 }, der.derive(simp.simplify("-A*x", 0).mcMat, "x", true, true).mcMat.m.Cast<MCScalar>().Select(e => e.d_value));
        p.n = 1;
        p.mcMat = r2.mcMat;
        MCDerivative.doNumericDerivativeCalculation(eval, p, out MCMat dn);
        // The numeric derivative of the simplified matrix at x = 1.3 gives 2·2·1.3 = 5.2 for the
        // second element.
        Assert.Equal(5.2, dn.m[1, 0].d_value, 6);
    }

    /// <summary>
    /// An abstract function of x: its value guideline of grade 1, else Diff(f,x); of another
    /// variable 0.
    /// </summary>
    [Fact]
    public void Differentiate_AbstractFunctionByItsValueGuideline()
    {
        // An abstract f that depends on x, with a first-order guideline df/dx = 2x, so the chain
        // rule on sin(f) produces cos(f)·2x.
        MCFct f = new MCFct("f") { mcFctAbstract = MCFct.MCFctAbstract.IS_ABSTRACT, dependencyStr = "x" };
        f.mcFctDerGuideList = new List<MCFctDerGuide> { new MCFctDerGuide { gradeOfDerivative = 1, dependencyStr = "x", guideStr = "2*x" } };
        fl.Add(f);
        MCExpressionDerivative der = new MCExpressionDerivative(new MCExpressionSimplify(sl, ml, fl));
        Assert.Equal("2*cos(f)*x", der.derive("sin(f)", "x", true, true).str);
        // y is not in f's dependency string, so the whole derivative collapses to 0.
        Assert.Equal("0", der.derive("sin(f)", "y", true, true).str);
        // Without a guideline, the derivative of f is kept as the placeholder Diff(f,x).
        f.mcFctDerGuideList = null;
        Assert.Equal("cos(f)*Diff(f,x)", der.derive("sin(f)", "x", true, true).str);
        // Deriving f by the name f itself yields 1.
        Assert.Equal("1", der.derive("f", "f", true, true).str);
    }

    /// <summary>
    /// MCWindowOpFctInt.getDataItem, validationCheck and the numeric and symbolic workers.
    /// </summary>
    [Fact]
    public void Integrate_XSquaredFrom0To3_ByEveryMethod()
    {
        MCExpressionEval eval = new MCExpressionEval(sl, ml, fl);
        MCIntegrationParameters forMethod = new MCIntegrationParameters();
        MCIntegrationParameters cp = new MCIntegrationParameters();
        // The numeric options are taken from a default parameter object, just as the window copies
        // them from its option element.
        cp.getNumericOptionParametersFrom(forMethod);
        cp.mcFct = new MCFct("IntFct", MCExpression.prepareForProcessing("pow(x, 2)"));
        cp.variable = x;
        cp.a = eval.eval("0", 0).mcScalar.getCopy();
        // Each bound is an evaluated copy whose display string is set through assignStrValue.
        cp.a.str_value = MCIntegrationParameters.assignStrValue("0");
        cp.b = eval.eval("3", 0).mcScalar.getCopy();
        cp.b.str_value = MCIntegrationParameters.assignStrValue("3");
        // One tolerance per method, indexed by the method's enum value. The rectangle rules err by
        // about h·(f(3)−f(0))/2 = (3/63)·9/2 ≈ 0.21, while the higher-order rules are nearly exact
        // for x².
        double[] tol = { 0.25, 0.25, 2e-3, 2e-3, 1e-9, 1e-9, 1e-6 };
        for (Method m = Method.Rechteck_linksseitig; m <= Method.Adaptive; m++)
        {
            cp.method = m;
            // n is reset on every pass because alterIntervalsToCorrectValue may change it by ref
            // for a method, and that change must not carry over to the next method.
            cp.n = 63;
            Assert.True(cp.hasValidMethod());
            MCIntegrationParameters.alterIntervalsToCorrectValue(cp.method, ref cp.n);
            eval.fillSymbolList(sl, ml, fl);
            // The run receives a copy, so cp keeps its settings for the next method.
            Assert.Equal(IntRc.NO_ERROR, MCIntegration.doNumericIntegration(eval, cp.getCopy(), out double[][,] data, out MCMat result));
            Assert.Equal(9, result.m[0, 0].d_value, tol[(int)m]);
            // Romberg returns a square table; every other fixed-step method returns one data row
            // per grid point, that is n+1 rows.
            if (m == Method.Romberg) Assert.Equal(data[0].GetLength(0), data[0].GetLength(1));
            else if (m != Method.Adaptive) Assert.Equal(cp.n + 1, data[0].GetLength(0));
        }
        Assert.Equal(1.3, x.d_value);

        cp.method = Method.symbolisch;
        Assert.True(cp.hasValidMethod());
        Assert.Equal(IntRc.NO_ERROR, MCIntegration.doSymbolicIntegration(new MCExpressionIntegration(eval), cp.getCopy(), out MCIntegrationResult r));
        // Definite value 9 = 3³/3 together with the antiderivative x³/3.
        Assert.Equal(("9", 9.0, "pow(x,3)/3"), (r.bestimmtesIntegralResultStr, r.resultValue.d_value, r.integralResultStr));
        // With isBestimmt false only the antiderivative is produced, and the result value stays 0.
        cp.isBestimmt = false;
        MCIntegration.doSymbolicIntegration(new MCExpressionIntegration(eval), cp, out r);
        Assert.Equal(("pow(x,3)/3", 0.0), (r.integralResultStr, r.resultValue.d_value));

        // a vector integrand: one result row and one data page per component
        MCMat v = new MCMat("V", 2, 1);
        v.m[0, 0] = new MCScalar(1.0);
        v.m[1, 0] = new MCScalar(2.0);
        ml.Add(v);
        // V = (1, 2)ᵀ times x, integrated from 0 to 3, gives V·4.5 = (4.5, 9), with one data page
        // per component.
        cp.mcFct.fctStr = "V*x";
        cp.method = Method.Simpson;
        cp.n = 64;
        MCIntegration.doNumericIntegration(eval, cp, out double[][,] pages, out MCMat vr);
        Assert.Equal((2, 4.5, 9.0), (pages.Length, vr.m[0, 0].d_value, vr.m[1, 0].d_value));
    }

    /// <summary>
    /// What the symbolic integration can't solve stays as Int(...); a complex or undefined value
    /// at the bounds gives its own code; a method that is none is refused.
    /// </summary>
    [Fact]
    public void Integrate_Symbolic_UnsolvedComplexAndInvalid()
    {
        MCExpressionIntegration ei = new MCExpressionIntegration(new MCExpressionEval(sl, ml, fl));
        // The helper builds symbolic parameters with bare scalars as bounds and returns both the
        // return code and the result.
        Func<string, double, double, (IntRc, MCIntegrationResult)> integrate = (f, a, b) =>
        {
            MCIntegrationParameters p = new MCIntegrationParameters { mcFct = new MCFct("IntFct", f), variable = x, a = new MCScalar(a), b = new MCScalar(b), method = Method.symbolisch };
            return (MCIntegration.doSymbolicIntegration(ei, p, out MCIntegrationResult r), r);
        };
        (IntRc rc, MCIntegrationResult res) = integrate("x*sin(x)+1", 0, 1);
        // x·sin(x) has no symbolic antiderivative here and stays as Int(...); the +1 still
        // integrates to x.
        Assert.Equal((IntRc.PARTIALLY_OR_COMPLETELY_NO_SOLUTION, "x+Int(x*sin(x),x)"), (rc, res.integralResultStr));
        // √x is not real on [-1, 0], so the result is refused as a non-real scalar.
        Assert.Equal(IntRc.SOLUTION_NO_REAL_SCALAR, integrate("sqrt(x)", -1, 0).Item1);
        // The antiderivative of 1/x, ln(x), is undefined at the bound 0.
        Assert.Equal(IntRc.VALUE_NOT_VALID, integrate("1/x", 0, 1).Item1);
        // 1/(x²−1) = ½(1/(x−1) − 1/(x+1)). Its integral from 2 to 3 is ½[ln((x−1)/(x+1))] =
        // ½(ln(1/2) − ln(1/3)) = ½·ln 1.5.
        Assert.Equal(0.5 * Math.Log(1.5), integrate("1/(pow(x,2)-1)", 2, 3).Item2.resultValue.d_value, 12);
        Assert.False(new MCIntegrationParameters { method = Method.Method_undefined }.hasValidMethod());
    }

    /// <summary>
    /// MCWindowOpFctNullstellen.getAndCheckParameters and numericActionWorker: x²-2 by every
    /// method (the raw text of the box), with the table width the overview expects.
    /// </summary>
    [Fact]
    public void Zeros_XSquaredMinus2_ByEveryMethod()
    {
        // Expected column count of the first data row for each detection method, indexed by enum
        // value; the foreach covers every enum value, so there must be one entry per method.
        int[] width = { 6, 6, 2, 3, 6, 6 };
        foreach (ZeroMethod m in Enum.GetValues(typeof(ZeroMethod)))
        {
            // Newton starts from the single point 1; the other methods search the interval [0, 2],
            // which brackets √2.
            MCNumericZeroParameters cp = zeroParameters(m, "pow(x, 2) - 2", m == ZeroMethod.NEWTON ? 1 : 0, 2);
            Assert.Equal(ZeroRc.OK, MCZeroDetection.getZeroIntersections(cp));
            // Only one of the reported solutions has to lie within 1e-7 of √2.
            Assert.Contains(cp.solution, s => Math.Abs(s.d_value - Math.Sqrt(2)) < 1e-7);
            Assert.Equal(cp.solution.Length, cp.fx0.Length);
            Assert.Equal(width[(int)m], cp.data[0].Length);
            Assert.Equal(1.3, x.d_value);
        }
        // BAIRSTOW_ALL returns all three roots of x³−1: the real root 1 and two complex ones.
        MCNumericZeroParameters all = zeroParameters(ZeroMethod.BAIRSTOW_ALL, "pow(x,3)-1", 0, 0);
        MCZeroDetection.getZeroIntersections(all);
        Assert.Equal((3, 2), (all.solution.Length, all.solution.Count(s => s.isComplex())));
    }

    /// <summary>
    /// No sign change for interval halving, Newton at a zero derivative, the step limit, and
    /// Bairstow with no polynomial.
    /// </summary>
    [Fact]
    public void Zeros_ErrorPaths()
    {
        // x²−2 is 2 at x = 2 and 7 at x = 3, so there is no sign change for interval halving to
        // work on.
        Assert.Equal(ZeroRc.ERROR_INTERVALL, MCZeroDetection.getZeroIntersections(zeroParameters(ZeroMethod.INTERVALL, "pow(x,2)-2", 2, 3)));
        // Newton started at 0 meets the derivative 2x = 0 on its first step.
        Assert.Equal(ZeroRc.DERIVATIVE_ZERO, MCZeroDetection.getZeroIntersections(zeroParameters(ZeroMethod.NEWTON, "pow(x,2)-2", 0, 0)));
        MCNumericZeroParameters p = zeroParameters(ZeroMethod.NEWTON, "pow(x,2)-2", 100, 0);
        p.maxSteps = 3;
        // Starting at 100, three steps cannot reach √2; data then holds one row per step taken,
        // which is 3.
        Assert.Equal(ZeroRc.NO_CONVERGENCE, MCZeroDetection.getZeroIntersections(p));
        Assert.Equal(3, p.data.Length);
        // cos(x)−x is not a polynomial, so Bairstow refuses it.
        Assert.Equal(ZeroRc.NO_POLYNOM, MCZeroDetection.getZeroIntersections(zeroParameters(ZeroMethod.BAIRSTOW, "cos(x)-x", 0, 0)));
    }

    /// <summary>
    /// Builds detection parameters from a copy of the defaults with variable x. data is cleared so
    /// the routine fills it, and x1 carries the two numbers x1 and x2, where Newton uses the first
    /// one.
    /// </summary>
    private MCNumericZeroParameters zeroParameters(ZeroMethod m, string fct, double x1, double x2)
    {
        MCNumericZeroParameters cp = new MCNumericZeroParameters { mcMethod = m }.getCopy();
        cp.t = x;
        cp.mcExpressionEval = new MCExpressionEval(sl, ml, fl);
        cp.mcFct = new MCFct(string.Empty, fct);
        cp.data = null;
        cp.x1 = new[] { x1, x2 };
        return cp;
    }

    /// <summary>
    /// MCWindowOpFctPolDiv: a function split into P and Q (comboBoxFct_SelectionChanged), then
    /// getDataItem and polDivActionWorker; then the faults of P and Q.
    /// </summary>
    [Fact]
    public void PolynomialDivision()
    {
        // g = −(x³−1)/(1−x); its leading minus tests the sign handling of the split below.
        fl.Add(new MCFct("g", "-(pow(x,3)-1)/(1-x)"));
        MCExpressionEval eval = new MCExpressionEval(sl, ml, fl);
        MCExpressionPlausibility plb = new MCExpressionPlausibility(eval, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);
        // The plausibility term splits the fraction into numerator and denominator. The negative
        // flag is folded into the numerator, so num/den again equals g: (−(x³−1))/(1−x) = x²+x+1.
        MCExpressionPlausibility.MCPlausibilityTerm term = plb.getTermTypeData(fl[0].fctStr);
        Assert.Equal(MCExpressionPlausibility.MCPlausibilityTermType.FRACTION, term.getTermType());
        string num = ((MCExpressionPlausibility.MCPlausibilityTermFraction)term).num;
        if (term.negative) MCExpression.doOperation(out num, MCExpression.MCExprSymbolicOp.MCOP_PRECEDING_MINUS, num);

        // Refreshes the symbol lists of both evaluators before each division, then divides a copy
        // and returns its code and result string.
        Func<string, string, (PolRc, string)> divide = (p, q) =>
        {
            MCPbzParameters cp = new MCPbzParameters { tx = "x", Px = MCExpression.prepareForProcessing(p), Qx = MCExpression.prepareForProcessing(q) };
            eval.fillSymbolList(sl, ml, fl);
            plb.fillSymbolList(sl, ml, fl);
            MCPbzParameters w = cp.getCopy();
            return (MCPolynom.polynomDivision(plb, w), w.resultStr);
        };
        Assert.Equal((PolRc.NO_ERROR, "pow(x,2)+x+1"), divide(MCExpression.deBraceExpression(num), MCExpression.deBraceExpression(((MCExpressionPlausibility.MCPlausibilityTermFraction)term).den)));
        // (x²+1)/(x−1) = x + 1 remainder 2, so the result is x + 2/(x−1) + 1.
        Assert.Equal("x+2/(x-1)+1", divide("pow(x,2)+1", "x-1").Item2);
        Assert.Equal(PolRc.HAS_NOT_GANZZAHL_POWERS, divide("pow(x,0.5)", "x").Item1);
        Assert.Equal(PolRc.HAS_NEGATIVE_POWER_ELEMENT, divide("pow(x,-1)", "x").Item1);
        Assert.Equal(PolRc.NO_POLYNOM_IN_DENOMINATOR, divide("1", "sin(x)").Item1);
        // Setting Px parses the expression, so the malformed text "x+" throws at assignment.
        Assert.Throws<FormatException>(() => new MCPbzParameters().Px = "x+");
    }

    /// <summary>
    /// MCWindowOpFctPbz: pbzActionWorker, poleCheck and the symbolic worker integrating term by
    /// term; a removable pole and complex zeros are no poles.
    /// </summary>
    [Fact]
    public void PartialFractions_IntegralAndPoleCheck()
    {
        MCExpressionEval eval = new MCExpressionEval(sl, ml, fl);
        MCPbzParameters pbz = partialFractions(eval, "1", "pow(x,2)-1");
        // 1/(x²−1) = −0.5/(x+1) + 0.5/(x−1), where the zeros of the denominator are −1 and 1.
        Assert.Equal("-0.5/(x+1)+0.5/(x-1)", pbz.resultStr);
        Assert.Equal(new[] { -1.0, 1.0 }, pbz.denZeroSolutions.Select(z => z.d_value));
        // Only the zero 1 lies in [0, 2]; [2, 3] contains neither zero.
        Assert.Single(poles(eval, pbz, 0, 2));
        Assert.Contains("x = 1", MCIntegrationResult.getPoleErrorMessage(poles(eval, pbz, 0, 2), "x", 10));
        Assert.Empty(poles(eval, pbz, 2, 3));

        // Integrates the decomposition term by term from 2 to 3, with the leading polynomial's
        // elements first and then each fraction written as numerator/denominator.
        MCIntegrationParameters cp = new MCIntegrationParameters { mcFct = new MCFct("IntFct", pbz.resultStr), variable = x, method = Method.symbolisch };
        cp.a = new MCScalar(2.0) { str_value = "2" };
        cp.b = new MCScalar(3.0) { str_value = "3" };
        MCIntegrationResult sum = new MCIntegrationResult();
        List<IntRc> rcList = new List<IntRc>();
        foreach (string term in pbz.leadingPolynom.elements.Select(e => e.reAssemble(pbz.leadingPolynom.t))
            .Concat(pbz.resultFractionList.Select(f => { MCExpression.doOperation(out string s, MCExpression.MCExprSymbolicOp.MCOP_DIV, f.numerator, f.denominator); return s; })))
        {
            cp.mcFct.fctStr = term;
            Assert.True(new MCExpressionSimplify(eval).simplify(term).isScalar());
            rcList.Add(MCIntegration.doSymbolicIntegration(new MCExpressionIntegration(eval), cp, out MCIntegrationResult r));
            sum.resultValue += r.resultValue;
        }
        Assert.All(rcList, rc => Assert.Equal(IntRc.NO_ERROR, rc));
        // The summed term integrals must equal ½·ln 1.5, the value of the undivided integral of
        // 1/(x²−1) from 2 to 3 in the symbolic integration test.
        Assert.Equal(0.5 * Math.Log(1.5), sum.resultValue.d_value, 12);

        // (x−1)/(x²−1) reduces to 1/(x+1), so the zero 1 is removable and no pole is reported in
        // [0, 2].
        MCPbzParameters removable = partialFractions(eval, "x-1", "pow(x,2)-1");
        Assert.Equal("1/(x+1)", removable.resultStr);
        Assert.Empty(poles(eval, removable, 0, 2));
        // x⁴+4 = (x²+2x+2)(x²−2x+2) has four complex zeros and decomposes into two quadratic
        // fractions, so there is no real pole.
        MCPbzParameters complex = partialFractions(eval, "5", "pow(x,4)+4");
        Assert.Equal((4, 2), (complex.denZeroSolutions.Count(z => z.isComplex()), complex.resultFractionList.Count));
        Assert.Empty(poles(eval, complex, -10, 10));
        // With u = x−1, x⁴ = u⁴+4u³+6u²+4u+1; dividing by u³ gives u + 4 + 6/u + 4/u² + 1/u³,
        // which is x + 3 + 6/(x−1) + 4/(x−1)² + 1/(x−1)³.
        Assert.Equal("x+6/(x-1)+4/pow(x-1,2)+1/pow(x-1,3)+3", partialFractions(eval, "pow(x,4)", "pow(x-1,3)").resultStr);
    }

    private MCPbzParameters partialFractions(MCExpressionEval eval, string p, string q)
    {
        MCPbzParameters cp = new MCPbzParameters { tx = "x", Px = p, Qx = q }.getCopy();
        Assert.Equal(PolRc.NO_ERROR, MCPolynom.partialFractioning(new MCExpressionPlausibility(eval, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL), cp));
        return cp;
    }

    /// <summary>
    /// MCWindowOpFctPbz.poleCheck: the zeros of Q at which a fraction's denominator vanishes,
    /// between a and b.
    /// </summary>
    private List<MCScalar> poles(MCExpressionEval eval, MCPbzParameters pbz, double a, double b)
    {
        // A temporary scalar named x replaces x in the evaluator, so evaluating at each zero never
        // changes x; the finally block swaps x back even when evaluation throws.
        MCScalar tmp = new MCScalar("x", MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
        eval.exchangeScalars(x, tmp);
        try
        {
            List<MCScalar> poles = new List<MCScalar>();
            foreach (MCScalar z in pbz.denZeroSolutions)
            {
                tmp.getNumericValueFrom(z);
                foreach (MCExpressionPlausibility.MCPlbSumOperand f in pbz.resultFractionList)
                {
                    // A fraction whose numerator is exactly the number 0 cannot have a pole and is
                    // skipped.
                    if (MCExpression.isSingleNumber(f.numerator, out double d) && d == 0.0) continue;
                    MCSymTab s = eval.eval(f.denominator);
                    // A denominator within 1e-6 of zero at this zero of Q marks it as a pole; the
                    // break makes sure each zero is handed on at most once.
                    if (s.isScalar() && MCScalar.abs(s.mcScalar) <= 1e-6)
                    {
                        new MCIntPoleSingle(z).getPolesInBetween(poles, a, b);
                        break;
                    }
                }
            }
            return poles;
        }
        finally
        {
            eval.exchangeScalars(tmp, x);
        }
    }
}
