/*
 * Drives the expression core as the input pane and definition windows do: evaluation,
 * simplification, plausibility, validation and placement in the model's lists. Each test works on
 * a model seeded with the constant a = 3 and the 2x2 matrix A = [[1,2],[3,4]]. The inputLine
 * helper replays one input-pane run: it splits off the target, evaluates numerically, simplifies
 * and checks symbolically when asked, and stores the result as a scalar, matrix or function.
 * Messages the core reports through MCTask.showMessage land in a per-instance list that tests read
 * by index.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using SelvaVel;
using Xunit;

// The jobs share the global option element and MCTask.showMessage.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The expression jobs of the input pane and the definition windows, called as their handlers
/// call the core, then the rules of the language.
/// </summary>
public class MCExpressionTests
{
    private readonly MCAnaModel model = new MCAnaModel();
    /// <summary>
    /// A new list for each test instance, so messages[0] is the first message raised in the current
    /// test.
    /// </summary>
    private readonly List<string> messages = new List<string>();

    public MCExpressionTests()
    {
        MCOptions.setMainOptionElement(model.mcOptions);
        // Keeps only the text; the caption is dropped.
        MCTask.showMessage = (text, caption) => messages.Add(text);
        model.mcScalarList.Add(new MCScalar("a", 3.0, MCScalar.MCScalarType.CONSTANT) { str_value = "3" });
        MCMat mA = new MCMat("A", 2, 2);
        // i/2 and i%2 fill the cells row by row: (0,0) = 1, (0,1) = 2, (1,0) = 3, (1,1) = 4.
        for (int i = 0; i < 4; i++) mA.m[i / 2, i % 2] = new MCScalar(i + 1.0);
        model.mcMatList.Add(mA);
    }

    /// <summary>
    /// MainWindow.launch_eval, launchedActionWorker and showLaunchedActionWorkerResult for one
    /// input line: what is stored under the target, or null.
    /// </summary>
    private object inputLine(string line, bool symbolic)
    {
        int c = line.IndexOf("//");
        // c > 0 cuts a trailing comment only; a line that begins with // is kept whole.
        if (c > 0) line = line.Substring(0, c);
        int eq = line.IndexOf('=');
        MCFct inFct = new MCFct(string.Empty, MCExpression.prepareForProcessing(line.Substring(eq + 1)));
        // With no '=' (eq = -1) the whole line is the expression and the target is empty; an empty
        // target makes the helper return null without storing anything.
        string target = MCExpression.getPreparedNameString(eq > 0 ? line.Substring(0, eq) : string.Empty);
        MCExpressionEval ev = new MCExpressionEval(model.mcScalarList, model.mcMatList, model.mcFctList);
        // In symbolic mode, expressions with exclusive functions skip numeric evaluation.
        bool doExclEval = symbolic && ev.containsExclusiveFunctions(inFct.fctStr);
        // The NoResult placeholder lets result.id and result.isScalar be read even when evaluation
        // is skipped or fails.
        MCSymTab result = new MCSymTab("NoResult"), simplified = null, plbEval = null;
        string plbStr = string.Empty;
        if (!doExclEval)
        {
            try { result = ev.eval(inFct, 0); }
            catch (Exception) when (symbolic) { }
        }
        if (symbolic)
        {
            simplified = new MCExpressionSimplify(ev).simplify(inFct, 0);
            MCExpressionPlausibility plb = new MCExpressionPlausibility(ev, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);
            if (simplified.isScalar())
            {
                plbStr = plb.checkPlausibility(simplified.simplified_Str);
                if (!doExclEval) plbEval = ev.eval(plbStr, 0);
                // Cross-checks the plausibility text against the direct numeric result; they may
                // differ by at most 0.001.
                if (result.isScalar()) Assert.True(MCVarious.deltaPrecision(result.mcScalar, plbEval.mcScalar) <= 0.001);
            }
            else plb.checkPlausibility(simplified.mcMat);
        }
        // A symbolic simplification, when present, decides the kind of result over the numeric
        // one.
        switch (simplified?.id ?? result.id)
        {
            case MCSymTab.MCExprId.MCScalar:
                MCScalar s = result.mcScalar?.getCopy() ?? new MCScalar();
                s.str_value = plbStr;
                string tmpRes = string.Empty;
                // Writes the complex value as a plain number from its real and imaginary parts, so
                // a plausibility text that is only that number is not stored as a function.
                if (s.isComplex()) MCExpression.doOperation(out tmpRes, MCExpression.MCExprSymbolicOp.MCOP_PLUS,
                    new MCScalar(s.z_value.Imaginary).getValueAsReadableString(MCOptions.MCPrecision.HIGH, false) + "*i", new MCScalar(s.z_value.Real).getValueAsReadableString(MCOptions.MCPrecision.HIGH, false));
                // Text that is not a single number becomes a function. Example: g = x*1+0*y+a*2
                // simplifies to x+2*a and is stored as function g; numeric runs leave plbStr empty
                // and store a scalar.
                if (plbStr.Length > 0 && ((s.isReal() && !MCExpression.isSingleNumber(plbStr, out _)) || (s.isComplex() && tmpRes != plbStr)))
                {
                    MCFct f = new MCFct(target, plbStr);
                    if (target.Length == 0 || !MCVarious.validationCheck(model.mcScalarList, model.mcMatList, model.mcFctList, f)) return null;
                    MCVarious.placeMCFctInList(model.mcScalarList, model.mcMatList, model.mcFctList, f);
                    return f;
                }
                // The scalar takes the target name; its str_value is the plausibility text, which
                // is empty in numeric mode.
                s.name = target;
                if (target.Length == 0 || !MCVarious.validationCheck(model.mcScalarList, model.mcMatList, model.mcFctList, s)) return null;
                MCVarious.placeMCScalarInList(model.mcScalarList, model.mcMatList, model.mcFctList, s);
                return s;
            case MCSymTab.MCExprId.MCMatrix:
                // The simplified matrix may hold symbolic cells, as with C = A*x.
                MCMat m = simplified?.mcMat ?? result.mcMat;
                m.name = target;
                if (target.Length == 0 || !MCVarious.validationCheck(model.mcScalarList, model.mcMatList, model.mcFctList, m)) return null;
                MCVarious.placeMCMatInList(model.mcScalarList, model.mcMatList, model.mcFctList, m);
                return m;
        }
        return null;
    }

    [Fact]
    public void InputPane_StoresScalarMatrixOrFunction()
    {
        MCScalar b = Assert.IsType<MCScalar>(inputLine("b = 2*a+1 // Kommentar", false));
        Assert.Equal(7.0, b.d_value);
        Assert.Equal("= 7.1235", MCExpression.cutDecimalsPrecision("= 7.123456789", MCExpression.getCutDigitFormat(4)));
        // A*2 - E(2) is [[2,4],[6,8]] minus the identity, giving [[1,4],[6,7]].
        MCMat B = Assert.IsType<MCMat>(inputLine("B = A*2-E(2)", false));
        Assert.Equal(new[] { 1.0, 4.0, 6.0, 7.0 }, new[] { B.m[0, 0].d_value, B.m[0, 1].d_value, B.m[1, 0].d_value, B.m[1, 1].d_value });

        // (2+3i)*i = 2i + 3i^2 = -3+2i.
        MCScalar c = Assert.IsType<MCScalar>(inputLine("c = (2+3*i)*i", true));
        Assert.Equal(new Complex(-3, 2), c.z_value);
        MCFct g = Assert.IsType<MCFct>(inputLine("g = x*1+0*y+a*2", true));
        Assert.Equal("x+2*a", g.fctStr);
        Assert.Contains(new MCFct("g"), model.mcFctList);
        MCMat C = Assert.IsType<MCMat>(inputLine("C = A*x", true));
        Assert.Equal("3*x", C.m[1, 0].str_value);
        // Cells with free variables make the matrix type DRAFT.
        Assert.Equal(MCMat.MCMatValueType.DRAFT, C.getMatrixType());
    }

    /// <summary>
    /// MCWindowDefScalar: OK evaluates the value against the local scalars only, then
    /// validates and places the scalar.
    /// </summary>
    [Fact]
    public void DefScalar_EvaluatesValidatesAndPlaces()
    {
        // The assertion at the end expects preparation to strip spaces and line breaks, leaving
        // 2*a+1.
        string fctStr = MCExpression.prepareForProcessing(" 2 * a\r\n + 1 ");
        // Null matrix and function lists let only scalars resolve; the final assertion shows A
        // then fails.
        MCSymTab symTab = new MCExpressionEval(model.mcScalarList, null, null).eval(fctStr, 0);
        Assert.Equal(MCSymTab.MCExprId.MCScalar, symTab.id);
        MCScalar s = symTab.mcScalar.getCopy();
        // Surrounding spaces are trimmed, and the Greek letter with an underscore is accepted.
        s.name = MCExpression.getPreparedNameString(" β_1 ");
        s.str_value = fctStr;
        s.scalarType = MCScalar.MCScalarType.VARIABLE;
        Assert.True(MCVarious.validationCheck(model.mcScalarList, model.mcMatList, model.mcFctList, s));
        MCVarious.placeMCScalarInList(model.mcScalarList, model.mcMatList, model.mcFctList, s);
        // 2*3+1 = 7.
        Assert.Equal(7.0, model.mcScalarList.Find(x => x.name == "β_1").d_value);
        Assert.Equal("2*a+1", s.str_value);

        Assert.Throws<Exception>(() => new MCExpressionEval(model.mcScalarList, null, null).eval("A", 0));
    }

    /// <summary>
    /// MCWindowDefFct "Berechnen": eval, and where it fails simplify and plausibility; a scalar
    /// result goes to the target scalar, a symbolic one becomes a function of the target's name.
    /// </summary>
    [Fact]
    public void DefFct_ComputesOrSimplifies()
    {
        MCFct f = new MCFct("f", "a*a") { targetName = "y" };
        model.mcFctList.Add(f);
        Assert.True(MCVarious.validationCheck(model.mcScalarList, model.mcMatList, model.mcFctList, f));
        MCExpressionEval exprEval = new MCExpressionEval(model.mcScalarList, model.mcMatList, model.mcFctList);
        // a*a with a = 3 gives 9, stored as a new scalar under the function's target name y.
        MCScalar y = exprEval.eval(f, 0).mcScalar.getCopy();
        y.name = f.targetName;
        MCVarious.placeMCScalarInList(model.mcScalarList, model.mcMatList, model.mcFctList, y);
        Assert.Equal(9.0, model.mcScalarList.Find(x => x.name == "y").d_value);

        // Abstract h has dependencies but no body, so numeric evaluation of g must throw.
        model.mcFctList.Add(new MCFct("h", "") { mcFctAbstract = MCFct.MCFctAbstract.IS_ABSTRACT, dependencyStr = "u, v" });
        MCFct g = new MCFct("g", "h(u, v)*(1+1) - 0*u + f") { targetName = "z" };
        model.mcFctList.Add(g);
        Assert.Throws<Exception>(() => exprEval.eval(g, 0));
        MCSymTab sResult = new MCExpressionSimplify(exprEval).simplify(g, 0);
        Assert.True(sResult.isScalar());
        sResult.simplified_Str = new MCExpressionPlausibility(exprEval, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL).checkPlausibility(sResult.simplified_Str);
        // (1+1) folds to 2, 0*u drops out, and f is inlined as a*a.
        Assert.Equal("2*h(u,v)+a*a", sResult.simplified_Str);
        MCFct z = new MCFct(g.targetName, sResult.simplified_Str);
        Assert.True(MCVarious.validationCheck(model.mcScalarList, model.mcMatList, model.mcFctList, z));
        // fctListChanged reports that z was added to the function list.
        Assert.True(MCVarious.placeMCFctInList(model.mcScalarList, model.mcMatList, model.mcFctList, z).fctListChanged);

        Assert.False(MCVarious.validationCheck(model.mcScalarList, model.mcMatList, model.mcFctList, new MCFct("k", "2*(x")));
        // The unbalanced parenthesis is reported through showMessage, so the fresh list holds it
        // first.
        Assert.Contains("Syntaxfehler", messages[0]);
    }

    /// <summary>
    /// MCWindowDefMatrixData Übernehmen: every cell is checked for a self-reference, then
    /// evaluated; a cell that uses the matrix itself is refused.
    /// </summary>
    [Fact]
    public void DefMatrixData_EvaluatesCellsAndRefusesSelfReference()
    {
        // s depends on A, so a cell using s refers to the matrix indirectly.
        model.mcScalarList.Add(new MCScalar("s", "det(A)"));
        MCMat refMat = model.mcMatList[0];
        MCExpressionEval mcExpr = new MCExpressionEval(model.mcScalarList, model.mcMatList, model.mcFctList);
        // Values: a*2 = 6; Sum(k,k)[1,3] = 6 and sqrt(-4)*i = 2i*i = -2, giving 8; sqrt(-4) = 2i;
        // 1/4+0.5 = 0.75 once the break is removed.
        string[] cells = { "a*2", "Sum(k,k)[1,3]-sqrt(-4)*i", "sqrt(-4)", "1/4+\r\n0.5" };
        for (int i = 0; i < 4; i++)
        {
            string str = MCExpression.prepareForProcessing(cells[i]);
            // Each cell is checked before it is evaluated; none of these refers to A.
            Assert.False(mcExpr.checkForEndlessLoop(str, refMat.name));
            refMat.m[i / 2, i % 2] = mcExpr.eval(str, 0).mcScalar.getCopy();
            refMat.m[i / 2, i % 2].str_value = str;
        }
        Assert.Equal(6.0, refMat.m[0, 0].d_value);
        Assert.Equal(8.0, refMat.m[0, 1].d_value);
        Assert.Equal(new Complex(0, 2), refMat.m[1, 0].z_value);
        Assert.Equal(0.75, refMat.m[1, 1].d_value);

        // Detected through s, whose expression uses det(A).
        Assert.True(mcExpr.checkForEndlessLoop("1+s", refMat.name));
        Assert.True(mcExpr.checkForEndlessLoop("det(A)", "A"));
    }

    /// <summary>
    /// MCWindowDefValueGuideline Setzen: the guide's text is prepared, the function name checked
    /// and the variables counted with rxUserSymbol.
    /// </summary>
    [Fact]
    public void ValueGuideline_ChecksNameAndVariables()
    {
        MCFct fct = new MCFct("φ") { mcFctAbstract = MCFct.MCFctAbstract.IS_ABSTRACT, dependencyStr = "x, y" };
        MCFctDerGuide guide = new MCFctDerGuide { gradeOfDerivative = 2, dependencyStr = "x, x", guideStr = MCExpression.prepareForProcessing("2 * y") };
        string err = string.Empty;
        Assert.Equal(0, (int)MCExpression.isValidName(fct.name, ref err, null, 16));
        Assert.Equal(string.Empty, err);
        // The derivative grade must equal the number of variables listed in the guide, here x
        // twice for grade 2.
        Assert.Equal(guide.gradeOfDerivative, MCExpression.rxUserSymbol.Matches(guide.dependencyStr).Count);
        Assert.Equal(new[] { "x", "y" }, Array.ConvertAll(new List<System.Text.RegularExpressions.Match>(MCExpression.rxUserSymbol.Matches(fct.dependencyStr)).ToArray(), x => x.Value));
        Assert.Equal("2*y", guide.guideStr);
    }

    /// <summary>
    /// Werte-Update as the overviews and the main window run it: a scalar defined by a, and a
    /// computed function with target, follow a change of a.
    /// </summary>
    [Fact]
    public void ValueUpdate_RecomputesInDependencyOrder()
    {
        model.mcScalarList.Add(new MCScalar("c", "y+b"));
        // List order is a, c, b, y, so c comes before the b and y it uses; the update must follow
        // dependencies, not list order.
        model.mcScalarList.Add(new MCScalar("b", "2*a"));
        model.mcScalarList.Add(new MCScalar("y"));
        model.mcMatList[0].m[0, 0].str_value = "b";
        model.mcFctList.Add(new MCFct("f", "a*a") { targetName = "y", mcFctType = MCFct.MCFctType.SCALAR });
        // Only a's text changes; its value stays 3 until the update. Afterwards b = 10, y = f =
        // 25, c = 25 + 10 = 35, and A[0,0] = b = 10.
        model.mcScalarList[0].str_value = "5";

        MCVarious.MCValueUpdateObjPassed p = new MCVarious.MCValueUpdateObjPassed
        {
            mcScalarList = model.mcScalarList, mcMatList = model.mcMatList, mcFctList = model.mcFctList, mcVAElementList = model.mcVAElementList
        };
        MCVarious.valueUpdate(p);
        Assert.Equal(MCVarious.MCValueUpdateObjPassed.RCCode.NO_ERROR, p.rc);
        Assert.Equal(new[] { 5.0, 35.0, 10.0, 25.0 }, model.mcScalarList.GetRange(0, 4).ConvertAll(x => x.d_value));
        Assert.Equal(25.0, model.mcFctList[0].mcScalar_result.d_value);
        Assert.Equal(10.0, model.mcMatList[0].m[0, 0].d_value);

        model.mcScalarList.Add(new MCScalar("d", "q+1"));
        MCVarious.valueUpdate(p);
        // q is undefined, so the update fails, and excStr names the scalar d.
        Assert.Equal(MCVarious.MCValueUpdateObjPassed.RCCode.EXCEPTION, p.rc);
        Assert.Contains("[d]", p.excStr);
    }

    [Theory]
    [InlineData("2+3*4", 14)]
    [InlineData("-2*3+10/-5", -8)]
    [InlineData("2-(-3)--1", 6)]
    [InlineData("-(1+2)*3", -9)]
    [InlineData("pow(2,10)/sqr(4)-sqrt(9)", 61)]
    [InlineData("1.5e-1*2+.7", 1)]
    [InlineData("Sum(k,k)[1,10]+Product(k,k)[1,4]", 79)]
    [InlineData("det(A)*det(Inv(A))", 1)]
    [InlineData("abs(3+4*i)", 5)]
    [InlineData("ln(e)+cos(pi)", 0)]
    public void Eval_FollowsPrecedenceAndFunctions(string expr, double expected)
    {
        MCSymTab r = new MCExpressionEval(model.mcScalarList, model.mcMatList, null).eval(expr);
        Assert.True(r.isRealScalar());
        // Compared to 10 decimal places.
        Assert.Equal(expected, r.mcScalar.d_value, 10);
    }

    [Fact]
    public void Eval_ComputesComplexNumbers()
    {
        // All lists are null, so only literals and built-in constants and functions resolve.
        MCExpressionEval ev = new MCExpressionEval(null, null, null);
        // (2+3i)(1-i) = 2 - 2i + 3i + 3 = 5+i.
        Assert.Equal(new Complex(5, 1), ev.eval("(2+3*i)*(1-i)").mcScalar.z_value);
        Assert.Equal(new Complex(0, 2), ev.eval("sqrt(-4)").mcScalar.z_value);
        Assert.Equal(-1.0, ev.eval("exp(i*pi)").mcScalar.z_value.Real, 12);
        // A negative base with a non-integer exponent yields a complex result.
        Assert.True(ev.eval("pow(-0.5,1.4)").mcScalar.isComplex());
    }

    [Theory]
    [InlineData("2+", "Unerwartetes Ende")]
    [InlineData("(1+2", "')' fehlt")]
    [InlineData("2x", "Unerwartetes Zeichen 'x' an Stelle 2")]
    [InlineData("q*2", "[q] ist nicht definiert")]
    [InlineData("sin(A)", "nur für Skalare")]
    [InlineData("A+1", "Skalare und Matrizen")]
    public void Eval_ThrowsTheMessageTheWindowsShow(string expr, string message)
    {
        // ThrowsAny also accepts derived exception types, unlike Assert.Throws, which needs
        // exactly Exception.
        Exception e = Assert.ThrowsAny<Exception>(() => new MCExpressionEval(model.mcScalarList, model.mcMatList, null).eval(expr));
        Assert.Contains(message, e.Message);
    }

    [Theory]
    [InlineData("x*1+0-0*y", "x")]
    [InlineData("2*x+3+4", "2*x+7")]
    [InlineData("6/3*x/1", "2*x")]
    [InlineData("x-(y-z)", "x-y+z")]
    [InlineData("-(x+y)*2", "2*(-x-y)")]
    [InlineData("pow(x,1)+pow(2,3)", "x+8")]
    [InlineData("a*x+Sum(k*x,k)[1,2]", "a*x+x+2*x")]
    public void Simplify_CollectsNumbersAndKeepsFreeVariables(string expr, string expected)
    {
        string s = new MCExpressionSimplify(model.mcScalarList, null, null).simplify(expr).simplified_Str;
        Assert.Equal(expected, s);
        // Re-simplifying the result with no lists must leave it unchanged once prepared, so the
        // simplified form is stable.
        Assert.Equal(expected, MCExpression.prepareForProcessing(new MCExpressionSimplify(null, null, null).simplify(s).simplified_Str));
    }

    [Theory]
    [InlineData("", false)]
    [InlineData("pi", false)]
    [InlineData("sin", false)]
    [InlineData("2x", false)]
    [InlineData("α_1", true)]
    public void IsValidName_RefusesKeywordsAndAcceptsGreek(string name, bool valid)
    {
        string err = string.Empty;
        // 16 is passed as the last argument of the check; err is filled only for refused names.
        Assert.Equal(valid, MCExpression.isValidName(name, ref err, null, 16) == MCOptions.MCCheckIdentifierError.NONE);
        Assert.Equal(valid, err.Length == 0);
    }

    [Fact]
    public void Gegencheck_RefusesAnOutdatedValue()
    {
        MCExpressionEval ev = new MCExpressionEval(model.mcScalarList, model.mcMatList, null);
        MCMat m = new MCMat("M", 1, 1);
        m.m[0, 0] = new MCScalar(6.0) { str_value = "2*a" };
        // The stored 6 matches the text 2*a while a = 3.
        Assert.True(MCVarious.symbolicNumericGegencheck(ev, mcMat: m));
        model.mcScalarList[0].d_value = 4;
        // With a's value set to 4, 2*a gives 8, which no longer matches the stored 6, so the check
        // fails and the message points to Werte-Update.
        Assert.False(MCVarious.symbolicNumericGegencheck(ev, m));
        Assert.Contains("Werte-Update", messages[0]);
    }
}
