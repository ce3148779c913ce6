/*
 * Edits the legend data of every function, data series and mapping at once. The constructor wraps
 * each one's MVLegend in a pair with a German caption. MVLegend is a class, so writing through the
 * pair's Value changes the definition's own legend. The list itself is not edited here: Add and
 * Delete are hidden and newEntry stays null, so with nothing selected the fields are left as they
 * are. The two settings check boxes write straight into MVSettings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MVc2
{
    /// <summary>
    /// Dialog "Legende": whether each function, dataset and mapping is listed, with which text
    /// and at which position (rows are sorted by it); whether the legend and its frame are drawn.
    /// </summary>
    public class MVLegendForm : MVListForm
    {
        private MVSettings mvSettings;

        private CheckBox checkBoxActive;
        private TextBox textBoxText;
        private TextBox textBoxPosition;
        private CheckBox checkBoxLegendVisible;
        private CheckBox checkBoxFrameDraw;

        public MVLegendForm(MVMainForm owner, List<MVFctDefinition> mvFctList, List<MVDatasetDefinition> mvDatasetList, List<MVMapDefinition> mvMapList, MVSettings mvSettings)
            : base(owner, legendsOf(mvFctList, mvDatasetList, mvMapList), false)
        {
            this.mvSettings = mvSettings;
            InitializeComponent();
            fillList(0);
        }

        /// <summary>
        /// The order is functions, then data series, then mappings. Each caption takes the name as
        /// it is when the dialog opens.
        /// </summary>
        private static List<KeyValuePair<string, MVLegend>> legendsOf(List<MVFctDefinition> fcts, List<MVDatasetDefinition> datasets, List<MVMapDefinition> maps)
        {
            List<KeyValuePair<string, MVLegend>> legends = new List<KeyValuePair<string, MVLegend>>();
            foreach (MVFctDefinition f in fcts) legends.Add(new KeyValuePair<string, MVLegend>("Funktion " + f.name, f.mvLegend));
            foreach (MVDatasetDefinition d in datasets) legends.Add(new KeyValuePair<string, MVLegend>("Datenreihe " + d.name, d.mvLegend));
            foreach (MVMapDefinition m in maps) legends.Add(new KeyValuePair<string, MVLegend>("Abbildung " + m.name, m.mvLegend));
            return legends;
        }

        private void InitializeComponent()
        {
            this.checkBoxActive = addCheckBox("in der Legende", 0);
            this.textBoxText = addTextBox("Text:", 1);
            this.textBoxPosition = addTextBox("Position:", 2);
            this.checkBoxLegendVisible = addCheckBox("Legende anzeigen", 4);
            this.checkBoxLegendVisible.Checked = mvSettings.legendVisible;
            this.checkBoxLegendVisible.CheckedChanged += new EventHandler(this.checkBoxSettings_CheckedChanged);
            this.checkBoxFrameDraw = addCheckBox("Rahmen zeichnen", 5);
            this.checkBoxFrameDraw.Checked = mvSettings.legendFrameDraw;
            this.checkBoxFrameDraw.CheckedChanged += new EventHandler(this.checkBoxSettings_CheckedChanged);
            this.Text = "Legende";
        }

        /// <summary>
        /// Takes effect at once, without Übernehmen. Both values are rewritten from both boxes, and
        /// changed makes the dialog close with OK.
        /// </summary>
        private void checkBoxSettings_CheckedChanged(object sender, EventArgs e)
        {
            mvSettings.legendVisible = checkBoxLegendVisible.Checked;
            mvSettings.legendFrameDraw = checkBoxFrameDraw.Checked;
            changed = true;
        }

        protected override string entryText(object entry)
        {
            return ((KeyValuePair<string, MVLegend>)entry).Key;
        }

        protected override void showEntry(object entry)
        {
            MVLegend legend = ((KeyValuePair<string, MVLegend>)entry).Value;
            checkBoxActive.Checked = legend.active;
            textBoxText.Text = legend.text;
            textBoxPosition.Text = legend.position.ToString();
        }

        protected override string readEntry(object entry)
        {
            // Any position of 0 or more is taken, and equal positions are accepted. The text is
            // stored as typed, without trimming.
            int position = integer(textBoxPosition, 0);

            MVLegend legend = ((KeyValuePair<string, MVLegend>)entry).Value;
            legend.active = checkBoxActive.Checked;
            legend.text = textBoxText.Text;
            legend.position = position;
            return null;
        }
    }
}
