/*
 * Drives each model dialog the way a user would, through the Ui helpers. Text boxes and combo
 * boxes are filled, then the private handlers add, apply, readFields or calculate are invoked. A
 * null return means the input was taken, and a non-null one means it was refused. Each case then
 * checks the model lists the dialog was given. close runs the closing handler, which gives Cancel
 * when nothing changed and OK after a change. xUnit builds a new instance for each test, so main
 * and m start fresh every time.
 */
using System.Windows.Forms;
using MVc2;
using Xunit;
using static MVc2.Tests.Ui;

namespace MVc2.Tests
{
    public class MVDialogTests
    {
        private readonly MVMainForm main = new MVMainForm();
        private readonly MVModel m = new MVModel();

        [Fact]
        public void ConstantsDialogAddsAConstantAndRefusesEmptyInvalidOrTakenNames()
        {
            m.mvFctList.Add(new MVFctDefinition { name = "F" });
            MVConstantsForm form = new MVConstantsForm(main, m, m.mvConstList);
            // Closing before any change gives Cancel.
            Assert.Equal(DialogResult.Cancel, close(form));

            // The comma is accepted as decimal separator, as the stored 0.5 shows.
            type(form, "textBoxName", "T", "textBoxValue", "0,5");
            Assert.Null(call(form, "add"));
            Assert.Equal(0.5, m.mvConstList[0].value);

            // Refused names are: empty, a leading digit, a minus sign, and t and f, which clash
            // with the constant T and the function F when case is ignored.
            foreach (string bad in new[] { "", "2x", "a-b", "t", "f" })
            {
                type(form, "textBoxName", bad);
                Assert.NotNull(call(form, "add"));
            }
            // A valid name with a non-numeric value is refused as well, so the list still holds
            // only T.
            type(form, "textBoxName", "K", "textBoxValue", "zwei");
            Assert.NotNull(call(form, "add"));
            Assert.Single(m.mvConstList);
            // After one successful add the dialog closes with OK.
            Assert.Equal(DialogResult.OK, close(form));
        }

        [Fact]
        public void FunctionDialogRefusesAnExpressionTheCalculatorCannotPrepare()
        {
            m.mvConstList.Add(new MVConstDefinition { name = "T", value = 2 });
            MVFunctionForm form = new MVFunctionForm(main, m, m.mvFctList);
            // X is no constant, so the calculator cannot prepare the expression and add refuses
            // it.
            type(form, "textBoxName", "F", "textBoxExpression", "1/(1+j*w*X)", "textBoxXmin", "0.1", "textBoxXmax", "10", "textBoxSteps", "50");
            Assert.NotNull(call(form, "add"));
            // A valid expression is still refused when the step count is zero.
            type(form, "textBoxExpression", "1/(1+j*w*T)", "textBoxSteps", "0");
            Assert.NotNull(call(form, "add"));
            type(form, "textBoxSteps", "50");
            Assert.Null(call(form, "add"));

            // Übernehmen on the selected entry changes it in place.
            type(form, "textBoxXmax", "100");
            Assert.Null(call(form, "apply"));
            // Only xmax has changed, to 100; every other field keeps the value from the add.
            Assert.Equal(new object[] { "F", "1/(1+j*w*T)", 0.1, 100.0, 50 }, new object[] { m.mvFctList[0].name, m.mvFctList[0].expression, m.mvFctList[0].xmin, m.mvFctList[0].xmax, m.mvFctList[0].steps });
        }

        [Fact]
        public void MappingDialogAddsAPolarMapping()
        {
            MVMappingForm form = new MVMappingForm(main, m, m.mvMapList);
            type(form, "textBoxName", "M", "textBoxExpression", "z^2", "textBoxReMin", "0", "textBoxReMax", "2", "textBoxImGridSteps", "8");
            // Index 1 of the notation list selects POLAR.
            get<ComboBox>(form, "comboBoxNotation").SelectedIndex = 1;
            Assert.Null(call(form, "add"));
            MVMapDefinition map = m.mvMapList[0];
            Assert.Equal(MVMapDefinition.mvMapNotation.POLAR, map.notation);
            // The int 8 is widened to double so that it can share the array with the real bounds.
            Assert.Equal(new[] { 0.0, 2.0, 8 }, new[] { map.re.min, map.re.max, map.im.gridSteps });

            type(form, "textBoxName", "N", "textBoxExpression", "z^");
            // An expression ending in ^ cannot be parsed, so the mapping N is refused.
            Assert.NotNull(call(form, "add"));
        }

        [Fact]
        public void DatasetDialogRefusesAColumnBehindTheColumnCount()
        {
            MVDatasetForm form = new MVDatasetForm(main, m.mvDatasetList);
            // A y column equal to the column count, 4 of 4, is accepted.
            type(form, "textBoxName", "D", "textBoxPath", "d.txt", "textBoxTotalColumns", "4", "textBoxYColumn", "4");
            Assert.Null(call(form, "add"));
            Assert.Equal(4, m.mvDatasetList[0].y_column);

            type(form, "textBoxTotalColumns", "3");
            // With 3 columns, y column 4 lies behind the last one, so apply refuses and the stored
            // count stays 4.
            Assert.NotNull(call(form, "apply"));
            Assert.Equal(4, m.mvDatasetList[0].total_columns);
        }

        [Fact]
        public void CosysDialogWritesTheCurrentSystemStoresOneAndRefusesBadRanges()
        {
            MVCosysForm form = new MVCosysForm(main, m, m.cs, m.csList);
            // Index 2 of the type list selects PLOT; readFields writes the fields into the system
            // passed to it.
            get<ComboBox>(form, "comboBoxType").SelectedIndex = 2;
            type(form, "textBoxXmin", "-0.5", "textBoxXmax", "2");
            Assert.Null(call(form, "readFields", m.cs));
            Assert.Equal(MVCoordSys.mvCSType.PLOT, m.cs.csType);
            Assert.Equal(-0.5, m.cs.xmin);

            // Store keeps the current system in csList.
            call(form, "buttonStore_Click", null, null);
            Assert.Single(m.csList);

            MVCoordSys before = new MVCoordSys();
            m.cs.copyTo(before);
            type(form, "textBoxXmin", "2");
            // A range from 2 to 2 is refused.
            Assert.NotNull(call(form, "readFields", m.cs));
            type(form, "textBoxXmin", "0");
            get<ComboBox>(form, "comboBoxXStyle").SelectedIndex = 1;
            // A log x axis (style index 1) that starts at 0 is refused.
            Assert.NotNull(call(form, "readFields", m.cs));
            get<ComboBox>(form, "comboBoxXStyle").SelectedIndex = 0;
            type(form, "textBoxGridXDelta", "0.001");
            // A grid step of 0.001 is refused as well.
            Assert.NotNull(call(form, "readFields", m.cs));
            // None of the refused reads changed the system, so xmin is still -0.5.
            Assert.Equal(before.xmin, m.cs.xmin);

            // A log y axis in dB from 0.01 to 10 is accepted.
            get<ComboBox>(form, "comboBoxYStyle").SelectedIndex = 1;
            get<CheckBox>(form, "checkBoxDB").Checked = true;
            type(form, "textBoxGridXDelta", "1", "textBoxYmin", "0.01", "textBoxYmax", "10", "textBoxGridYStart", "0.01", "textBoxY0", "0.01");
            Assert.Null(call(form, "readFields", m.cs));
            Assert.True(m.cs.yStyle_dB);

            // Load writes the stored system back into the fields, which brings back the xmin typed
            // before the store.
            call(form, "buttonLoad_Click", null, null);
            Assert.Equal("-0.5", get<TextBox>(form, "textBoxXmin").Text);
        }

        [Fact]
        public void AppearanceDialogSetsTheSecondPenOfAMappingAndRefusesUnknownColours()
        {
            m.mvFctList.Add(new MVFctDefinition { name = "F" });
            m.mvMapList.Add(new MVMapDefinition { name = "M" });
            MVAppearanceForm form = new MVAppearanceForm(main, m.mvFctList, m.mvDatasetList, m.mvMapList);
            // With F and M listed, index 2 is the second pen of M: the function's pen comes first,
            // then the mapping's two pens.
            get<ListBox>(form, "listBoxEntries").SelectedIndex = 2;
            get<ComboBox>(form, "comboBoxColor").Text = "green";
            type(form, "textBoxWidth", "2,5");
            get<ComboBox>(form, "comboBoxDashStyle").SelectedIndex = 2;
            get<ComboBox>(form, "comboBoxCurveStyle").SelectedIndex = 4;
            Assert.Null(call(form, "apply"));
            MVPen pen = m.mvMapList[0].mvPenVConst;
            // The colour is stored as Green and the width takes a decimal comma; dash index 2 is
            // Dot and curve index 4 is circles.
            Assert.Equal(new object[] { "Green", 2.5f, System.Drawing.Drawing2D.DashStyle.Dot, MVPen.MVCurveStyle.MVCIRCLES }, new object[] { pen.color, pen.width, pen.dashStyle, pen.curveStyle });
            // The first pen of the mapping keeps its Blue.
            Assert.Equal("Blue", m.mvMapList[0].mvPenUConst.color);

            get<ComboBox>(form, "comboBoxColor").Text = "Grünlich";
            // An unknown colour name is refused.
            Assert.NotNull(call(form, "apply"));
        }

        [Fact]
        public void LegendDialogSetsEntryAndSettings()
        {
            m.mvDatasetList.Add(new MVDatasetDefinition { name = "D" });
            MVLegendForm form = new MVLegendForm(main, m.mvFctList, m.mvDatasetList, m.mvMapList, m.mvSettings);
            get<CheckBox>(form, "checkBoxActive").Checked = false;
            type(form, "textBoxText", "Messung", "textBoxPosition", "3");
            Assert.Null(call(form, "apply"));
            get<CheckBox>(form, "checkBoxFrameDraw").Checked = false;
            Assert.Equal(new object[] { false, "Messung", 3 }, new object[] { m.mvDatasetList[0].mvLegend.active, m.mvDatasetList[0].mvLegend.text, m.mvDatasetList[0].mvLegend.position });
            // The frame setting is read after the check box change with no further apply.
            Assert.False(m.mvSettings.legendFrameDraw);
            // legendVisible stays true while the frame is switched off.
            Assert.True(m.mvSettings.legendVisible);
            Assert.Equal(DialogResult.OK, close(form));
        }

        [Fact]
        public void CalculatorEvaluatesAnExpressionAndADefinitionAtItsValue()
        {
            m.mvConstList.Add(new MVConstDefinition { name = "T", value = 0.5 });
            m.mvFctList.Add(new MVFctDefinition { name = "F", expression = "1/(1+j*w*T)" });
            m.mvMapList.Add(new MVMapDefinition { name = "M", expression = "z*z" });
            MVCalculatorForm form = new MVCalculatorForm(main, m, m.mvFctList, m.mvMapList);
            TextBox result = get<TextBox>(form, "textBoxResult");

            type(form, "textBoxExpression", "2*T");
            // 2*T with T = 0.5 gives 1, which is shown as 1 + j*0.
            Assert.Null(call(form, "calculate"));
            Assert.Equal("1 + j*0", result.Text);

            // Index 1 selects F, and the value 2 of the expression becomes w: F(2) = 1/(1+j*2*0.5)
            // = 1/(1+j) = 0.5 - 0.5j.
            get<ComboBox>(form, "comboBoxDefinition").SelectedIndex = 1;
            type(form, "textBoxExpression", "4*T");
            Assert.Null(call(form, "calculate"));
            Assert.Equal("0.5 - j*0.5", result.Text);

            // Index 2 selects M: with z = 1+j, z*z = 2j.
            get<ComboBox>(form, "comboBoxDefinition").SelectedIndex = 2;
            type(form, "textBoxExpression", "1+j");
            Assert.Null(call(form, "calculate"));
            Assert.Equal("0 + j*2", result.Text);

            type(form, "textBoxExpression", "w");
            // With the mapping selected, w is no known name, so calculate refuses.
            Assert.NotNull(call(form, "calculate"));
            // The calculator leaves the model as it was, so closing gives Cancel.
            Assert.Equal(DialogResult.Cancel, close(form));
        }

        [Fact]
        public void CommentDialogReturnsOkOnlyWhenSomethingChanged()
        {
            MVCommentForm form = new MVCommentForm(main, m.mvComment);
            // OK with nothing changed still closes with Cancel.
            call(form, "buttonOK_Click", null, null);
            Assert.Equal(DialogResult.Cancel, close(form));

            form = new MVCommentForm(main, m.mvComment);
            get<CheckBox>(form, "checkBoxOpenAtLoad").Checked = true;
            call(form, "buttonOK_Click", null, null);
            Assert.Equal(DialogResult.OK, close(form));
            // The check box value reaches the model's comment.
            Assert.True(m.mvComment.openCommentDialogAtLoad);
        }
    }
}
