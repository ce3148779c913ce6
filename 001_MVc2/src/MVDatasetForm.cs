/*
 * Edits the list of data series in place through the MVListForm buttons: showEntry copies a
 * definition into the fields, and readEntry checks the fields and writes them back. Column numbers
 * are read as whole numbers of at least 1 and must not exceed the column total. Names are
 * compared, ignoring case, with the other data series. The file path is taken as typed or as
 * picked in the file dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MVc2
{
    /// <summary>
    /// Dialog "Datenreihen": name, text file, number of columns, the columns of ω, Re w and Im w
    /// (from 1) and visibility of each data series.
    /// </summary>
    public class MVDatasetForm : MVListForm
    {
        private List<MVDatasetDefinition> mvDatasetList;

        private TextBox textBoxName;
        private TextBox textBoxPath;
        private TextBox textBoxTotalColumns;
        private TextBox textBoxOmegaColumn;
        private TextBox textBoxXColumn;
        private TextBox textBoxYColumn;
        private CheckBox checkBoxVisible;
        private OpenFileDialog openFileDialog1;

        public MVDatasetForm(MVMainForm owner, List<MVDatasetDefinition> mvDatasetList) : base(owner, mvDatasetList, true)
        {
            // Kept here as well as in the base class so that readEntry can hand the data series to
            // checkName.
            this.mvDatasetList = mvDatasetList;
            // Must come before fillList, because fillList calls showEntry, which writes into these
            // text boxes.
            InitializeComponent();
            fillList(0);
        }

        private void InitializeComponent()
        {
            this.textBoxName = addTextBox("Name:", 0);
            this.textBoxPath = addTextBox("Datei:", 1);
            this.textBoxPath.Width -= 30;
            addButton("...", fieldsLeft + 285, 1, new EventHandler(this.buttonBrowse_Click)).Width = 25;
            this.textBoxTotalColumns = addTextBox("Spalten gesamt:", 2);
            this.textBoxOmegaColumn = addTextBox("Spalte ω:", 3);
            this.textBoxXColumn = addTextBox("Spalte Re w:", 4);
            this.textBoxYColumn = addTextBox("Spalte Im w:", 5);
            this.checkBoxVisible = addCheckBox("sichtbar", 6);
            this.openFileDialog1 = new OpenFileDialog { Filter = "Textdateien (*.txt)|*.txt|Alle Dateien (*.*)|*.*", Title = "Datenreihen-Datei wählen" };
            this.Text = "Datenreihen";
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // Cancelling the file dialog leaves the typed path as it was.
            if (openFileDialog1.ShowDialog() == DialogResult.OK) textBoxPath.Text = openFileDialog1.FileName;
        }

        protected override object newEntry()
        {
            return new MVDatasetDefinition();
        }

        protected override string entryText(object entry)
        {
            MVDatasetDefinition d = (MVDatasetDefinition)entry;
            return d.name + ": " + d.path;
        }

        protected override void showEntry(object entry)
        {
            MVDatasetDefinition d = (MVDatasetDefinition)entry;
            textBoxName.Text = d.name;
            textBoxPath.Text = d.path;
            textBoxTotalColumns.Text = d.total_columns.ToString();
            textBoxOmegaColumn.Text = d.omega_column.ToString();
            textBoxXColumn.Text = d.x_column.ToString();
            textBoxYColumn.Text = d.y_column.ToString();
            checkBoxVisible.Checked = d.visible;
        }

        protected override string readEntry(object entry)
        {
            string name = textBoxName.Text.Trim();
            int totalColumns = integer(textBoxTotalColumns, 1);
            int omegaColumn = integer(textBoxOmegaColumn, 1);
            int xColumn = integer(textBoxXColumn, 1);
            int yColumn = integer(textBoxYColumn, 1);

            // The three columns may coincide; only the largest is compared with the total.
            // Example: 3 columns in all, with ω, Re w and Im w in columns 1, 2 and 4, is refused,
            // since 4 > 3.
            if (Math.Max(omegaColumn, Math.Max(xColumn, yColumn)) > totalColumns) return "Eine Spalte liegt hinter der Spaltenanzahl!";
            string error = checkName(name, entry, mvDatasetList);
            if (error != null) return error;

            // Reached only when every check has passed, so a refused entry keeps its old values.
            MVDatasetDefinition d = (MVDatasetDefinition)entry;
            d.name = name;
            d.path = textBoxPath.Text;
            d.total_columns = totalColumns;
            d.omega_column = omegaColumn;
            d.x_column = xColumn;
            d.y_column = yColumn;
            d.visible = checkBoxVisible.Checked;
            return null;
        }
    }
}
