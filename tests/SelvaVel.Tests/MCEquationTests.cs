using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelvaVel;
using Xunit;

/// <summary>
/// MCWindowOpSolveEquation (Lösen > Gleichung) as its handlers call the core, then the rules of
/// the solver: cases, conditions, the check of each solution and the ends without a solution.
/// </summary>
public class MCEquationTests
{
    private readonly MCAnaModel model = new MCAnaModel();

    public MCEquationTests()
    {
        MCOptions.setMainOptionElement(model.mcOptions);
        model.mcScalarList.Add(new MCScalar("x", 5.0, MCScalar.MCScalarType.CONSTANT) { substituteFlag = true });
        model.mcScalarList.Add(new MCScalar("a", 2.0, MCScalar.MCScalarType.CONSTANT) { str_value = "2" });
        model.mcScalarList.Add(new MCScalar("b", 0.0, MCScalar.MCScalarType.CONSTANT) { str_value = "0" });
    }

    /// <summary>
    /// getAndCheckParameters and symbolicEquationActionWorker for the variable x.
    /// </summary>
    private MCEquation solve(string fL, string fR, bool withSideValues = false)
    {
        MCEquation cp = new MCEquation();
        cp.xn = model.mcScalarList.Find(x => string.Compare(x.name, "x") == 0);
        if (cp.xn?.isFixValue() ?? false) cp.xn.setToUsableVariable();
        cp.fL = new MCEquLRInfo(MCExpression.prepareForProcessing(fL));
        cp.fR = new MCEquLRInfo(MCExpression.prepareForProcessing(fR));
        cp.mcEquPurpose = MCEquation.MCEquPurpose.UNDEF;
        cp.solveWithSideValues = withSideValues;
        cp.sideValueVarName = "k";
        Assert.Equal(MCEquation.MCEquError.NONE, new MCExpressionEquation(model.mcScalarList, model.mcMatList, model.mcFctList).solve(cp, 0));
        return cp;
    }

    /// <summary>
    /// showSymbolicEquationActionWorkerResult: the true solutions in list order.
    /// </summary>
    private static List<MCScalar> trueSolutions(MCEquation e)
    {
        List<MCScalar> r = e.mcEquationList.SelectMany(s => s.mcSolutions.Where(x => x.isTrueSolution(s)).Select(x => x.xn.getCopy())).ToList();
        Assert.Equal(e.getNrOfTrueSolutions(), r.Count);
        return r;
    }

    [Fact]
    public void Linear_IsolatesTheUnknownStepByStep()
    {
        MCEquation e = solve("2*x + 3", "7");
        MCScalar sol = Assert.Single(trueSolutions(e));
        Assert.Equal((2.0, false), (sol.d_value, sol.isSymbolic()));
        Assert.Equal(new[] { "Subtraktion|2*x=4", "Division|x=2" },
            e.mcEquationList[0].mcEquStepDescrList.Select(d => d.mcEquStep.getEquationStepName() + "|" + d.fL.fctStr + "=" + d.fR.fctStr));
        Assert.Equal("x", e.getXnName());
    }

    [Fact]
    public void Quadratic_GivesBothRootsThatPassTheControl()
    {
        MCEquation e = solve("pow(x,2) - 5*x + 6", "0");
        Assert.Equal(new[] { 2.0, 3.0 }, trueSolutions(e).Select(x => x.d_value));
        Assert.All(e.mcEquationList[0].mcSolutions, s => Assert.Equal(0.0, MCScalar.abs(s.fxn_data[0] - s.fxn_data[1])));
        Assert.Equal(MCExpressionEquation.MCEquStep_ForInformation.MCInfoCode.END_WITH_NO_SOLUTION,
            ((MCExpressionEquation.MCEquStep_ForInformation)solve("pow(x,2) + x + 1", "0").mcEquationList[0].mcEquStepDescrList.Last().mcEquStep).mcInfoCode);
    }

    [Fact]
    public void SqrtOfNegative_FailsConditionAndControl()
    {
        MCEquation e = solve("sqrt(x)", "-1");
        Assert.Equal((1, 0), (e.getNrOfAllSolutions(), e.getNrOfTrueSolutions()));
        MCEquSolution sol = e.mcEquationList[0].mcSolutions[0];
        Assert.Equal(new bool?[] { true, false }, sol.mcEquConditions.Select(c => c.ok));
        Assert.Equal(2.0, (sol.fxn_data[0] - sol.fxn_data[1]).d_value);
    }

    /// <summary>
    /// Without the unknown: true with the current values is an "any" solution, which is no true
    /// one, and false with them is not correct; false with numbers alone has no solution.
    /// </summary>
    [Fact]
    public void WithoutUnknown_AnySolutionOrContradiction()
    {
        MCEquation e = solve("2*a", "4");
        Assert.Equal((1, 1, 0), (e.getNrOfAnySolutions(), e.getNrOfAllSolutions(), e.getNrOfTrueSolutions()));
        Assert.False(e.mcEquationList[0].isNotCorrect());
        Assert.True(solve("2*a", "5").mcEquationList[0].isNotCorrect());
        MCEquation none = solve("1", "2");
        Assert.Equal((0, MCEquation.MCEquError.NO_SOLUTION), (none.getNrOfAllSolutions(), none.mcEquationList[0].rc));
    }

    /// <summary>
    /// ± and periodic inverses split into sub-equations; with side values each periodic case gets
    /// its own whole-number side value, which the control takes as 0.
    /// </summary>
    [Fact]
    public void Cases_SplitWithTheirSideValues()
    {
        Assert.Equal(new[] { 4.0, -2.0 }, trueSolutions(solve("abs(x-1)", "3")).Select(x => x.d_value));
        MCEquation e = solve("sin(x)", "0.5", true);
        Assert.Equal(new[] { "k1", "k2" }, e.mcEquationList.SelectMany(s => s.createdSideValueScalarList).Select(x => x.name));
        Assert.Equal(new[] { "arcsin(0.5)+2*pi*k1", "pi-arcsin(0.5)+2*pi*k2" }, trueSolutions(e).Select(x => x.str_value));
    }

    /// <summary>
    /// The unknown on both sides and in a denominator; a divisor that is 0 with the current values
    /// makes the solution untrue; a parameter keeps the solution symbolic.
    /// </summary>
    [Fact]
    public void Conditions_FollowTheParameters()
    {
        Assert.Equal(2.0, Assert.Single(trueSolutions(solve("(x+1)/(x-1)", "3"))).d_value);
        MCScalar sym = Assert.Single(trueSolutions(solve("a*x + 1", "x")));
        Assert.Equal(("-1/(a-1)", true, -1.0), (sym.str_value, sym.isSymbolic(), sym.d_value));
        MCEquation e = solve("b*x", "1");
        Assert.Equal((1, 0), (e.getNrOfAllSolutions(), e.getNrOfTrueSolutions()));
    }

    [Fact]
    public void NoClosedForm_IsReportedAndCancellationThrows()
    {
        MCEquation e = new MCEquation { xn = model.mcScalarList[0], fL = new MCEquLRInfo("pow(x,3)-x"), fR = new MCEquLRInfo("0") };
        MCExpressionEquation solver = new MCExpressionEquation(model.mcScalarList, model.mcMatList, model.mcFctList);
        Assert.Equal(MCEquation.MCEquError.NO_CLOSED_FORM, solver.solve(e, 0));
        Assert.Equal("Keine geschlossene Lösung gefunden | Polynom vom Grad 3",
            MCEquation.getRcToShow(e.rc) + " | " + e.mcEquationList[0].additionalRcString);

        Assert.True(MCTask.questionForCancellation(new TaskCompletionSource().Task));
        try
        {
            Assert.True(MCTask.isOperationCanceledException(Record.Exception(() => solver.solve(new MCEquation { xn = e.xn, fL = e.fL, fR = e.fR }, 0))));
        }
        finally
        {
            MCTask.resetCtsAndToken();
        }
    }
}
