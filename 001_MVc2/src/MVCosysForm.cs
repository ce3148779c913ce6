/*
 * Edits one coordinate system and keeps a list of stored ones. showFields writes a system into the
 * fields, and readFields parses and checks them into a scratch MVCoordSys that is copied into a
 * target only when valid. OK targets the current system, and Speichern targets a new list entry.
 * Laden only fills the fields from a stored system, and Löschen removes one. Every list change
 * rebuilds the combo box through fillStored, so its indexes stay equal to those of the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MVc2
{
    /// <summary>
    /// Dialog "Koordinatensystem": plot type, ranges, linear or logarithmic axes, dB, grid,
    /// origin and labels of the current coordinate system, and the list of stored ones
    /// ("Speichern" stores the fields, "Laden" fills them from a stored one). OK writes the
    /// fields into the current coordinate system. Refused: min not below max, a bound, grid
    /// start or origin of a logarithmic axis not above 0, and more grid lines than the main
    /// window draws.
    /// </summary>
    public class MVCosysForm : MVDialogForm
    {
        /// <summary>
        /// Both arrays follow their enum's order, so the combo index and the enum value are cast
        /// into each other.
        /// </summary>
        private static readonly string[] csTypeTexts = { "|w|", "arg w", "Ortskurve", "Abbildung" };
        private static readonly string[] csStyleTexts = { "linear", "logarithmisch" };

        /// <summary>
        /// cs is written only by OK; csList is changed directly by Speichern and Löschen, without
        /// waiting for OK.
        /// </summary>
        private MVCoordSys cs;
        private List<MVCoordSys> csList;

        private ComboBox comboBoxType;
        private TextBox textBoxXmin;
        private TextBox textBoxXmax;
        private TextBox textBoxYmin;
        private TextBox textBoxYmax;
        private ComboBox comboBoxXStyle;
        private ComboBox comboBoxYStyle;
        private CheckBox checkBoxDB;
        private CheckBox checkBoxGrid;
        private TextBox textBoxGridXStart;
        private TextBox textBoxGridXDelta;
        private TextBox textBoxGridYStart;
        private TextBox textBoxGridYDelta;
        private TextBox textBoxX0;
        private TextBox textBoxY0;
        private TextBox textBoxLabelX;
        private TextBox textBoxLabelY;
        private ComboBox comboBoxStored;

        public MVCosysForm(MVMainForm owner, MVModel mvModel, MVCoordSys cs, List<MVCoordSys> csList) : base(owner)
        {
            this.cs = cs;
            this.csList = csList;
            InitializeComponent();
            showFields(cs);
            fillStored();
        }

        /// <summary>
        /// fieldsLeft is moved to 345 for the grid, origin and label fields, whose rows start again
        /// at 0 to form a second column, and is set back to 12 for the stored-list row.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBoxType = addComboBox("Darstellung:", 0, csTypeTexts);
            this.textBoxXmin = addTextBox("x min:", 1);
            this.textBoxXmax = addTextBox("x max:", 2);
            this.textBoxYmin = addTextBox("y min:", 3);
            this.textBoxYmax = addTextBox("y max:", 4);
            this.comboBoxXStyle = addComboBox("x-Achse:", 5, csStyleTexts);
            this.comboBoxYStyle = addComboBox("y-Achse:", 6, csStyleTexts);
            this.checkBoxDB = addCheckBox("y in dB", 7);
            this.checkBoxGrid = addCheckBox("Gitter sichtbar", 8);
            fieldsLeft = 345;
            this.textBoxGridXStart = addTextBox("Gitter x Start:", 0);
            this.textBoxGridXDelta = addTextBox("Gitter x Abstand:", 1);
            this.textBoxGridYStart = addTextBox("Gitter y Start:", 2);
            this.textBoxGridYDelta = addTextBox("Gitter y Abstand:", 3);
            this.textBoxX0 = addTextBox("Ursprung x:", 4);
            this.textBoxY0 = addTextBox("Ursprung y:", 5);
            this.textBoxLabelX = addTextBox("Beschriftung x:", 6);
            this.textBoxLabelY = addTextBox("Beschriftung y:", 7);
            fieldsLeft = 12;
            this.comboBoxStored = addComboBox("Gespeicherte:", 10, new object[0]);
            this.comboBoxStored.Width = 310;
            addButton("Speichern", 465, 10, new EventHandler(this.buttonStore_Click));
            addButton("Laden", 570, 10, new EventHandler(this.buttonLoad_Click));
            addButton("Löschen", 570, 11, new EventHandler(this.buttonDelete_Click));
            this.AcceptButton = addButton("OK", 465, 13, new EventHandler(this.buttonOK_Click));
            this.CancelButton = addButton("Abbrechen", 570, 13, new EventHandler(this.buttonClose_Click));
            this.ClientSize = new System.Drawing.Size(677, 385);
            this.Text = "Koordinatensystem";
        }

        private void showFields(MVCoordSys c)
        {
            comboBoxType.SelectedIndex = (int)c.csType;
            textBoxXmin.Text = MVExpression.getValueString(c.xmin, "R");
            textBoxXmax.Text = MVExpression.getValueString(c.xmax, "R");
            textBoxYmin.Text = MVExpression.getValueString(c.ymin, "R");
            textBoxYmax.Text = MVExpression.getValueString(c.ymax, "R");
            comboBoxXStyle.SelectedIndex = (int)c.xStyle;
            comboBoxYStyle.SelectedIndex = (int)c.yStyle;
            checkBoxDB.Checked = c.yStyle_dB;
            checkBoxGrid.Checked = c.grid_LinesVisible;
            textBoxGridXStart.Text = MVExpression.getValueString(c.grid_xstart, "R");
            textBoxGridXDelta.Text = MVExpression.getValueString(c.grid_xdelta, "R");
            textBoxGridYStart.Text = MVExpression.getValueString(c.grid_ystart, "R");
            textBoxGridYDelta.Text = MVExpression.getValueString(c.grid_ydelta, "R");
            textBoxX0.Text = MVExpression.getValueString(c.x0[0], "R");
            textBoxY0.Text = MVExpression.getValueString(c.x0[1], "R");
            textBoxLabelX.Text = c.labelx;
            textBoxLabelY.Text = c.labely;
        }

        /// <summary>
        /// Checks the fields and copies them into target. Returns why they were refused (target is
        /// then unchanged), or null.
        /// </summary>
        private string readFields(MVCoordSys target)
        {
            // Parsing into a fresh system keeps target untouched when any check fails; a
            // FormatException from number returns its message at once.
            MVCoordSys c = new MVCoordSys();
            try
            {
                c.xmin = number(textBoxXmin);
                c.xmax = number(textBoxXmax);
                c.ymin = number(textBoxYmin);
                c.ymax = number(textBoxYmax);
                c.grid_xstart = number(textBoxGridXStart);
                c.grid_xdelta = number(textBoxGridXDelta);
                c.grid_ystart = number(textBoxGridYStart);
                c.grid_ydelta = number(textBoxGridYDelta);
                c.x0 = new double[] { number(textBoxX0), number(textBoxY0) };
            }
            catch (FormatException ex)
            {
                return ex.Message;
            }
            c.csType = (MVCoordSys.mvCSType)comboBoxType.SelectedIndex;
            c.xStyle = (MVCoordSys.mvCSStyle)comboBoxXStyle.SelectedIndex;
            c.yStyle = (MVCoordSys.mvCSStyle)comboBoxYStyle.SelectedIndex;
            c.yStyle_dB = checkBoxDB.Checked;
            c.grid_LinesVisible = checkBoxGrid.Checked;
            c.labelx = textBoxLabelX.Text;
            c.labely = textBoxLabelY.Text;

            // The test is written as !(a < b) so that NaN bounds are refused too.
            if (!(c.xmin < c.xmax) || !(c.ymin < c.ymax)) return "x min und y min müssen kleiner als x max und y max sein!";
            // On a log axis only the lower bound, the grid start and the origin are checked for >
            // 0; the upper bound follows from min < max.
            if (c.xStyle == MVCoordSys.mvCSStyle.LOGARITHM && !(c.xmin > 0 && c.grid_xstart > 0 && c.x0[0] > 0))
            {
                return "Bei logarithmischer x-Achse müssen x min, Gitter x Start und Ursprung x größer als 0 sein!";
            }
            if (c.yStyle == MVCoordSys.mvCSStyle.LOGARITHM && !(c.ymin > 0 && c.grid_ystart > 0 && c.x0[1] > 0))
            {
                return "Bei logarithmischer y-Achse müssen y min, Gitter y Start und Ursprung y größer als 0 sein!";
            }
            // The count reruns the draw loop. For example, x from -10 to 10 with grid start -10
            // and step 2 steps t through -10, -8, ..., 10 and gives 11 lines, while a step of 0 or
            // less stops the count above 1000 and is refused.
            if (c.getNrOfGrid_xLines() > MVMainForm.MVCOORDSYS_GRIDLINES_MAX_X || c.getNrOfGrid_yLines() > MVMainForm.MVCOORDSYS_GRIDLINES_MAX_Y)
            {
                return "Zu viele Gitterlinien (höchstens " + MVMainForm.MVCOORDSYS_GRIDLINES_MAX_X + " je Achse)! Bitte Gitterabstand oder Start ändern.";
            }

            c.copyTo(target);
            return null;
        }

        private void fillStored()
        {
            comboBoxStored.Items.Clear();
            foreach (MVCoordSys c in csList)
            {
                // Entries read like "1: |w|, x -10 .. 10, y -10 .. 10", numbered from 1 in list
                // order.
                comboBoxStored.Items.Add((comboBoxStored.Items.Count + 1) + ": " + csTypeTexts[(int)c.csType] + ", x " + MVExpression.getValueString(c.xmin, "G3") + " .. " + MVExpression.getValueString(c.xmax, "G3") + ", y " + MVExpression.getValueString(c.ymin, "G3") + " .. " + MVExpression.getValueString(c.ymax, "G3"));
            }
            // Selects the newest entry, or -1 when the list is empty, which Laden and Löschen then
            // ignore.
            comboBoxStored.SelectedIndex = comboBoxStored.Items.Count - 1;
        }

        private void buttonStore_Click(object sender, EventArgs e)
        {
            // The new system is appended only when the fields pass readFields; showError gets null
            // on success as well.
            MVCoordSys c = new MVCoordSys();
            string error = readFields(c);
            if (error == null)
            {
                csList.Add(c);
                changed = true;
                fillStored();
            }
            showError(error);
        }

        private void buttonLoad_Click(object sender, EventArgs e)
        {
            // Only the fields change; nothing is written until OK or Speichern.
            if (comboBoxStored.SelectedIndex >= 0) showFields(csList[comboBoxStored.SelectedIndex]);
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            if (comboBoxStored.SelectedIndex < 0) return;

            // After the removal fillStored rebuilds the labels, so the numbers of later entries
            // shift down by one.
            csList.RemoveAt(comboBoxStored.SelectedIndex);
            changed = true;
            fillStored();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // When the fields are refused, the dialog stays open with the message and cs keeps its
            // old settings.
            string error = readFields(cs);
            if (error == null)
            {
                changed = true;
                Close();
            }
            showError(error);
        }
    }
}
