/*
 * Replays the core calls behind the definition, edit and options windows inline against a fresh
 * MCAnaModel, then asserts on the lists, matrices and datasets those calls change. Every test
 * starts from the same setup: this model's options are installed as the global option element and
 * the constants a = 2 and ab = 5 are added. The steps mutate list entries in place, and later
 * assertions read them back through the same objects, so the order of steps inside each test
 * matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SelvaVel;
using Xunit;

/// <summary>
/// The jobs of the definition, edit and options windows that the expression tests leave out,
/// called as their handlers call the core, then the rules they rest on.
/// </summary>
public class MCDefEditTests
{
    /// <summary>
    /// xUnit builds a new instance for each test case, so every test gets its own model and
    /// constants.
    /// </summary>
    private readonly MCAnaModel model = new MCAnaModel();

    public MCDefEditTests()
    {
        // The export test reads its display format through MCOptions.getMainOptionElement, so the
        // global element must point at this model's options before any formatting.
        MCOptions.setMainOptionElement(model.mcOptions);
        // MCExpressionTests sets this static hook to a lambda that fills its own list; nulling it
        // keeps this class from writing into that list.
        MCTask.showMessage = null;
        // a and ab share a prefix, so the rename test can show that renaming a leaves ab
        // untouched.
        model.mcScalarList.Add(new MCScalar("a", 2.0, MCScalar.MCScalarType.CONSTANT) { str_value = "2" });
        model.mcScalarList.Add(new MCScalar("ab", 5.0, MCScalar.MCScalarType.CONSTANT) { str_value = "5" });
    }

    /// <summary>
    /// MCWindowDefMatrix OK on an existing matrix: a new matrix of the new size takes the shared
    /// elements of the old one and is copied onto it.
    /// </summary>
    [Fact]
    public void DefMatrix_ResizeKeepsTheSharedElements()
    {
        MCMat existing = new MCMat("A", 2, 2);
        // Row 1 lies inside both the old 2x2 and the new 3x1 shape, so this cell must survive the
        // resize with its value and expression.
        existing.m[1, 0] = new MCScalar(4.0) { str_value = "2*a" };
        model.mcMatList.Add(existing);

        // The third argument sets is3dVector, which the assertion expects copyTo to carry over.
        MCMat newMat = new MCMat("A", 3, 1, true);
        // Gives every cell a value first, so the row that has no counterpart in the old matrix
        // reads 0, as asserted for [2,0].
        MCMat.emptyFill(newMat);
        // Only the overlap of the two shapes, rows 0 and 1 of column 0, can come from the old
        // matrix.
        newMat.getSharedDataFrom(existing);
        // Writes the new shape and cells into the instance already held by mcMatList, so that list
        // entry shows the resize without being replaced.
        newMat.copyTo(existing);
        Assert.Equal((3, 1, true), (existing.rows, existing.columns, existing.is3dVector));
        Assert.Equal((4.0, "2*a", 0.0), (existing.m[1, 0].d_value, existing.m[1, 0].str_value, existing.m[2, 0].d_value));
    }

    /// <summary>
    /// MCWindowDefSymbolCopy and MCWindowDefSymbolRename on their local copies: a copy keeps its
    /// references; a file-wide rename changes whole identifiers in every dependent definition and
    /// dataset, counting the renamed object once and each replacement.
    /// </summary>
    [Fact]
    public void SymbolCopyAndRename_FollowWholeIdentifiers()
    {
        // c depends on a, so the rename must rewrite its expression text.
        model.mcScalarList.Add(new MCScalar("c", "a+1"));
        // a appears twice as a whole identifier here and once more as the prefix of ab; only the
        // two whole ones may change.
        MCFct f = new MCFct("f", "a*abs(a)+ab") { targetName = "y" };
        model.mcFctList.Add(f);
        MCDataset ds = new MCDataset("R");
        ds.column[0].fctOrScalarName = "a";
        model.mcDatasetList.Add(ds);
        // The dialogs work on copies of the global coordinate-system list; the check only confirms
        // the first copy keeps its name.
        List<VACoordSys> localCoordSysList = MCVarious.vaCoordSys_List.ConvertAll(x => (VACoordSys)x.getCopy());
        Assert.Equal(MCVarious.vaCoordSys_List[0].name, localCoordSysList[0].name);

        // The copy keeps c's expression a+1 and must get a new name before validation so it does
        // not clash with c.
        MCScalar copy = model.mcScalarList.Find(x => x.name == "c").getCopy();
        copy.name = "d";
        Assert.True(MCVarious.validationCheck(model.mcScalarList, model.mcMatList, model.mcFctList, copy));
        model.mcScalarList.Add(copy);

        MCScalar found = model.mcScalarList.Find(x => x.name == "a");
        // The object itself is renamed first; the 1 in the count below stands for it.
        found.name = "b";
        // Worked count: c and d each replace one a, f replaces two and the dataset column one, so
        // 1 + 2 + 2 + 1 = 6.
        int nFound = 1 + model.mcScalarList.Sum(x => x.exchangeSymbolFromTo("a", "b")) + model.mcFctList.Sum(x => x.exchangeSymbolFromTo("a", "b")) +
            model.mcDatasetList.Sum(x => x.exchangeSymbolFromTo("a", "b"));
        Assert.True(MCVarious.validationCheck(model.mcScalarList, model.mcMatList, model.mcFctList, found));
        Assert.Equal(6, nFound);
        Assert.Equal("b*abs(b)+ab", f.fctStr);
        Assert.Equal(new[] { "2", "5", "b+1", "b+1" }, model.mcScalarList.ConvertAll(x => x.str_value));
        Assert.Equal("b", ds.column[0].fctOrScalarName);
        // With b = 2 and ab = 5, b*abs(b)+ab evaluates to 2*2+5 = 9, showing that the renamed
        // reference still resolves.
        Assert.Equal(9.0, new MCExpressionEval(model.mcScalarList, model.mcMatList, model.mcFctList).eval(f, 0).mcScalar.d_value);
    }

    /// <summary>
    /// MCWindowEditDatasetExport Berechnen (actionWorker) and Speichern, and the values the
    /// overview shows: columns evaluated step by step with the abscissa scalar overwritten, a
    /// function picked twice computed once, the scalar restored afterwards.
    /// </summary>
    [Fact]
    public void Dataset_ComputesAndExports()
    {
        model.mcScalarList.Add(new MCScalar("x", 7.0, MCScalar.MCScalarType.VARIABLE) { str_value = "7" });
        model.mcFctList.Add(new MCFct("f", "sqr(x)"));
        model.mcFctList.Add(new MCFct("g", "sqrt(x-4)"));
        // Logarithmic scale from 1 to 100 in 2 steps gives steps + 1 = 3 points per column.
        MCDataset dataset = new MCDataset("R") { x_min = 1, x_max = 100, steps = 2, scaleType = MCDataset.MCDatasetScaleType.LOG };
        // Column 0 holds the abscissa x, column 3 repeats g, and the empty fifth column is left
        // inactive.
        string[] names = { "x", "f", "g", "g", "" };
        for (int k = 0; k < 5; k++)
        {
            dataset.column[k].fctOrScalarName = names[k];
            dataset.column[k].active = k < 4;
        }
        // Column 3 reads the imaginary part of g, while column 2 reads its real part.
        dataset.column[3].reOrImType = MCDatasetColumn.MCDataColReOrImType.IMAGINARY;

        MCScalar x = model.mcScalarList.Find(s => s.name == "x");
        // Snapshot of x, restored after the loop so the dataset run leaves the scalar's value,
        // text and type unchanged.
        MCScalar orgScalar = new MCScalar(x);
        MCScalar tempScalar = new MCScalar(x.name, 0, MCScalar.MCScalarType.INTERMEDIATE);
        MCExpressionEval ev = new MCExpressionEval(model.mcScalarList, model.mcMatList, model.mcFctList);
        // Sizes the value arrays; the assertions expect three entries per column, with 0 wherever
        // nothing is written.
        dataset.initializeColumnValues();
        for (int k = 0; k <= dataset.steps; k++)
        {
            // Log interpolation: k = 0 gives 10^0 = 1, k = 1 gives 10^(0 + 2/2) = 10, k = 2 gives
            // 10^2 = 100.
            tempScalar.d_value = Math.Pow(10, Math.Log10(dataset.x_min) + k * (Math.Log10(dataset.x_max) - Math.Log10(dataset.x_min)) / dataset.steps);
            dataset.column[0].d_value[k] = tempScalar.d_value;
            // Writes the abscissa into the list's x, because the evaluator resolves x from
            // mcScalarList.
            tempScalar.copyTo(x);
            for (int i = 1; i < 4; i++)
            {
                MCSymTab mcSym = ev.eval(model.mcFctList.Find(fct => fct.name == names[i]), 0);
                // Or-assigned, so one complex step marks the whole column. At x = 1, g = sqrt(-3)
                // is complex: column 2 gets real part 0 and column 3 gets sqrt(3).
                dataset.column[i].isComplex |= mcSym.mcScalar.valueType == MCScalar.MCScalarValueType.COMPLEX;
                dataset.column[i].d_value[k] = dataset.column[i].reOrImType == MCDatasetColumn.MCDataColReOrImType.REAL ? MCScalar.Re(mcSym.mcScalar) : MCScalar.Im(mcSym.mcScalar);
            }
        }
        // Restores x only after every step, since each step overwrites it.
        orgScalar.copyTo(x);

        Assert.Equal(new[] { 1.0, 10.0, 100.0 }, dataset.column[0].d_value);
        Assert.Equal(new[] { 1.0, 100.0, 10000.0 }, dataset.column[1].d_value);
        // sqrt(x-4) at x = 10 and 100 gives sqrt(6) and sqrt(96); at x = 1 the real part is 0.
        Assert.Equal(new[] { 0.0, Math.Sqrt(6), Math.Sqrt(96) }, dataset.column[2].d_value);
        Assert.Equal(Math.Sqrt(3), dataset.column[3].d_value[0]);
        Assert.True(dataset.column[2].isComplex && dataset.column[3].isComplex);
        Assert.Equal((7.0, "7", MCScalar.MCScalarType.VARIABLE), (x.d_value, x.str_value, x.scalarType));

        string pDigit = MCOptions.getMainOptionElement().getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY);
        string line = string.Join("\t", dataset.column.Select(c => c.d_value[0].ToString(pDigit)));
        // The expected row formats each value with G8, which the display format must match; the
        // unused fifth column contributes 0.
        Assert.Equal(string.Join("\t", new[] { 1, 1, 0, Math.Sqrt(3), 0 }.Select(d => d.ToString("G8"))), line);
        Assert.Equal("1.7320508", MCExpression.getValueString(dataset.column[3].d_value[0], pDigit));
    }

    /// <summary>
    /// MCWindowEditMatrixExport Speichern in the German format, read back by MCWindowEditMatrixImport
    /// Laden: evaluated, as draft, and from values instead of expressions.
    /// </summary>
    [Theory]
    [InlineData(true, false)]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void MatrixExportImport_RoundTrip(bool symbolic, bool draft)
    {
        MCMat mat = new MCMat("M", 2, 2);
        string[] cells = { "1.5e-7", "pow(a,2)/3", "(2+3*i)*ab", "1/3" };
        MCExpressionEval ev = new MCExpressionEval(model.mcScalarList, model.mcMatList, model.mcFctList);
        for (int i = 0; i < 4; i++)
        {
            // i/2 and i%2 map 0..3 row by row onto the 2x2 cells; each cell keeps both the
            // evaluated value and its source text.
            mat.m[i / 2, i % 2] = ev.eval(cells[i], 0).mcScalar.getCopy();
            mat.m[i / 2, i % 2].str_value = cells[i];
        }
        string[] lines = new string[mat.rows];
        for (int r = 0; r < mat.rows; r++)
        {
            // The symbolic flag decides whether a cell is written as its expression or as its
            // number.
            lines[r] = string.Join("\t", Enumerable.Range(0, mat.columns).Select(c => mat.m[r, c].getValueAsReadableString(MCOptions.MCPrecision.DISPLAY, symbolic)));
            // German form: argument commas become semicolons before decimal points become commas;
            // in the other order the new decimal commas would also turn into semicolons.
            lines[r] = lines[r].Replace(',', ';').Replace('.', ',');
        }
        // Numeric mode rounds 4/3 to display precision, giving 1,3333333.
        Assert.Equal(symbolic ? "1,5e-7\tpow(a;2)/3" : "1,5E-07\t1,3333333", lines[0]);

        // The column count comes from the tab fields of the first line.
        MCMat imported = new MCMat("N", lines.Length, lines[0].Split('\t').Length, false);
        for (int row = 0; row < imported.rows; ++row)
        {
            string[] elem = lines[row].Split('\t');
            for (int col = 0; col < imported.columns; ++col)
            {
                // Reverses the export in the opposite order: decimal commas back to points first,
                // then semicolons to commas, so argument separators are not turned into points.
                MCFct mc_Fct = new MCFct { fctStr = elem[col].Replace(',', '.').Replace(';', ',') };
                // A draft cell stores only its text and is not evaluated.
                imported.m[row, col] = draft ? new MCScalar { str_value = mc_Fct.fctStr, scalarType = MCScalar.MCScalarType.DRAFT } : ev.eval(mc_Fct, 0).mcScalar.getCopy();
                imported.m[row, col].str_value = mc_Fct.fctStr;
            }
        }
        Assert.Equal(draft ? MCMat.MCMatValueType.DRAFT : MCMat.MCMatValueType.COMPLEX, imported.getMatrixType());
        if (symbolic) Assert.Equal(cells, imported.m.Cast<MCScalar>().Select(s => s.str_value));
        // (2+3*i)*ab with ab = 5 gives 10+15i.
        if (!draft) Assert.Equal(new Complex(10, 15), imported.m[1, 0].z_value);
        // Values read back from the rounded export 1,3333333 match 4/3 only to 7 places;
        // re-evaluated expressions match to 15.
        if (!draft) Assert.Equal(4.0 / 3, imported.m[0, 1].d_value, symbolic ? 15 : 7);
    }

    /// <summary>
    /// MCWindowFileOptions and the integration parameters: the interval count is raised to what
    /// the method needs; the defaults pass unchanged.
    /// </summary>
    [Theory]
    [InlineData(MCIntegrationParameters.MCIntegrationMethod.Simpson, 63, 64)]
    [InlineData(MCIntegrationParameters.MCIntegrationMethod.Romberg, 100, 128)]
    [InlineData(MCIntegrationParameters.MCIntegrationMethod.Trapez, 63, 63)]
    [InlineData(MCIntegrationParameters.MCIntegrationMethod.Romberg, 64, 64)]
    public void Options_AdaptTheIntervalsToTheMethod(MCIntegrationParameters.MCIntegrationMethod method, int n, int expected)
    {
        // Returns true only when it changed n. In the data, Simpson raises 63 to 64, Romberg
        // raises 100 to 128, Trapez keeps 63, and Romberg keeps 64.
        Assert.Equal(n != expected, MCIntegrationParameters.alterIntervalsToCorrectValue(method, ref n));
        Assert.Equal(expected, n);
        MCOptions mcOpt = new MCOptions();
        // A new options object's default method and interval count must already be acceptable, so
        // nothing changes.
        Assert.False(MCIntegrationParameters.alterIntervalsToCorrectValue(mcOpt.numericIntegrationMethod, ref mcOpt.numericIntegrationIntervals));
    }

    /// <summary>
    /// MCWindowEditDatasetName and the copy and rename dialogs: the name rule of datasets.
    /// </summary>
    [Theory]
    [InlineData("Reihe_1", true)]
    [InlineData("", false)]
    [InlineData("1x", false)]
    [InlineData("abcdefghijklmnopqrstuvwxy", false)]
    public void DatasetName_IsChecked(string name, bool valid)
    {
        string err = string.Empty;
        // The name is prepared as the dialogs prepare it, then checked; a digit first, an empty
        // name and the 25-character name are refused.
        Assert.Equal(valid, MCDataset.isValidName(MCExpression.getPreparedNameString(name), ref err));
        // err is filled exactly when the name is refused.
        Assert.Equal(valid, err.Length == 0);
    }
}
