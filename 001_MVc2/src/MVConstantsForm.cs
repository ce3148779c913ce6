/*
 * Edits the model's constant list through the list base class: newEntry supplies a blank constant,
 * showEntry and entryText present one, and readEntry checks the name's syntax and uniqueness
 * before writing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MVc2
{
    /// <summary>
    /// Dialog "Konstanten": name and value of each constant. Expressions read a constant by its
    /// name, so the name must be an identifier (a letter, then letters, digits or _) and unique
    /// in the model.
    /// </summary>
    public class MVConstantsForm : MVListForm
    {
        private MVModel mvModel;

        private TextBox textBoxName;
        private TextBox textBoxValue;

        public MVConstantsForm(MVMainForm owner, MVModel mvModel, List<MVConstDefinition> mvConstList) : base(owner, mvConstList, true)
        {
            this.mvModel = mvModel;
            InitializeComponent();
            fillList(0);
        }

        private void InitializeComponent()
        {
            this.textBoxName = addTextBox("Name:", 0);
            this.textBoxValue = addTextBox("Wert:", 1);
            this.Text = "Konstanten";
        }

        protected override object newEntry()
        {
            return new MVConstDefinition();
        }

        protected override string entryText(object entry)
        {
            MVConstDefinition c = (MVConstDefinition)entry;
            // For example a constant k with value 0.5 is listed as "k = 0.5".
            return c.name + " = " + MVExpression.getValueString(c.value, "G6");
        }

        protected override void showEntry(object entry)
        {
            MVConstDefinition c = (MVConstDefinition)entry;
            textBoxName.Text = c.name;
            textBoxValue.Text = MVExpression.getValueString(c.value, "R");
        }

        protected override string readEntry(object entry)
        {
            string name = textBoxName.Text.Trim();
            double value = number(textBoxValue);

            // This is the same identifier rule as the expression parser's name scan, so every
            // accepted name can be referred to: "k_1" passes, while "1k" and "a-b" are refused. An
            // empty name skips this test and goes on to checkName.
            if (name.Length > 0 && !(char.IsLetter(name[0]) && name.All(ch => char.IsLetterOrDigit(ch) || ch == '_')))
            {
                return "Der Name einer Konstanten muss mit einem Buchstaben beginnen und darf nur Buchstaben, Ziffern und _ enthalten!";
            }
            // The name is checked against the model's constants, functions, datasets and mappings
            // with the entry itself passed along; any message refuses the entry before anything is
            // written.
            string error = checkName(name, entry, mvModel.mvConstList, mvModel.mvFctList, mvModel.mvDatasetList, mvModel.mvMapList);
            if (error != null) return error;

            MVConstDefinition c = (MVConstDefinition)entry;
            c.name = name;
            c.value = value;
            return null;
        }
    }
}
