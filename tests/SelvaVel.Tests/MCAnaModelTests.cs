/*
 * Checks the SelvaVel model's save, open, load-merge, cycle check and detection of option changes.
 * save writes the tagged stream of a saved file: file format version, code version, model block,
 * an input block and an empty output block, with a final 999. read walks those tags and returns
 * the model, or null when the version check refuses the file. Several tests set the global option
 * element before working on a model. read resets the global coordinate-system list.
 */
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using SelvaVel;
using Xunit;

/// <summary>
/// The model jobs of the main window's File menu, called as its handlers call the core. One class,
/// because the jobs share the global option element and coordinate-system list.
/// </summary>
public class MCAnaModelTests
{
    /// <summary>
    /// Datei -> Speichern: the tag sequence MainWindow.MenuItem_FileSaveClick writes, with an input
    /// line and an empty output block after the model block.
    /// </summary>
    private static byte[] save(MCAnaModel model, MCVersionNumber fileFormat)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        // Tag -1 comes before the file format version, which read checks; tag -2 comes before the
        // code version, which read only consumes.
        bw.Write(-1); fileFormat.writeToFile(bw);
        bw.Write(-2); MCUpwardPortables.mcVersionNumber_currentCode.writeToFile(bw);
        bw.Write(1); model.writeToFile(bw);
        // The input block is line tag 1 with its text, closed by 999; the output block holds only
        // its 999, and the last 999 ends the file.
        bw.Write(2); bw.Write(1); bw.Write("c = a*b"); bw.Write(999);
        bw.Write(3); bw.Write(999);
        bw.Write(999);
        return ms.ToArray();
    }

    /// <summary>
    /// The tag loop of Datei -> Öffnen and Laden (MainWindow.MenuItem_FileOpenClick); null where
    /// they refuse the file.
    /// </summary>
    private static MCAnaModel read(byte[] file)
    {
        BinaryReader br = new BinaryReader(new MemoryStream(file));
        MCAnaModel model = null;
        // Every read starts from a reset global coordinate-system list.
        MCVarious.resetVACoordSys_List();
        for (int tag = br.ReadInt32(); tag != 999; tag = br.ReadInt32())
        {
            switch (tag)
            {
                case -1:
                    MCVersionNumber v = new MCVersionNumber();
                    // Returns null when the version cannot be read, belongs to another
                    // application, or is newer than the current file format; an equal or older
                    // version passes.
                    if (!v.readFromFile(br) || !v.isThisApplication() || MCVersionNumber.VersionCompare(v, MCUpwardPortables.mcVersionNumber_currentFileFormat) > 0) return null;
                    break;
                case -2:
                    Assert.True(new MCVersionNumber().readFromFile(br));
                    break;
                case 1:
                    model = new MCAnaModel();
                    Assert.True(model.readFromFile(br));
                    break;
                default:
                    // Any other block is skipped as pairs of an Int32 tag and a string, up to the
                    // 999 that closes it.
                    for (int t = br.ReadInt32(); t != 999; t = br.ReadInt32()) br.ReadString();
                    break;
            }
        }
        return model;
    }

    private static MCAnaModel sampleModel()
    {
        MCAnaModel model = new MCAnaModel();
        // The sample covers each element kind: a constant with its source text, a complex
        // variable, a 2 by 3 matrix with one filled cell, an abstract function with a derivative
        // guide, and a log-scaled dataset with column 1 bound to f.
        model.mcScalarList.Add(new MCScalar("a", 2.5, MCScalar.MCScalarType.CONSTANT) { str_value = "5/2" });
        model.mcScalarList.Add(new MCScalar("b") { valueType = MCScalar.MCScalarValueType.COMPLEX, z_value = new Complex(1, -2), scalarType = MCScalar.MCScalarType.VARIABLE });
        MCMat mat = new MCMat("M", 2, 3);
        mat.m[1, 2] = new MCScalar(7.0) { str_value = "a+4.5" };
        model.mcMatList.Add(mat);
        MCFct f = new MCFct("f", "a*x^2") { targetName = "y", mcFctAbstract = MCFct.MCFctAbstract.IS_ABSTRACT, dependencyStr = "x" };
        f.mcFctDerGuideList = new List<MCFctDerGuide> { new MCFctDerGuide { gradeOfDerivative = 1, dependencyStr = "x", guideStr = "2*a*x" } };
        model.mcFctList.Add(f);
        MCDataset ds = new MCDataset("Reihe1") { x_min = -1, steps = 20, scaleType = MCDataset.MCDatasetScaleType.LOG };
        ds.column[1].active = true;
        ds.column[1].fctOrScalarName = "f";
        model.mcDatasetList.Add(ds);
        model.mcOptions.precisionDisplayNr = "12";
        model.mcOptions.numericIntegrationMethod = MCIntegrationParameters.MCIntegrationMethod.Simpson;
        // 0.1 + 0.2 is not exactly 0.3 in binary, so the round trip has to keep the double bit for
        // bit.
        model.mcOptions.toleranceForSolver = 0.1 + 0.2;
        model.mcSettings.symbolic = true;
        return model;
    }

    [Fact]
    public void SaveAndOpen_ReturnsTheSameModel()
    {
        MCAnaModel model = sampleModel();
        byte[] file = save(model, MCUpwardPortables.mcVersionNumber_currentFileFormat);

        MCAnaModel read = MCAnaModelTests.read(file);
        // The read options become the global option element before consistency is resolved.
        MCOptions.setMainOptionElement(read.mcOptions);
        Assert.True(read.resolveConsistency(out _, out string excStr), excStr);

        // Saving the read model must reproduce the file byte for byte.
        Assert.Equal(file, save(read, MCUpwardPortables.mcVersionNumber_currentFileFormat));
        Assert.False(read.mcOptions.isDifferentFrom(model.mcOptions));
        // b = 1 - 2i is shown as 1-2*i.
        Assert.Equal("1-2*i", read.mcScalarList[1].getValueAsReadableString(MCOptions.MCPrecision.DISPLAY, false));
        Assert.Equal("2*a*x", read.mcFctList[0].mcFctDerGuideList[0].guideStr);
    }

    [Fact]
    public void Open_RefusesANewerFileFormat()
    {
        MCVersionNumber current = MCUpwardPortables.mcVersionNumber_currentFileFormat;
        // The same major number with a minor one higher makes the version newer than the current
        // format.
        MCVersionNumber newer = new MCVersionNumber { major = current.major, minor = current.minor + 1 };

        Assert.Null(read(save(sampleModel(), newer)));
        // A version carrying the MVDGL application id is refused as belonging to another
        // application.
        Assert.Null(read(save(sampleModel(), new MCVersionNumber { applicationId = MCVersionNumber.MVDGL_APPLICATION_ID })));
    }

    /// <summary>
    /// Datei -> Laden: a file's elements join the model; a taken name keeps its element unless
    /// replaceElementsAtLoad is set, and then one name still names one element.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Load_MergesByReplaceElementsAtLoad(bool replace)
    {
        MCAnaModel model = new MCAnaModel();
        model.mcScalarList.Add(new MCScalar("a", 1.0, MCScalar.MCScalarType.CONSTANT));
        model.mcFctList.Add(new MCFct("f", "a*x"));
        model.mcOptions.replaceElementsAtLoad = replace;
        MCOptions.setMainOptionElement(model.mcOptions);
        MCAnaModel loaded = new MCAnaModel();
        loaded.mcScalarList.Add(new MCScalar("a", 2.0, MCScalar.MCScalarType.CONSTANT));
        loaded.mcScalarList.Add(new MCScalar("b", 3.0, MCScalar.MCScalarType.CONSTANT));
        loaded.mcMatList.Add(new MCMat("f", 1, 1));

        // The saved and reopened file is merged, with the replace flag taken from the global
        // option element.
        Assert.True(model.AddAndMerge(read(save(loaded, MCUpwardPortables.mcVersionNumber_currentFileFormat)), MCOptions.getMainOptionElement().replaceElementsAtLoad));
        Assert.True(model.resolveConsistency(out _, out _));

        // a keeps its position and b is appended; the value of a shows which side won.
        Assert.Equal(new[] { "a", "b" }, model.mcScalarList.ConvertAll(x => x.name));
        Assert.Equal(replace ? 2.0 : 1.0, model.mcScalarList[0].d_value);
        // Without replace, the function f keeps the name and the matrix f is dropped; with
        // replace, the matrix takes the name and the function goes.
        Assert.Equal(replace, model.mcMatList.Contains(new MCMat("f")));
        Assert.Equal(!replace, model.mcFctList.Contains(new MCFct("f")));
    }

    [Fact]
    public void ConsistencyCheck_FindsCyclicDefinitionsOnly()
    {
        MCAnaModel model = new MCAnaModel();
        // a is defined through b, and b by a literal, so there is no cycle.
        model.mcScalarList.Add(new MCScalar("a", "b*2"));
        model.mcScalarList.Add(new MCScalar("b", "3.5e-2"));
        model.mcFctList.Add(new MCFct("f", "a*b+sin(x)"));
        Assert.True(model.consistencyCheck(out string[] cyc, out string excStr));
        Assert.Empty(cyc);
        Assert.Equal(string.Empty, excStr);

        // b = a+1 closes the cycle between a and b, which is reported as both names and with [b]
        // in the message.
        model.mcScalarList[1].str_value = "a+1";
        Assert.False(model.consistencyCheck(out cyc, out excStr));
        Assert.Equal(new[] { "a", "b" }, cyc);
        Assert.Contains("[b]", excStr);
    }

    /// <summary>
    /// Datei -> Einstellungen: the dialog keeps a copy, applies a fresh MCOptions with copyTo and
    /// reports a change when the options differ from the copy.
    /// </summary>
    [Fact]
    public void OptionsDialog_ReportsAChangeOnlyWhenAnOptionDiffers()
    {
        MCOptions orgOptions = new MCAnaModel().mcOptions;
        MCOptions initialCopy = orgOptions.getCopy();

        new MCOptions().copyTo(orgOptions);
        // Applying fresh default options changes nothing, so no difference is reported.
        Assert.False(orgOptions.isDifferentFrom(initialCopy));

        MCOptions applied = new MCOptions { qrSteps = 150 };
        applied.copyTo(orgOptions);
        Assert.True(orgOptions.isDifferentFrom(initialCopy));
        // The copy is separate: it keeps the default 100 while the original now holds 150.
        Assert.Equal(100, initialCopy.qrSteps);
    }
}
