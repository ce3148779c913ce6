/*
 * Lists every solution of one or more equations in a grid, one row per solution, tinted by whether
 * the solution is true for its own equation. Selecting a row rebuilds a rich text panel with that
 * solution's start equation, conditions, fL and fR values and the equation's comments.
 * Window_Loaded flattens the solutions of mcEquationList in list order into dataCollection.
 * getSolutionFromIndex walks the same list with a running count to turn a grid row back into its
 * solution and equation, so both must keep the same order. The static grid reference set in the
 * constructor and cleared on closing lets the row-number converter look up a row's position.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.ComponentModel; // for BackgroundWorker
using System.Threading.Tasks; //for Task

using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;

using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Data;
using System.Windows.Media;

using System.Collections.ObjectModel; // für ObservableCollection

using MessageBox = System.Windows.MessageBox;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace SelvaVel
{
    //############################################################################################

    public class MCSolveEquControlOverviewItem
    {
        public String  xnSymStr { get; set; }
        public String xnNumStr { get; set; }
        public Boolean  xnIsTrueSol { get; set; }
        public SolidColorBrush mcGridRowBrush { get; set; }

        /// <summary>
        /// Default row with empty texts and the shared LightGray brush, which is frozen and must
        /// not be modified.
        /// </summary>
        public MCSolveEquControlOverviewItem()
        {
            xnSymStr = String.Empty;
            xnNumStr = String.Empty;
            xnIsTrueSol = false;
            mcGridRowBrush = Brushes.LightGray;
        }

        public MCSolveEquControlOverviewItem(MCOptions mcOpt, MCScalar xnSc, Boolean xnIsTrue)
        {
            // The symbolic column is filled only for symbolic scalars; the numeric column is
            // always filled, both at display precision.
            xnSymStr = xnSc.isSymbolic() ? xnSc.getStringValue(MCOptions.MCPrecision.DISPLAY) : String.Empty;
            xnNumStr = xnSc.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
            xnIsTrueSol = xnIsTrue;
            // A new brush per item lets each row carry its own color, unlike the shared frozen
            // Brushes members.
            mcGridRowBrush = new System.Windows.Media.SolidColorBrush();
            if (xnIsTrueSol)
            {
                mcGridRowBrush.Color = System.Windows.Media.Color.FromRgb(235, 249, 235); // very light green
                mcGridRowBrush.Opacity = 1.0;
            }
            else
            {
                mcGridRowBrush.Color = System.Windows.Media.Color.FromRgb(255, 186, 186);  // very light red
                mcGridRowBrush.Opacity = 1.0;
            }
        }
    }

    //############################################################################################

    public partial class MCWindowOpSolveEquationControlOverview : Window, IDisposable
    {
        /// <summary>
        /// Grid rows; row k must stay the k-th solution in the order getSolutionFromIndex counts
        /// them.
        /// </summary>
        ObservableCollection<MCSolveEquControlOverviewItem> dataCollection;
        /// <summary>
        /// Holds only one grid at a time: each constructor overwrites it and each Closing sets it
        /// to null, and the row-number converter reads it.
        /// </summary>
        public static System.Windows.Controls.DataGrid st_dataGridEquSolControlOverviewVariable;

        private bool disposed = false;

        private MCEquation mcEquation;
        private MCOptions mcOpt;

        /// <summary>
        /// Shown in place of fL or fR when that value is missing.
        /// </summary>
        private const String Const_CalculationError_Str = "Berechnungsfehler aufgetreten";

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
        /// Only the managed path clears the row collection; the finalizer path with false does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                dataCollection?.Clear();
                dataCollection = null;
            }
        }

        ~MCWindowOpSolveEquationControlOverview() 
        {
            Dispose(false);
        }

        //##########################################################################################

        public MCWindowOpSolveEquationControlOverview(MCEquation mcE)
        {
            // InitializeComponent must run first so the grid field exists before it is stored in
            // the static reference.
            InitializeComponent();
            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
            st_dataGridEquSolControlOverviewVariable = dataGridEquSolutionOverwiew;
            mcEquation = mcE;
            // Options come from the application's main options element.
            mcOpt = MCOptions.getMainOptionElement();
        }

        //##########################################################################################

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without an equation list the grid gets no DataContext and every later selection
                // lookup returns null.
                if (mcEquation?.mcEquationList == null)
                {
                    return;
                }
                dataCollection = new ObservableCollection<MCSolveEquControlOverviewItem>();

                foreach (MCEquation mce in mcEquation.mcEquationList)
                {
                    // Row order example: equations with 2 and 3 solutions give rows 0-1 for the
                    // first and rows 2-4 for the second; truth is tested against the owning
                    // equation mce.
                    foreach (MCEquSolution mceS in mce.mcSolutions)
                    {
                        dataCollection.Add(new MCSolveEquControlOverviewItem(mcOpt, mceS.xn, mceS.isTrueSolution(mce)));
                    }
                }

                dataGridEquSolutionOverwiew.DataContext = dataCollection;
                // -1 leaves no row selected, so the details panel starts empty; a resulting
                // SelectionChanged finds no solution and returns.
                dataGridEquSolutionOverwiew.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
                // Any failure is only reported; the chosen button is not evaluated.
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        //##########################################################################################

        private void rtb_Reset()
        {
            // A fresh document per selection keeps text from the previously selected row from
            // remaining.
            rtb.Document = new FlowDocument();
            rtb.Document.LineHeight = 20;    
        }

        //--------------------------------------

        private void rtb_AddStartGlg(int solutionIndex, MCEquSolution sol, MCEquation mcEqu)
        {
            Paragraph rtbParagraph = new Paragraph();

            // The thrown exception ends the details build; the selection handler's catch shows its
            // message, which numbers the solution 1-based.
            if (mcEqu == null)
            {
                throw (new Exception("Es liegen keine Startgleichungsdaten für die [" + (solutionIndex + 1).ToString() + "]-te Lösung, also von xn=[" + sol.xn.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false) + "], vor!"));
            }
            rtbParagraph.Inlines.Add(new Run("Startgleichung:"));
            // Both sides are passed through MCExpression.limitedOnEPSL with a limit of 128 before
            // display.
            rtbParagraph.Inlines.Add(new Run("\r\n" + MCExpression.limitedOnEPSL(mcEqu.fL.fctStr, 128) + " = " + MCExpression.limitedOnEPSL(mcEqu.fR.fctStr, 128)));

            // Add the Paragraph to the document
            rtb.Document.Blocks.Add(rtbParagraph);
        }

        //--------------------------------------

        private void rtb_AddConditions(int solutionIndex, MCEquSolution sol)
        {
            // A null list or an empty list omits the section, since a lifted comparison with null
            // is false.
            if (!(sol.mcEquConditions?.Count > 0))
            {
                return;
            }
            Paragraph rtbParagraph = new Paragraph();
            rtbParagraph.Inlines.Add(new Run("Bedingungen:"));
            foreach (MCEquCondition mceq in sol.mcEquConditions)
            {
                rtbParagraph.Inlines.Add(new Run("\r\n"));
                // ok is tested for true, false and otherwise, so a third state gets the same glyph
                // as false but in blue.
                if (mceq.ok == true)
                {
                    Run greenRun = new Run("ü ");
                    greenRun.FontFamily = new FontFamily("Wingdings");
                    greenRun.Foreground = Brushes.Green;
                    rtbParagraph.Inlines.Add(greenRun);
                }
                else if (mceq.ok == false)
                {
                    Run redRun = new Run("û ");
                    redRun.FontFamily = new FontFamily("Wingdings");
                    redRun.Foreground = Brushes.Red;
                    rtbParagraph.Inlines.Add(redRun);
                }
                else
                {
                    Run redRun = new Run("û ");
                    redRun.FontFamily = new FontFamily("Wingdings");
                    redRun.Foreground = Brushes.Blue;
                    rtbParagraph.Inlines.Add(redRun);
                }
                // Each condition is written on its own line after its marker, with the inequality
                // text limited by 128.
                rtbParagraph.Inlines.Add(new Run(mceq.mcInEquality.getInEqualityString(128)));
            }

            // Add the Paragraph to the document
            rtb.Document.Blocks.Add(rtbParagraph);
        }

        //--------------------------------------

        private void rtb_AddfLfR(int solutionIndex, MCEquSolution sol)
        {
            Paragraph rtbParagraph = new Paragraph();

            // Index 0 holds fL and index 1 holds fR; a null array or a null element shows the
            // error text instead.
            rtbParagraph.Inlines.Add(new Run("fL (linke Seite):\t" + (sol.fxn_data?[0]?.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false) ?? Const_CalculationError_Str)));
            rtbParagraph.Inlines.Add(new Run("\r\nfR (rechte Seite):\t" + (sol.fxn_data?[1]?.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false) ?? Const_CalculationError_Str)));
            // The difference is formed only when both sides exist, using the subtraction defined
            // on the element type.
            if (sol.fxn_data?[0] == null || sol.fxn_data?[1] == null)
            {
                rtbParagraph.Inlines.Add(new Run("\r\nfL - fR:\t\tnicht berechnet"));
            }
            else
            {
                var f = sol.fxn_data[0] - sol.fxn_data[1];
                rtbParagraph.Inlines.Add(new Run("\r\nfL - fR:\t\t" + f.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false)));
            }

            // Add the Paragraph to the document
            rtb.Document.Blocks.Add(rtbParagraph);
        }

        //--------------------------------------

        private void rtb_AddComments(int solutionIndex, MCEquSolution sol, MCEquation mcEqu)
        {
            // add comments
            if (!(mcEqu.commentsList?.Count > 0))
            {
                // Comments belong to the equation, not the solution, so every solution of the same
                // equation shows the same list.
                return;
            }

            Paragraph rtbParagraph = new Paragraph();
            rtbParagraph.Inlines.Add(new Run("Bemerkungen:"));
            // Thickness is a struct, so the margin is copied, changed and written back; bottom 0
            // here and top 0 on the list keep heading and list together.
            Thickness rtbParagraphMargin = rtbParagraph.Margin;
            rtbParagraphMargin.Bottom = 0;
            rtbParagraph.Margin = rtbParagraphMargin;

            // Add the Paragraph to the document
            rtb.Document.Blocks.Add(rtbParagraph);

            var commentsListRtb = new System.Windows.Documents.List();
            // Decimal markers number the comments 1, 2, 3 in list order.
            commentsListRtb.MarkerStyle = TextMarkerStyle.Decimal;
            foreach (MCEquation.MCEquComment mceqC in mcEqu.commentsList)
            {
                rtbParagraph = new Paragraph();
                rtbParagraph.Inlines.Add(new Run(mceqC.commentStr));
                // Each consequence appends one explanatory sentence; NONE and any value not listed
                // add nothing.
                switch (mceqC.mcConsequence)
                {
                case MCEquation.MCEquComment.MCConsequence.FL_FR_RESULT_PROBABLY_DIFFER:
                    rtbParagraph.Inlines.Add(new Run("\r\nDie durch Einsetzen erhaltenen Ergebnisse fL und fR (ohne Berücksichtigung von Nebenwerten) weichen daher wahrscheinlich voneinander ab!"));
                    break;
                case MCEquation.MCEquComment.MCConsequence.UNKNOWN_CORRECTNESS:
                    rtbParagraph.Inlines.Add(new Run("\r\nDas Ergebnis ist nicht korrekt!"));
                    break;
                case MCEquation.MCEquComment.MCConsequence.PARTIALLY_CORRECT:
                    rtbParagraph.Inlines.Add(new Run("\r\nDaher muss tatsächlich der Wert von fL-fR auf 0 geprüft werden!"));
                    break;
                case MCEquation.MCEquComment.MCConsequence.NONE:
                    break;
                }
                ListItem rtbListItem = new ListItem(rtbParagraph);
                commentsListRtb.ListItems.Add(rtbListItem);
            }
            // Same copy-modify-assign step as for the heading margin.
            Thickness commentsListRtbMargin = commentsListRtb.Margin;
            commentsListRtbMargin.Top = 0;
            commentsListRtb.Margin = commentsListRtbMargin;

            // Add the List to the document
            rtb.Document.Blocks.Add(commentsListRtb);
        }

        //---------------------------------------------------------------------------

        private MCEquSolution getSolutionFromIndex(int solutionIndex, out MCEquation equ)
        {
            // Set before any return so callers always see null when no solution is found.
            equ = null;

            // -1, the grid's value when nothing is selected, returns null here.
            if (mcEquation?.mcEquationList == null || solutionIndex < 0)
            {
                return null;
            }

            // suche nun die Gleichung und die Nebenwerte
            int ct = 0;
            foreach (MCEquation mcE in mcEquation.mcEquationList)
            {
                if (mcE.mcSolutions != null)
                {
                    // Example: solution counts 2 and 3 with index 3: the first equation gives
                    // 0+2>3 false and ct becomes 2; the second gives 2+3>3 true and returns
                    // mcSolutions[3-2]=mcSolutions[1]. Equations with a null list are skipped
                    // without counting.
                    if (ct + mcE.mcSolutions.Count > solutionIndex)
                    {
                        MCEquSolution s = mcE.mcSolutions[solutionIndex - ct];
                        equ = mcE;
                        return s;
                    }
                    ct += mcE.mcSolutions.Count;
                }
            }
            // An index at or beyond the total solution count yields null.
            return null;
        }

        //##########################################################################################

        private void dataGridEquSolutionOverwiew_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Reset comes first so the panel is also cleared when the new selection maps to no
                // solution.
                rtb_Reset();

                int solutionIndex = dataGridEquSolutionOverwiew.SelectedIndex;

                MCEquSolution sol = getSolutionFromIndex(solutionIndex, out MCEquation mcEqu);

                if (sol == null)
                {
                    return;
                }

                // Sections appear in this fixed order; an exception in one stops the rest, leaving
                // a partly filled document plus the message.
                rtb_AddStartGlg(solutionIndex, sol, mcEqu);

                rtb_AddConditions(solutionIndex, sol);

                rtb_AddfLfR(solutionIndex, sol);

                rtb_AddComments(solutionIndex, sol, mcEqu);

            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        //--------------------------------------------------------------------------

        private void dataGridEquSolutionOverwiew_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int solutionIndex = dataGridEquSolutionOverwiew.SelectedIndex;

                // Only the solution is needed here, so the equation output is discarded.
                MCEquSolution sol = getSolutionFromIndex(solutionIndex, out _);

                if (sol == null)
                {
                    return;
                }

                // Opens a modal dialog with xn's string value at display precision.
                MCWindowDefFctResultFunction mCModDefFFunktion = new MCWindowDefFctResultFunction(sol.xn.getStringValue(MCOptions.MCPrecision.DISPLAY));
                mCModDefFFunktion.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        //--------------------------------------------------------------------------

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing raises Window_Closing, which clears the static grid reference.
                Close();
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
                Help.ShowHelp(null, "MCAnaHelp.chm", HelpNavigator.KeywordIndex, "Kontrollansicht bei Gleichungslösung");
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
            st_dataGridEquSolControlOverviewVariable = null;
        }
    }

    //############################################################################################

    public class ConvertSolveEquationControlOverviewItemToIndexOfDataGridRow : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Produces a 1-based row label such as "  3.  " for the third row; an item not found
        /// (index -1) gives "  0.  ", and a null grid reference throws and gives "xx.  ".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                int dataGridRowCt = MCWindowOpSolveEquationControlOverview.st_dataGridEquSolControlOverviewVariable.Items.IndexOf(value);
                return "  " + (dataGridRowCt + 1).ToString() + ".  ";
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
