/*
 * Lists every pen of the functions, datasets and mappings under a readable label and edits the
 * selected one through four fields. pensOf flattens the three definition lists into label and pen
 * pairs for the list base class. showEntry fills the fields from a pen, and readEntry checks the
 * fields and only then writes all four settings back.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace MVc2
{
    /// <summary>
    /// Dialog "Zeichenstile": colour, width, dash style and curve style of the pen of each
    /// function and dataset, and of the two pens of each mapping.
    /// </summary>
    public class MVAppearanceForm : MVListForm
    {
        /// <summary>
        /// Texts of DashStyle.Solid to DashDotDot and of MVPen.MVCurveStyle, in enum order.
        /// </summary>
        private static readonly string[] dashStyleTexts = { "durchgezogen", "gestrichelt", "gepunktet", "Strich-Punkt", "Strich-Punkt-Punkt" };
        /// <summary>
        /// Index i of each array is the combo box index of enum value i, so SelectedIndex and the
        /// enum are cast into each other directly.
        /// </summary>
        private static readonly string[] curveStyleTexts = { "Linie", "Treppe", "senkrechte Balken", "Kreuze", "Kreise" };

        private ComboBox comboBoxColor;
        private TextBox textBoxWidth;
        private ComboBox comboBoxDashStyle;
        private ComboBox comboBoxCurveStyle;

        public MVAppearanceForm(MVMainForm owner, List<MVFctDefinition> mvFctList, List<MVDatasetDefinition> mvDatasetList, List<MVMapDefinition> mvMapList)
            : base(owner, pensOf(mvFctList, mvDatasetList, mvMapList), false)
        {
            InitializeComponent();
            fillList(0);
        }

        /// <summary>
        /// The order is all functions, then all datasets, then each mapping twice (its u/r = konst.
        /// pen, then its v/phi = konst. pen), so 2 functions, 1 dataset and 1 mapping give 5
        /// entries.
        /// </summary>
        private static List<KeyValuePair<string, MVPen>> pensOf(List<MVFctDefinition> fcts, List<MVDatasetDefinition> datasets, List<MVMapDefinition> maps)
        {
            List<KeyValuePair<string, MVPen>> pens = new List<KeyValuePair<string, MVPen>>();
            foreach (MVFctDefinition f in fcts) pens.Add(new KeyValuePair<string, MVPen>("Funktion " + f.name, f.mvPen));
            foreach (MVDatasetDefinition d in datasets) pens.Add(new KeyValuePair<string, MVPen>("Datenreihe " + d.name, d.mvPen));
            foreach (MVMapDefinition m in maps)
            {
                pens.Add(new KeyValuePair<string, MVPen>("Abbildung " + m.name + ", u/r = konst.", m.mvPenUConst));
                pens.Add(new KeyValuePair<string, MVPen>("Abbildung " + m.name + ", v/phi = konst.", m.mvPenVConst));
            }
            return pens;
        }

        /// <summary>
        /// The colour choices are the names of all KnownColor values that are not system colours;
        /// the editable DropDown style also lets a name outside the list be typed, and readEntry
        /// decides whether it is valid.
        /// </summary>
        private void InitializeComponent()
        {
            string[] colors = ((KnownColor[])System.Enum.GetValues(typeof(KnownColor))).Where(k => !Color.FromKnownColor(k).IsSystemColor).Select(k => k.ToString()).ToArray();
            this.comboBoxColor = addComboBox("Farbe:", 0, colors);
            this.comboBoxColor.DropDownStyle = ComboBoxStyle.DropDown;
            this.textBoxWidth = addTextBox("Breite:", 1);
            this.comboBoxDashStyle = addComboBox("Linienart:", 2, dashStyleTexts);
            this.comboBoxCurveStyle = addComboBox("Kurvenstil:", 3, curveStyleTexts);
            this.Text = "Zeichenstile";
        }

        protected override string entryText(object entry)
        {
            return ((KeyValuePair<string, MVPen>)entry).Key;
        }

        protected override void showEntry(object entry)
        {
            MVPen pen = ((KeyValuePair<string, MVPen>)entry).Value;
            comboBoxColor.Text = pen.color;
            textBoxWidth.Text = MVExpression.getValueString(pen.width, "R");
            // DashStyle.Custom and any later value have no text, so the selection is cleared to -1
            // and readEntry refuses the entry until a style is chosen.
            comboBoxDashStyle.SelectedIndex = (int)pen.dashStyle < dashStyleTexts.Length ? (int)pen.dashStyle : -1;
            comboBoxCurveStyle.SelectedIndex = (int)pen.curveStyle;
        }

        protected override string readEntry(object entry)
        {
            float width = (float)number(textBoxWidth);
            Color color = Color.FromName(comboBoxColor.Text.Trim());
            // Every check comes before the first write, so a refused entry leaves the pen as it
            // was; !(width > 0) also refuses a NaN width.
            if (!(width > 0)) return "Die Breite muss größer als 0 sein!";
            if (!color.IsKnownColor) return "Unbekannte Farbe: " + comboBoxColor.Text;
            if (comboBoxDashStyle.SelectedIndex < 0) return "Bitte eine Linienart wählen!";

            MVPen pen = ((KeyValuePair<string, MVPen>)entry).Value;
            // The canonical name is stored, so a typed "red" is saved as "Red".
            pen.color = color.Name;
            pen.width = width;
            pen.dashStyle = (DashStyle)comboBoxDashStyle.SelectedIndex;
            pen.curveStyle = (MVPen.MVCurveStyle)comboBoxCurveStyle.SelectedIndex;
            return null;
        }
    }
}
