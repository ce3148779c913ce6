using System;
using System.Drawing;
using System.Windows.Forms;

namespace MVc2
{
    /// <summary>
    /// Base of the dialogs: the MVc2 icon, a fixed frame, and rows of labelled fields from the
    /// left edge fieldsLeft downward. The dialogs edit the objects they are handed in place;
    /// every change sets changed, and the dialog then closes with DialogResult.OK, so that the
    /// main window marks the model unsaved.
    /// </summary>
    public class MVDialogForm : Form
    {
        protected const int ROW_HEIGHT = 27;

        protected int fieldsLeft = 12;
        protected bool changed = false;

        protected MVDialogForm(MVMainForm owner)
        {
            this.Owner = owner;
            this.Icon = new Icon(typeof(MVMainForm), MVMainForm.Const_MVc2DialogIcon);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormClosing += new FormClosingEventHandler(this.MVDialogForm_FormClosing);
        }

        private void MVDialogForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.DialogResult = changed ? DialogResult.OK : DialogResult.Cancel;
        }

        protected static int top(int row)
        {
            return 12 + row * ROW_HEIGHT;
        }

        private void addLabel(string label, int row)
        {
            this.Controls.Add(new Label { Text = label, Location = new Point(fieldsLeft, top(row) + 3), AutoSize = true });
        }

        /// <summary>
        /// A text box with its label in front; the label is kept in Tag for error messages.
        /// </summary>
        protected TextBox addTextBox(string label, int row)
        {
            addLabel(label, row);
            TextBox textBox = new TextBox { Location = new Point(fieldsLeft + 120, top(row)), Width = 200, Tag = label };
            this.Controls.Add(textBox);
            return textBox;
        }

        protected ComboBox addComboBox(string label, int row, object[] items)
        {
            addLabel(label, row);
            ComboBox comboBox = new ComboBox { Location = new Point(fieldsLeft + 120, top(row)), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
            comboBox.Items.AddRange(items);
            this.Controls.Add(comboBox);
            return comboBox;
        }

        protected CheckBox addCheckBox(string text, int row)
        {
            CheckBox checkBox = new CheckBox { Text = text, Location = new Point(fieldsLeft + 120, top(row)), AutoSize = true };
            this.Controls.Add(checkBox);
            return checkBox;
        }

        protected Button addButton(string text, int left, int row, EventHandler click)
        {
            Button button = new Button { Text = text, Location = new Point(left, top(row)), Width = 95 };
            button.Click += click;
            this.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Reads a number with a decimal point or comma; throws a FormatException with a German
        /// message naming the field.
        /// </summary>
        protected static double number(TextBox textBox)
        {
            try
            {
                return MVExpression.getDoubleFromString(textBox.Text);
            }
            catch (Exception)
            {
                throw new FormatException("Keine gültige Zahl bei \"" + textBox.Tag + "\": " + textBox.Text);
            }
        }

        /// <summary>
        /// Reads a whole number of at least min (steps, columns); throws a FormatException otherwise.
        /// </summary>
        protected static int integer(TextBox textBox, int min)
        {
            int n;
            if (!int.TryParse(textBox.Text.Trim(), out n) || n < min)
            {
                throw new FormatException("Bei \"" + textBox.Tag + "\" ist eine ganze Zahl ab " + min + " nötig: " + textBox.Text);
            }
            return n;
        }

        /// <summary>
        /// Closes the dialog (Schließen, Abbrechen, OK of the about box); the result follows changed.
        /// </summary>
        protected void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shows why the fields were refused; null means nothing was refused.
        /// </summary>
        protected static void showError(string message)
        {
            if (message != null) MessageBox.Show(message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
