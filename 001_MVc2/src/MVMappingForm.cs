/*
 * Edits the list of mappings in place through the MVListForm buttons. The two input coordinates
 * share one layout: showRange and readRange move an MVMapRange into or out of four text boxes, one
 * set for u or r and one for v or phi. readEntry parses both ranges, checks the name against all
 * four model lists and test-prepares the expression. It writes into the entry only after all of
 * these pass.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace MVc2
{
    /// <summary>
    /// Dialog "Abbildungen": name, expression in z, notation, the ranges of u and v (or r and
    /// phi) with their steps and grid steps, and visibility of each mapping. An expression that
    /// MVCalculator cannot prepare with the constants is refused.
    /// </summary>
    public class MVMappingForm : MVListForm
    {
        /// <summary>
        /// Indexed by the mvMapNotation value: entry 0 is CARTESIAN and entry 1 is POLAR, so this
        /// order must match the enum.
        /// </summary>
        private static readonly string[] notationTexts = { "kartesisch: z = u + jv", "polar: z = r·e^(j·phi)" };

        private MVModel mvModel;

        private TextBox textBoxName;
        private TextBox textBoxExpression;
        private ComboBox comboBoxNotation;
        private TextBox textBoxReMin;
        private TextBox textBoxReMax;
        private TextBox textBoxReSteps;
        private TextBox textBoxReGridSteps;
        private TextBox textBoxImMin;
        private TextBox textBoxImMax;
        private TextBox textBoxImSteps;
        private TextBox textBoxImGridSteps;
        private CheckBox checkBoxVisible;

        public MVMappingForm(MVMainForm owner, MVModel mvModel, List<MVMapDefinition> mvMapList) : base(owner, mvMapList, true)
        {
            this.mvModel = mvModel;
            InitializeComponent();
            fillList(0);
        }

        /// <summary>
        /// The fields run down to row 11, where the base buttons sit at rows 11 and 12. Growing the
        /// client area by two rows moves those bottom-anchored buttons below the fields and
        /// stretches the list box.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxName = addTextBox("Name:", 0);
            this.textBoxExpression = addTextBox("w(z) =", 1);
            this.comboBoxNotation = addComboBox("Notation:", 2, notationTexts);
            this.textBoxReMin = addTextBox("u bzw. r min:", 3);
            this.textBoxReMax = addTextBox("u bzw. r max:", 4);
            this.textBoxReSteps = addTextBox("u/r Schritte:", 5);
            this.textBoxReGridSteps = addTextBox("u/r Gitterschritte:", 6);
            this.textBoxImMin = addTextBox("v bzw. phi min:", 7);
            this.textBoxImMax = addTextBox("v bzw. phi max:", 8);
            this.textBoxImSteps = addTextBox("v/phi Schritte:", 9);
            this.textBoxImGridSteps = addTextBox("v/phi Gitterschritte:", 10);
            this.checkBoxVisible = addCheckBox("sichtbar", 11);
            this.ClientSize = new System.Drawing.Size(ClientSize.Width, ClientSize.Height + 2 * ROW_HEIGHT);
            this.Text = "Abbildungen";
        }

        protected override object newEntry()
        {
            return new MVMapDefinition();
        }

        protected override string entryText(object entry)
        {
            MVMapDefinition m = (MVMapDefinition)entry;
            return m.name + ": " + m.expression;
        }

        protected override void showEntry(object entry)
        {
            MVMapDefinition m = (MVMapDefinition)entry;
            textBoxName.Text = m.name;
            textBoxExpression.Text = m.expression;
            comboBoxNotation.SelectedIndex = (int)m.notation;
            showRange(m.re, textBoxReMin, textBoxReMax, textBoxReSteps, textBoxReGridSteps);
            showRange(m.im, textBoxImMin, textBoxImMax, textBoxImSteps, textBoxImGridSteps);
            checkBoxVisible.Checked = m.visible;
        }

        private static void showRange(MVMapRange range, TextBox min, TextBox max, TextBox steps, TextBox gridSteps)
        {
            // Format "R" keeps every digit, so reading the boxes back yields the same doubles.
            min.Text = MVExpression.getValueString(range.min, "R");
            max.Text = MVExpression.getValueString(range.max, "R");
            steps.Text = range.steps.ToString();
            gridSteps.Text = range.gridSteps.ToString();
        }

        private static MVMapRange readRange(TextBox min, TextBox max, TextBox steps, TextBox gridSteps)
        {
            // A fresh object is built, so a malformed field throws before the entry is touched. A
            // decimal comma such as "-1,5" reads as -1.5. Steps and grid steps must be at least 1;
            // a min above max is passed through.
            return new MVMapRange { min = number(min), max = number(max), steps = integer(steps, 1), gridSteps = integer(gridSteps, 1) };
        }

        protected override string readEntry(object entry)
        {
            string name = textBoxName.Text.Trim();
            MVMapRange re = readRange(textBoxReMin, textBoxReMax, textBoxReSteps, textBoxReGridSteps);
            MVMapRange im = readRange(textBoxImMin, textBoxImMax, textBoxImSteps, textBoxImGridSteps);

            string error = checkName(name, entry, mvModel.mvConstList, mvModel.mvFctList, mvModel.mvDatasetList, mvModel.mvMapList);
            if (error != null) return error;
            // Only the typed expression is test-prepared, on a throwaway definition; the notation
            // and the ranges play no part in this check.
            if (!MVCalculator.resetTo(new MVMapDefinition { expression = textBoxExpression.Text }, mvModel.mvConstList))
            {
                return "Der Ausdruck kann nicht berechnet werden (Syntaxfehler oder unbekannter Name)!";
            }

            MVMapDefinition m = (MVMapDefinition)entry;
            m.name = name;
            m.expression = textBoxExpression.Text;
            // The drop-down list offers only the two notationTexts, so the index maps straight
            // onto the enum.
            m.notation = (MVMapDefinition.mvMapNotation)comboBoxNotation.SelectedIndex;
            // The ranges are replaced by the newly read objects rather than edited field by field.
            m.re = re;
            m.im = im;
            m.visible = checkBoxVisible.Checked;
            return null;
        }
    }
}
