/*
 * Replays the main window's jobs through the core, without any UI. launch splits, evaluates,
 * formats and stores an input line the way the handlers do, numerically or symbolically.
 * saveProject and openProject write and read the tagged binary project stream: -1 file format
 * version, -2 code version, 1 model, 2 input lines, 3 output elements, with 999 closing each loop.
 * dragSave, mvdglDragSave and dropLoad do the same for drag-and-drop streams, including the MVDgl
 * import through the transfer bridge. The tests chain these helpers: launch into a fresh model
 * from newModel, save and open, then launch again on the read model, or drop and merge with
 * AddMergeAndCheckForDragAndDrop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MVDgl;
using SelvaVel;
using Xunit;

/// <summary>
/// The jobs of the main window (input pane, project file with both panes, drag and drop, MVDgl
/// import), called as its handlers call the core.
/// </summary>
public class MCMainWindowTests
{
    /// <summary>
    /// Return in the input pane: the line split as launch_eval splits it, evaluated as
    /// launchedActionWorker evaluates it, and written and stored as showLaunchedActionWorkerResult
    /// does (placeMC*InList does the handler's Find, Add or copyTo and Remove; its comparison for
    /// complex results is left out). Returns the output element (line, table cells), or null where
    /// the handler shows only a message.
    /// </summary>
    private static (string line, string[][] cells)? launch(MCAnaModel model, string inLine, bool symbolic)
    {
        // Keeps the text after the first tab; without a tab IndexOf returns −1, so the whole line
        // is kept.
        string tmpStr = inLine.Substring(inLine.IndexOf('\t') + 1);
        int commentPos = tmpStr.IndexOf("//");
        // A line that starts with // gives no output; a trailing comment is cut off, so "b = a*3
        // // Kommentar" becomes "b = a*3 ".
        if (commentPos == 0) return null;
        if (commentPos > 0) tmpStr = tmpStr.Substring(0, commentPos);
        // The split is at the first '='. With none present, eqPos is −1, the whole text is the
        // expression and the target is empty.
        int eqPos = tmpStr.IndexOf('=');
        MCFct inFct = new MCFct(string.Empty, MCExpression.prepareForProcessing(tmpStr.Substring(eqPos + 1)));
        string target = MCExpression.getPreparedNameString(eqPos > 0 ? tmpStr.Substring(0, eqPos) : string.Empty);

        MCExpressionEval ev = new MCExpressionEval(model.mcScalarList, model.mcMatList, model.mcFctList);
        // In symbolic mode, expressions with exclusive functions skip the numeric evaluation
        // entirely.
        bool doExclEval = symbolic && ev.containsExclusiveFunctions(inFct.fctStr);
        MCSymTab result = new MCSymTab("NoResult"), simplified = null, plbEval = null;
        string plb = string.Empty;
        if (!doExclEval)
        {
            // A numeric failure ends a numeric launch with null, for example f = a*x where x has
            // no value; a symbolic launch carries on with "NoResult".
            try { result = ev.eval(inFct, 0); }
            catch (Exception) { if (!symbolic) return null; }
        }
        if (symbolic)
        {
            simplified = new MCExpressionSimplify(ev).simplify(inFct, 0);
            MCExpressionPlausibility plbOp = new MCExpressionPlausibility(ev, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);
            if (simplified.isScalar())
            {
                plb = plbOp.checkPlausibility(simplified.simplified_Str);
                if (!doExclEval) plbEval = ev.eval(plb, 0);
            }
            else
            {
                plbOp.checkPlausibility(simplified.mcMat);
                if (!doExclEval) plbEval = ev.eval(simplified.mcMat, 0);
            }
        }

        string head = (target.Length > 0 ? target + " = " : string.Empty) + inFct.fctStr;
        string cut = MCExpression.getCutDigitFormat(model.mcSettings.digits);
        // The kind of output follows the symbolic result first, then its numeric evaluation, and
        // only then the plain numeric result.
        MCSymTab.MCExprId id = simplified?.id ?? plbEval?.id ?? result.id;
        if (id == MCSymTab.MCExprId.MCScalar)
        {
            MCScalar s = result.mcScalar?.getCopy() ?? new MCScalar();
            // The copy keeps result untouched. str_value carries the symbolic form, which is empty
            // in numeric mode, so "b = a*3" shows "= 3*a" and then "= 6".
            s.str_value = plb;
            string line = MCExpression.cutDecimalsPrecision(head + " \r\n= " + s.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, symbolic), cut);
            // The numeric value is appended as an extra line only when the plausibility string
            // evaluated to a scalar.
            if (plbEval?.isScalar() == true) line += "\r\n= " + plbEval.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
            // A real result whose symbolic form is not a single number is stored as a function
            // named after the target, as with b:3*a. Otherwise the scalar itself is stored; its
            // name is assigned inside the condition, and validationCheck refuses reserved names
            // such as pi.
            if (plb.Length > 0 && s.isReal() && !MCExpression.isSingleNumber(plb, out _))
            {
                MCFct f = new MCFct(target, plb);
                if (f.name.Length > 0 && MCVarious.validationCheck(model.mcScalarList, model.mcMatList, model.mcFctList, f)) MCVarious.placeMCFctInList(model.mcScalarList, model.mcMatList, model.mcFctList, f);
            }
            else if (result.mcScalar != null && (s.name = target).Length > 0 && MCVarious.validationCheck(model.mcScalarList, model.mcMatList, model.mcFctList, s))
            {
                MCVarious.placeMCScalarInList(model.mcScalarList, model.mcMatList, model.mcFctList, s);
            }
            return (line, null);
        }
        MCMat m = simplified?.id == MCSymTab.MCExprId.MCMatrix ? simplified.mcMat : result.mcMat;
        // At most 10 columns are rendered per row; every row is rendered.
        string[][] cells = Enumerable.Range(0, m.rows).Select(i => Enumerable.Range(0, Math.Min(m.columns, 10))
            .Select(k => MCExpression.cutDecimalsPrecision(m.m[i, k].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, symbolic), cut)).ToArray()).ToArray();
        if ((m.name = target).Length > 0 && MCVarious.validationCheck(model.mcScalarList, model.mcMatList, model.mcFctList, m))
        {
            MCVarious.placeMCMatInList(model.mcScalarList, model.mcMatList, model.mcFctList, m);
        }
        // A matrix result gives a heading ending in " = ", and the values follow in the cells.
        return (MCExpression.cutDecimalsPrecision(head + " = ", cut), cells);
    }

    private static MCAnaModel newModel()
    {
        MCAnaModel model = new MCAnaModel();
        // The model's options become the main options before any evaluation, and the
        // coordinate-system list is reset so state from an earlier model does not remain.
        MCOptions.setMainOptionElement(model.mcOptions);
        MCVarious.resetVACoordSys_List();
        return model;
    }

    /// <summary>
    /// Datei -> Speichern: the tags MenuItem_FileSaveClick writes; the input block as
    /// rtbIn_writeToFile, the output block as rtbOut_writeToFile and MCOutElement.writeToFile.
    /// </summary>
    private static byte[] saveProject(MCAnaModel model, string[] inLines, (string line, string[][] cells)[] outElements)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        // Each block is an int tag followed by its payload; BinaryWriter writes strings with a
        // length prefix, which is what ReadString expects on the way back.
        bw.Write(-1); MCUpwardPortables.mcVersionNumber_currentFileFormat.writeToFile(bw);
        bw.Write(-2); MCUpwardPortables.mcVersionNumber_currentCode.writeToFile(bw);
        bw.Write(1); model.writeToFile(bw);
        bw.Write(2);
        // Every input line is preceded by tag 1, and the block ends with 999.
        foreach (string x in inLines) { bw.Write(1); bw.Write(x); }
        bw.Write(999);
        bw.Write(3);
        foreach ((string line, string[][] cells) in outElements)
        {
            bw.Write(100);
            // Each output element is tag 100 followed by fields: 1 the line, 2 with no payload, 3
            // rows, 4 columns, 5 then the cells row by row, and 999 to close. A null cells array
            // writes 0 rows, 0 columns and no strings.
            bw.Write(1); bw.Write(line); bw.Write(2);
            bw.Write(3); bw.Write(cells?.Length ?? 0); bw.Write(4); bw.Write(cells?[0].Length ?? 0); bw.Write(5);
            foreach (string c in cells?.SelectMany(x => x) ?? new string[0]) bw.Write(c);
            bw.Write(999);
        }
        // The first 999 closes the output block; the second ends the top-level tag loop.
        bw.Write(999);
        bw.Write(999);
        return ms.ToArray();
    }

    /// <summary>
    /// Datei -> Öffnen: the tag loop of MenuItem_FileOpenClick with rtbIn_readFromFile,
    /// rtbOut_readFromFile and MCOutElement.readFromFile; null where it refuses the file.
    /// </summary>
    private static MCAnaModel openProject(byte[] file, List<string> inLines, List<(string line, string[][] cells)> outElements)
    {
        BinaryReader br = new BinaryReader(new MemoryStream(file));
        MCAnaModel model = new MCAnaModel();
        MCVarious.resetVACoordSys_List();
        for (int tag = br.ReadInt32(); tag != 999; tag = br.ReadInt32())
        {
            if (tag == -1 || tag == -2)
            {
                MCVersionNumber v = new MCVersionNumber();
                // The file-format version must belong to this application and must not be newer
                // than the current format; the code version under -2 is only read.
                if (!v.readFromFile(br) || (tag == -1 && (!v.isThisApplication() || MCVersionNumber.VersionCompare(v, MCUpwardPortables.mcVersionNumber_currentFileFormat) > 0))) return null;
            }
            else if (tag == 1)
            {
                if (!model.readFromFile(br)) return null;
                MCOptions.setMainOptionElement(model.mcOptions);
                // After the model is read, its options become the main options, and the model must
                // resolve consistently.
                Assert.True(model.resolveConsistency(out _, out string excStr), excStr);
            }
            else if (tag == 2)
            {
                for (int t = br.ReadInt32(); t != 999; t = br.ReadInt32()) inLines.Add(br.ReadString());
            }
            else if (tag == 3)
            {
                for (int t = br.ReadInt32(); t != 999; t = br.ReadInt32())
                {
                    string line = string.Empty;
                    int rows = 0, cols = 0;
                    string[][] cells = null;
                    for (int f = br.ReadInt32(); f != 999; f = br.ReadInt32())
                    {
                        if (f == 1) line = br.ReadString();
                        else if (f == 3) rows = br.ReadInt32();
                        else if (f == 4) cols = br.ReadInt32();
                        else if (f == 5 && rows > 0 && cols > 0) cells = Enumerable.Range(0, rows).Select(i => Enumerable.Range(0, cols).Select(k => br.ReadString()).ToArray()).ToArray();
                    }
                    outElements.Add((line, cells));
                }
            }
            else return null;
        }
        return model;
    }

    /// <summary>
    /// Drag out of a grid: the stream MainWindow.dragAndDrop_FileSave writes for a model of the
    /// dragged element.
    /// </summary>
    private static byte[] dragSave(MCAnaModel tmpModel)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        // The drag stream uses the drag-and-drop format version under -3 in place of the
        // file-format version.
        bw.Write(-3); MCUpwardPortables.mvctVersionNumber_currentDragAndDropFormat.writeToFile(bw);
        bw.Write(-2); MCUpwardPortables.mcVersionNumber_currentCode.writeToFile(bw);
        bw.Write(1); tmpModel.writeToTempFileForDragAndDrop(bw);
        bw.Write(999);
        return ms.ToArray();
    }

    /// <summary>
    /// Drop: MainWindow.dragAndDrop_FileLoad with its MVDgl branch (dragAndDrop_MVDglFileLoad and
    /// the transfer); false where it refuses the data.
    /// </summary>
    private static bool dropLoad(byte[] stream, out MCAnaModel read, out ImportMVDgl_TransferBridge.ImportMVDglError rc, out string excStr)
    {
        BinaryReader br = new BinaryReader(new MemoryStream(stream));
        read = new MCAnaModel();
        rc = ImportMVDgl_TransferBridge.ImportMVDglError.NO_ERROR;
        excStr = string.Empty;
        for (int tag = br.ReadInt32(); tag != 999; tag = br.ReadInt32())
        {
            if (tag == -3)
            {
                MCVersionNumber v = new MCVersionNumber();
                // A newer drag-and-drop format is refused before its origin is checked.
                if (!v.readFromFile(br) || MCVersionNumber.VersionCompare(v, MCUpwardPortables.mvctVersionNumber_currentDragAndDropFormat) > 0) return false;
                if (v.isMVDglApplication())
                {
                    MVModel mvModel = new MVModel();
                    int[] combinedFctDim = new int[3];
                    // In the MVDgl branch, the rest of the stream is read as MVDgl tags up to its
                    // 999, so the method returns from here and never resumes the outer loop.
                    for (int t = br.ReadInt32(); t != 999; t = br.ReadInt32())
                    {
                        if (t == -2 && !new MVVersionNumber().readFromFile(br)) return false;
                        if (t == 1 && !mvModel.readFromFile(br, combinedFctDim)) return false;
                    }
                    if (!mvModel.hasDragAndDropData()) return false;
                    // The transfer fills read from the MVDgl model; its return code decides the
                    // result and is passed out alongside excStr.
                    rc = ImportMVDgl_TransferBridge.transfer(read, mvModel, out excStr);
                    return rc == ImportMVDgl_TransferBridge.ImportMVDglError.NO_ERROR;
                }
                if (!v.isThisApplication()) return false;
            }
            else if (tag == -2) Assert.True(new MCVersionNumber().readFromFile(br));
            else if (tag != 1 || !read.readFromFile(br)) return false;
        }
        // Even a stream that reads cleanly is refused if it carries no drag-and-drop data.
        return read.hasDragAndDropData();
    }

    /// <summary>
    /// The lines cover a plain assignment, a trailing comment, an expression with a free variable,
    /// a matrix, and a line that is only a comment.
    /// </summary>
    private static readonly string[] inputLines = { "a = 2", "b = a*3 // Kommentar", "f = a*x", "M = E(2)*b", "// nur Kommentar" };

    /// <summary>
    /// Numerically f = a*x fails (x has no value) and nothing is stored; symbolically a result
    /// that is no number is stored as a function of the target's name.
    /// </summary>
    [Fact]
    public void InputLines_AreEvaluatedAndStoredAsTheSettingsSay()
    {
        MCAnaModel model = newModel();
        var outs = inputLines.Select(x => launch(model, x, false)).ToArray();
        // Numerically, f = a*x and the comment line give null. M = E(2)*b is the 2×2 identity
        // times 6, shown as cells.
        Assert.Equal(new[] { "a = 2 \r\n= 2", "b = a*3 \r\n= 6", null, "M = E(2)*b = ", null }, outs.Select(x => x?.line));
        Assert.Equal(new[] { new[] { "6", "0" }, new[] { "0", "6" } }, outs[3]?.cells);
        Assert.Equal(new[] { "a", "b" }, model.mcScalarList.Select(x => x.name));
        Assert.Empty(model.mcFctList);
        Assert.Equal(6.0, model.mcMatList.Single().m[1, 1].d_value);
        // A line without a target is shown but not stored, so the scalar count stays at 2.
        Assert.Equal("1/3 \r\n= 0.333333", launch(model, "1/3", false)?.line);
        Assert.Equal(2, model.mcScalarList.Count);

        model = newModel();
        outs = inputLines.Select(x => launch(model, x, true)).ToArray();
        // Symbolically, a is a number and stays a scalar, while b and f are stored as functions;
        // the third line of b is its numeric value 6.
        Assert.Equal(new[] { "a = 2 \r\n= 2\r\n= 2", "b = a*3 \r\n= 3*a\r\n= 6", "f = a*x \r\n= a*x", "M = E(2)*b = ", null }, outs.Select(x => x?.line));
        Assert.Equal(new[] { "a" }, model.mcScalarList.Select(x => x.name));
        Assert.Equal(new[] { "b:3*a", "f:a*x" }, model.mcFctList.Select(x => x.name + ":" + x.fctStr));
        // The matrix cell shows the symbolic 3*a, while the stored element still holds the numeric
        // value 6.
        Assert.Equal("3*a", outs[3]?.cells[1][1]);
        Assert.Equal(6.0, model.mcMatList.Single().m[1, 1].d_value);
    }

    [Fact]
    public void Project_WithBothPanes_IsReadBackInTheSameTagOrder()
    {
        MCAnaModel model = newModel();
        // Null outputs are dropped before saving, while all five input lines are saved.
        var outs = inputLines.Select(x => launch(model, x, true)).Where(x => x != null).Select(x => x.Value).ToArray();

        List<string> inLines = new List<string>();
        var outElements = new List<(string line, string[][] cells)>();
        MCAnaModel read = openProject(saveProject(model, inputLines, outs), inLines, outElements);

        Assert.Equal(inputLines, inLines);
        Assert.Equal(outs, outElements);
        // The read model still holds M = 6·E(2), so det(M) = 6·6 = 36.
        Assert.Equal("c = det(M) \r\n= 36", launch(read, "c = det(M)", false)?.line);
    }

    /// <summary>
    /// A function dragged out of the grid and dropped on the input pane replaces the scalar of its
    /// name; rtbIn_Drop echoes "target = definition".
    /// </summary>
    [Fact]
    public void DragAndDrop_OfAFunction_IsMerged()
    {
        MCAnaModel tmpModel = new MCAnaModel();
        // The dragged function f carries the target name y, and the receiving model already holds
        // a constant named f.
        tmpModel.mcFctList.Add(new MCFct("f", "a*x") { targetName = "y" });
        MCAnaModel model = newModel();
        model.mcScalarList.Add(new MCScalar("f", 1.0, MCScalar.MCScalarType.CONSTANT));

        Assert.True(dropLoad(dragSave(tmpModel), out MCAnaModel read, out _, out _));
        // Merging replaces the scalar f with the function f and reports no error text.
        Assert.True(model.AddMergeAndCheckForDragAndDrop(read, out _, out string excStr, true));

        Assert.Equal(string.Empty, excStr);
        Assert.Empty(model.mcScalarList);
        Assert.Equal("y = a*x", read.mcFctList[0].targetName + " = " + read.mcFctList[0].fctStr);
        Assert.Equal("a*x", model.mcFctList.Single().fctStr);
    }

    /// <summary>
    /// The stream MVDgl writes when one drags its data: its drag-and-drop header, its code version
    /// and its model.
    /// </summary>
    private static byte[] mvdglDragSave(MVModel mvModel)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        // The default MVVersionNumber under -3 is what dropLoad recognises as MVDgl; -2 carries a
        // code version with minor 4.
        bw.Write(-3); new MVVersionNumber().writeToFile(bw);
        bw.Write(-2); new MVVersionNumber { minor = 4 }.writeToFile(bw);
        bw.Write(1); mvModel.writeToFile(bw);
        bw.Write(999);
        return ms.ToArray();
    }

    [Fact]
    public void DragAndDrop_FromMVDgl_IsTransferredAndMerged()
    {
        MVModel mvModel = new MVModel();
        mvModel.mvFctList.Add(new MVFct { name = "g", variable = "t", fctStr = "exp(-t)" });
        mvModel.mvDatasetList.Add(new MVDataset { name = "Messung", x = new[] { 0.0, 0.5, 1.0 }, y = new[] { 1.0, 0.6, 0.37 } });
        MCAnaModel model = newModel();

        Assert.True(dropLoad(mvdglDragSave(mvModel), out MCAnaModel read, out _, out string excStr), excStr);
        Assert.True(model.AddMergeAndCheckForDragAndDrop(read, out _, out excStr, true));

        MCFct g = model.mcFctList.Single();
        // The function keeps its own variable t, and g(0) = exp(0) = 1.
        Assert.Equal("g(t) = exp(-t)", g.name + "(" + g.dependencyStr + ") = " + g.fctStr);
        Assert.Equal(1.0, new MCExpressionEval(model.mcScalarList, model.mcMatList, model.mcFctList).eval("g(0)").mcScalar.d_value);
        MCDataset ds = model.mcDatasetList.Single();
        // Three points from 0 to 1 give x_min 0, x_max 1 and 2 steps.
        Assert.Equal((0.0, 1.0, 2), (ds.x_min, ds.x_max, ds.steps));
        Assert.Equal(new[] { 0.0, 0.5, 1.0 }, ds.column[0].d_value);
        Assert.Equal(new[] { 1.0, 0.6, 0.37 }, ds.column[1].d_value);
    }

    /// <summary>
    /// An imported series has no function or scalar to compute it again: its values go through
    /// Datei -> Speichern and Öffnen, and the Datenreihe window's Speichern reads every column.
    /// </summary>
    [Fact]
    public void DragAndDrop_FromMVDgl_SeriesKeepsItsValuesThroughSaveAndOpen()
    {
        MVModel mvModel = new MVModel();
        mvModel.mvDatasetList.Add(new MVDataset { name = "Messung", x = new[] { 0.0, 0.5, 1.0 }, y = new[] { 1.0, 0.6, 0.37 } });
        MCAnaModel model = newModel();
        Assert.True(dropLoad(mvdglDragSave(mvModel), out MCAnaModel read, out _, out string excStr), excStr);
        Assert.True(model.AddMergeAndCheckForDragAndDrop(read, out _, out excStr, true));

        // The merged model goes through an empty-paned save and open, and the series must come
        // back from its stored values alone.
        MCDataset ds = openProject(saveProject(model, new string[0], new (string, string[][])[0]), new List<string>(), new List<(string, string[][])>()).mcDatasetList.Single();
        Assert.Equal(new[] { 0.0, 0.5, 1.0 }, ds.column[0].d_value);
        Assert.Equal(new[] { 1.0, 0.6, 0.37 }, ds.column[1].d_value);
        // Entry 1 of every column, formatted invariantly: x 0.5, y 0.6, and three further columns
        // that hold 0.
        Assert.Equal("0.5\t0.6\t0\t0\t0", string.Join("\t", ds.column.Select(c => c.d_value[1].ToString("0.####", System.Globalization.CultureInfo.InvariantCulture))));
    }

    /// <summary>
    /// A target that names a constant or function of the language is refused as the other
    /// definition windows refuse it, and the constant keeps its value.
    /// </summary>
    [Fact]
    public void InputLine_WithAReservedNameAsTarget_IsRefused()
    {
        MCAnaModel model = newModel();
        List<string> messages = new List<string>();
        // Messages are collected instead of shown, so the two refusals can be counted.
        MCTask.showMessage = (text, caption) => messages.Add(text);
        launch(model, "pi = 3", false);
        launch(model, "i = 5", false);

        Assert.Empty(model.mcScalarList);
        Assert.Equal(2, messages.Count(x => x.Contains("ist ein reservierter Name (Konstante oder Funktion)!")));
        // pi keeps its value, and 2·pi shows as 6.283185.
        Assert.Equal("2*pi \r\n= 6.283185", launch(model, "2*pi", false)?.line);
    }

    /// <summary>
    /// What SelvaVel can't take is refused with the transfer error the drop shows.
    /// </summary>
    [Fact]
    public void DragAndDrop_FromMVDgl_RefusesInvalidNamesAndSeries()
    {
        MVModel badName = new MVModel();
        // The name "g 2" contains a space, and that name is refused.
        badName.mvFctList.Add(new MVFct { name = "g 2", variable = "t", fctStr = "t" });
        MVModel onePoint = new MVModel();
        // A series with a single point is refused as an invalid dataset.
        onePoint.mvDatasetList.Add(new MVDataset { name = "Messung", x = new[] { 1.0 }, y = new[] { 2.0 } });

        Assert.False(dropLoad(mvdglDragSave(badName), out _, out var rc, out string excStr));
        Assert.Equal(ImportMVDgl_TransferBridge.ImportMVDglError.INVALID_NAME, rc);
        // The error text names the refused item in brackets.
        Assert.Contains("[g 2]", excStr);
        Assert.False(dropLoad(mvdglDragSave(onePoint), out _, out rc, out excStr));
        Assert.Equal(ImportMVDgl_TransferBridge.ImportMVDglError.INVALID_DATASET, rc);
        Assert.Contains("[Messung]", excStr);
    }
}
