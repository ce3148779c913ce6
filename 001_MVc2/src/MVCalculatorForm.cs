/*
 * Evaluates a typed expression with the model's constants and shows the complex result, optionally
 * feeding it as the variable of a chosen function or mapping.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Windows.Forms;

namespace MVc2
{
    /// <summary>
    /// Dialog "Online-Rechner": evaluates a typed expression with the constants, or, with a
    /// function or mapping chosen, that definition at the value of the expression. It changes
    /// nothing in the model.
    /// </summary>
    public class MVCalculatorForm : MVDialogForm
    {
        private MVModel mvModel;
        private List<MVFctDefinition> mvFctList;
        private List<MVMapDefinition> mvMapList;

        private TextBox textBoxExpression;
        private ComboBox comboBoxDefinition;
        private TextBox textBoxResult;

        public MVCalculatorForm(MVMainForm owner, MVModel mvModel, List<MVFctDefinition> mvFctList, List<MVMapDefinition> mvMapList) : base(owner)
        {
            this.mvModel = mvModel;
            this.mvFctList = mvFctList;
            this.mvMapList = mvMapList;
            InitializeComponent();
        }

        /// <summary>
        /// Item 0 means the expression alone; items 1 to n are the n functions and the mappings
        /// follow, an order that calculate relies on.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxExpression = addTextBox("Ausdruck:", 0);
            this.comboBoxDefinition = addComboBox("berechnen mit:", 1, new object[] { "(nur Ausdruck)" });
            foreach (MVFctDefinition f in mvFctList) this.comboBoxDefinition.Items.Add("Funktion " + f.name + " bei ω = Ausdruck");
            foreach (MVMapDefinition m in mvMapList) this.comboBoxDefinition.Items.Add("Abbildung " + m.name + " bei z = Ausdruck");
            this.comboBoxDefinition.SelectedIndex = 0;
            this.textBoxResult = addTextBox("Ergebnis:", 2);
            this.textBoxResult.ReadOnly = true;
            this.AcceptButton = addButton("Berechnen", 132, 3, new EventHandler(this.buttonCalc_Click));
            this.CancelButton = addButton("Schließen", 237, 3, new EventHandler(this.buttonClose_Click));
            this.ClientSize = new System.Drawing.Size(345, 120);
            this.Text = "Online-Rechner";
        }

        /// <summary>
        /// Writes the result into the result field; returns why it cannot be computed, or null.
        /// </summary>
        private string calculate()
        {
            textBoxResult.Text = "";
            if (!MVCalculator.resetTo(textBoxExpression.Text, mvModel.mvConstList))
            {
                return "Der Ausdruck kann nicht berechnet werden (Syntaxfehler oder unbekannter Name)!";
            }
            // The typed expression was parsed with no variable names, so it is evaluated once at
            // zero; this must happen before the next resetTo replaces the parsed expression.
            Complex w = MVCalculator.Calc(Complex.Zero);

            int i = comboBoxDefinition.SelectedIndex - 1;
            if (i >= 0)
            {
                // The combo index minus one selects a function first, then a mapping: with 2
                // functions, index 3 gives i = 2 and so mapping 0.
                bool prepared = (i < mvFctList.Count) ? MVCalculator.resetTo(mvFctList[i], mvModel.mvConstList) : MVCalculator.resetTo(mvMapList[i - mvFctList.Count], mvModel.mvConstList);
                if (!prepared) return "Die Definition kann nicht berechnet werden (Syntaxfehler oder unbekannter Name)!";

                w = MVCalculator.Calc(w);
            }
            // The imaginary part is printed without its sign after " + j*" or " - j*", so 1 - 2j
            // shows as "1 - j*2".
            textBoxResult.Text = MVExpression.getValueString(w.Real, "G10") + (w.Imaginary < 0 ? " - j*" : " + j*") + MVExpression.getValueString(Math.Abs(w.Imaginary), "G10");
            return null;
        }

        private void buttonCalc_Click(object sender, EventArgs e)
        {
            showError(calculate());
        }
    }
}
