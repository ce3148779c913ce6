/*
 * Shows the solving course of one equation, chosen from a combo box, as grid rows: a start row
 * with the main conditions, one row per recorded step and a final return-code row. Selecting a row
 * writes that row's left and right sides into two text boxes. Window_Loaded fills the combo box
 * and selects its first entry, which runs comboBoxEquation_SelectionChanged to store the chosen
 * equation in mcEqu and rebuild the rows. The grid's selection handler reads mcEqu, so it relies
 * on that order. A static grid reference, set in the constructor and cleared on closing, lets the
 * row-number converter find each row's position.
 */
using System;
using System.Linq;
using System.IO;

using System.ComponentModel; // for BackgroundWorker
using System.Threading.Tasks; //for Task

using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;

using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Collections.ObjectModel; // für ObservableCollection

using MessageBox = System.Windows.MessageBox;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace SelvaVel
{
    //############################################################################################

    public class MCSolveEquCourseOverviewItem
    {
        public String action { get; set; }
        public String specificData { get; set; }
        /// <summary>
        /// Row tint, chosen in the value constructor from the step type and info code.
        /// </summary>
        public SolidColorBrush mcGridRowBrush { get; set; }

        public MCSolveEquCourseOverviewItem()
        {
            action = String.Empty;
            specificData = String.Empty;
            mcGridRowBrush = Brushes.LightGray;
        }

        /// <summary>
        /// A null descr or a non-information step gives near-white; information steps are orange,
        /// deeper for END_WITH_NO_SOLUTION and lighter for INTERMEDIATE_INFO or any other code.
        /// </summary>
        public MCSolveEquCourseOverviewItem(String ac, String spD, MCEquStepDescription descr=null)
        {
            action = ac;
            specificData = spD;
            mcGridRowBrush = new System.Windows.Media.SolidColorBrush();
            if (descr!=null && descr.mcEquStep.getEquationStepType() == MCExpressionEquation.MCEquStepType.INFORMATION_STEP)
            {
                // The cast is made only after the step type tested as INFORMATION_STEP.
                if (((MCExpressionEquation.MCEquStep_ForInformation)descr.mcEquStep).mcInfoCode == MCExpressionEquation.MCEquStep_ForInformation.MCInfoCode.INTERMEDIATE_INFO)
                {
                    mcGridRowBrush.Color = System.Windows.Media.Color.FromRgb(255, 235, 199);  // very light orange
                }
                else if (((MCExpressionEquation.MCEquStep_ForInformation)descr.mcEquStep).mcInfoCode == MCExpressionEquation.MCEquStep_ForInformation.MCInfoCode.END_WITH_NO_SOLUTION)
                {
                    mcGridRowBrush.Color = System.Windows.Media.Color.FromRgb(255, 203, 167);  // deep orange
                }
                else { mcGridRowBrush.Color = System.Windows.Media.Color.FromRgb(255, 235, 199); }  // very light orange
                mcGridRowBrush.Opacity = 1.0;
            }
            else
            {
                mcGridRowBrush.Color = System.Windows.Media.Color.FromRgb(251, 251, 251);  // standard color
                mcGridRowBrush.Opacity = 1.0;
            }
        }
    }

    //############################################################################################

    public partial class MCWindowOpSolveEquationCourseOverview : Window, IDisposable
    {
        ObservableCollection<MCSolveEquCourseOverviewItem> dataCollection;
        /// <summary>
        /// Like the other overview's static field, one grid at a time: overwritten by each
        /// constructor and set to null on Closing.
        /// </summary>
        public static System.Windows.Controls.DataGrid st_dataGridEquStepOverviewVariable;

        private bool disposed = false;

        private MCEquation mcEquation;
        /// <summary>
        /// Equation currently shown; null until a combo selection, and read by the grid's selection
        /// handler.
        /// </summary>
        private MCEquation mcEqu;

        /// <summary>
        /// Upper length for combo entries and the start row's condition text.
        /// </summary>
        private const int Const_MaxStringLengthForLine = 160;

        //##########################################################################################

        public void Dispose()
        {
            // The flag turns repeated Dispose calls into no-ops.
            if (!disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }

        /// <summary>
        /// Only the managed path clears the rows; the finalizer path does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                dataCollection?.Clear();
                dataCollection = null;
            }
        }

        ~MCWindowOpSolveEquationCourseOverview()
        {
            Dispose(false);
        }

        //##########################################################################################

        public MCWindowOpSolveEquationCourseOverview(MCEquation mcE)
        {
            // InitializeComponent must run before the grid is stored in the static reference.
            InitializeComponent();
            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
            st_dataGridEquStepOverviewVariable = dataGridStepsOverwiew;
            mcEquation = mcE;
            mcEqu = null;
        }

        //##########################################################################################

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a list the combo stays empty and no rows are built.
                if (mcEquation?.mcEquationList == null)
                {
                    return;
                }

                // Kombinationsfeld (ComboBox) wird mit Daten gefüllt
                fillComboBoxEquation();
                // With no entries nothing is selected, so the grid keeps no data.
                if (comboBoxEquation.Items.Count > 0)
                {
                    comboBoxEquation.SelectedIndex = 0;  // Event comboBoxEquation_SelectionChanged wird aufgerufen
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        //##########################################################################################

        private void fillComboBoxEquation()
        {
            // Entries are numbered 1-based, e.g. "1. x+1 = 3", and then truncated.
            int ct = 0;

            foreach (MCEquation mce in mcEquation.mcEquationList)
            {
                String s = mce.fL.fctStr + " = " + mce.fR.fctStr;
                comboBoxEquation.Items.Add(MCExpression.limitedOnEPSL((++ct).ToString() + ". " + s, Const_MaxStringLengthForLine));
            }
            // 0 or 1 equations give the singular label; 3 gives "3 Gleichungen:".
            labelEquation.Content = ((ct <= 1) ? "Gleichung:" : (ct.ToString() + " Gleichungen:"));
        }

        //--------------------------------------------------------------------------

        private void comboBoxEquation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Wenn die gewählte Gleichung geändert worden ist, werden neue Daten in das Anzeigefenster (#DataGrid) eingetragen
            int mceSel = comboBoxEquation.SelectedIndex;
            // Also rejects -1, which occurs when the combo selection is cleared.
            if (mceSel < 0 || mceSel >= mcEquation.mcEquationList.Count)
            {
                return;
            }

            mcEqu = mcEquation.mcEquationList[mceSel];

            String s = String.Empty;
            // The separator follows every condition and is cut once at the end: conditions A and B
            // give "mit A ,  B".
            String sSep = " ,  ";
            dataCollection = new ObservableCollection<MCSolveEquCourseOverviewItem>();
            if (mcEqu.mcEquMainConditions != null)
            {
                foreach (MCEquCondition mceC in mcEqu.mcEquMainConditions)
                {
                    s += mceC.mcInEquality.getInEqualityString(128) + sSep;
                }
                if (s.Length > 0)
                {
                    s = "mit " + s.Substring(0, s.Length - sSep.Length);
                }
            }
            // The start row is always row 0, even with no conditions, when its text is empty.
            dataCollection.Add(new MCSolveEquCourseOverviewItem("Startgleichung", MCExpression.limitedOnEPSL(s, Const_MaxStringLengthForLine), null));

            if (mcEqu.mcEquStepDescrList != null)
            {
                foreach (MCEquStepDescription mceD in mcEqu.mcEquStepDescrList)
                {
                    // Steps are added in list order, so grid row k between the first and last row
                    // is step k-1.
                    dataCollection.Add(new MCSolveEquCourseOverviewItem(mceD.mcEquStep.getEquationStepName(), mceD.mcEquStep.getSpecificDataInfoString(), mceD));
                }
            }

            // return_Code Anzeigen

            if (mcEqu.rc == MCEquation.MCEquError.ALL_DATA_CALCULATED)
            {
                // Counts only solutions true for this equation; a null list counts 0.
                int nrFctSolutions = mcEqu.mcSolutions?.Count(x => x.isTrueSolution(mcEqu)) ?? 0;
                s = mcEqu.getRcToShow() + " | " + nrFctSolutions;
                // With main conditions the count is labeled as true solutions, e.g. "… | 2 (wahre)
                // Lösungen".
                if (mcEqu.mcEquMainConditions?.Count > 0)
                {
                    s += " (wahre)";
                }
                // Singular only for exactly one solution.
                s += (nrFctSolutions == 1 ? " Lösung" : " Lösungen");
            }
            else
            {
                // Other return codes show their text, a note when ANY_SOLUTION comes with an
                // invalid side value, and any additional text after " | ".
                s = mcEqu.getRcToShow().ToString();
                if (mcEqu.rc == MCEquation.MCEquError.ANY_SOLUTION && mcEqu.isNotCorrect())
                {
                    s += ", aber ungültiger Nebenwert!";
                }
                if (mcEqu.additionalRcString.Length > 0)
                {
                    s += " | " + mcEqu.additionalRcString;
                }
            }
            // The return-code row is always last, so its index is Items.Count - 1.
            dataCollection.Add(new MCSolveEquCourseOverviewItem("Last Return-Code", s));

            dataGridStepsOverwiew.DataContext = dataCollection;
            // Row 0 is selected so the text boxes start with the start equation's sides.
            dataGridStepsOverwiew.SelectedIndex = 0;
        }

        //----------------------- Anzeige possible solutions -------------------------

        private void dataGridStepsOverwiew_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Wenn die gewählte Solution geändert worden ist, werden neue Daten in die Anzeigefelder eingetragen
                if (dataGridStepsOverwiew.SelectedIndex < 0 || dataGridStepsOverwiew.SelectedIndex >= dataGridStepsOverwiew.Items.Count)
                {
                    return;
                }
                // Three cases: row 0 shows the original equation, the last row has no sides, and
                // any other row shows its step's sides.
                if (dataGridStepsOverwiew.SelectedIndex == 0)
                {
                    // Startzeile
                    textBox_fL.Text = mcEqu.fL?.fctStr ?? String.Empty;
                    textBox_fR.Text = mcEqu.fR?.fctStr ?? String.Empty;
                }
                else if (dataGridStepsOverwiew.SelectedIndex == dataGridStepsOverwiew.Items.Count - 1)
                {
                    // Endzeile
                    textBox_fL.Text = "information line";
                    textBox_fR.Text = "no data";

                }
                else
                {
                    // Zeile innerhalb der Daten
                    int i = dataGridStepsOverwiew.SelectedIndex - 1;
                    // SelectedIndex - 1 skips the start row to reach the matching step.
                    textBox_fL.Text = mcEqu.mcEquStepDescrList[i].fL?.fctStr ?? String.Empty;
                    textBox_fR.Text = mcEqu.mcEquStepDescrList[i].fR?.fctStr ?? String.Empty;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
            return;
        }

        //----------------------------------

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        //--------------------------------------------------------------------------

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 opens the compiled help file at its keyword index for this window's topic.
                Help.ShowHelp(null, "MCAnaHelp.chm", HelpNavigator.KeywordIndex, "Verlaufsansicht bei Gleichungslösung");
            }
            else if (e.Key == Key.Escape)
            {
                // Escape takes the OK path; the null event args are not read there.
                buttonOk_Click(sender, null);
            }
        }

        //--------------------------------------------------------------------------

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // After this the converter's lookup throws and it returns its fallback text.
            st_dataGridEquStepOverviewVariable = null;
        }
    }

    //############################################################################################

    public class ConvertSolveEquationOverviewItemToIndexOfDataGridRow : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Labels rows 0-based, so the start row reads "  0.  " and the first step "  1.  "; an
        /// item not found gives "  -1.  ", and a null grid reference gives "xx.  ".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                int dataGridRowCt = MCWindowOpSolveEquationCourseOverview.st_dataGridEquStepOverviewVariable.Items.IndexOf(value);
                return "  " + dataGridRowCt + ".  ";
            }
            catch
            {
                return "xx.  ";
            }
        }

        /// <summary>
        /// One-way conversion only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { throw new NotSupportedException(); }
    }

    ////////////////////////////////////////////////////////////////////////////////////////////
}
