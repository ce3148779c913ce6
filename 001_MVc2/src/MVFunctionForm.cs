/*
 * Edits the list of functions in place through the MVListForm buttons. readEntry parses the
 * parameter range and the steps first, so a malformed number is refused through the
 * FormatException that MVListForm catches. It then checks the name against constants, functions,
 * data series and mappings alike, and test-prepares the expression before anything is written into
 * the entry.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace MVc2
{
    /// <summary>
    /// Dialog "Funktionen": name, expression in w (or ω), parameter range, steps and visibility of
    /// each function. An expression that MVCalculator cannot prepare with the constants is
    /// refused.
    /// </summary>
    public class MVFunctionForm : MVListForm
    {
        private MVModel mvModel;

        private TextBox textBoxName;
        private TextBox textBoxExpression;
        private TextBox textBoxXmin;
        private TextBox textBoxXmax;
        private TextBox textBoxSteps;
        private CheckBox checkBoxVisible;

        public MVFunctionForm(MVMainForm owner, MVModel mvModel, List<MVFctDefinition> mvFctList) : base(owner, mvFctList, true)
        {
            this.mvModel = mvModel;
            InitializeComponent();
            fillList(0);
        }

        private void InitializeComponent()
        {
            this.textBoxName = addTextBox("Name:", 0);
            this.textBoxExpression = addTextBox("w(ω) =", 1);
            this.textBoxXmin = addTextBox("ω min:", 2);
            this.textBoxXmax = addTextBox("ω max:", 3);
            this.textBoxSteps = addTextBox("Schritte:", 4);
            this.checkBoxVisible = addCheckBox("sichtbar", 5);
            this.Text = "Funktionen";
        }

        protected override object newEntry()
        {
            return new MVFctDefinition();
        }

        protected override string entryText(object entry)
        {
            MVFctDefinition f = (MVFctDefinition)entry;
            return f.name + ": " + f.expression;
        }

        protected override void showEntry(object entry)
        {
            MVFctDefinition f = (MVFctDefinition)entry;
            textBoxName.Text = f.name;
            textBoxExpression.Text = f.expression;
            // The round-trip format "R" shows every digit of the value, so applying unchanged
            // fields stores the same double again.
            textBoxXmin.Text = MVExpression.getValueString(f.xmin, "R");
            textBoxXmax.Text = MVExpression.getValueString(f.xmax, "R");
            textBoxSteps.Text = f.steps.ToString();
            checkBoxVisible.Checked = f.visible;
        }

        protected override string readEntry(object entry)
        {
            string name = textBoxName.Text.Trim();
            double xmin = number(textBoxXmin);
            double xmax = number(textBoxXmax);
            // Steps below 1 or not whole are refused with the field's label in the message.
            int steps = integer(textBoxSteps, 1);

            // All four lists are searched because expressions can refer to any of these names;
            // checkName skips the edited entry itself.
            string error = checkName(name, entry, mvModel.mvConstList, mvModel.mvFctList, mvModel.mvDatasetList, mvModel.mvMapList);
            if (error != null) return error;
            // Only a throwaway definition holding the typed expression is checked, so the edited
            // entry stays unchanged when the expression is refused.
            if (!MVCalculator.resetTo(new MVFctDefinition { expression = textBoxExpression.Text }, mvModel.mvConstList))
            {
                return "Der Ausdruck kann nicht berechnet werden (Syntaxfehler oder unbekannter Name)!";
            }

            MVFctDefinition f = (MVFctDefinition)entry;
            f.name = name;
            f.expression = textBoxExpression.Text;
            f.xmin = xmin;
            f.xmax = xmax;
            f.steps = steps;
            f.visible = checkBoxVisible.Checked;
            return null;
        }
    }
}
