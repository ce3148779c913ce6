/*
 * Runs a WPF dialog that finds zeros of a user-entered function with one of six numeric methods,
 * on working copies of the caller's scalar, matrix and function lists. The constructor copies the
 * caller's lists. The user picks a variable, a function and a method, and buttonAction_Click
 * checks the inputs through getAndCheckParameters and starts numericActionWorker on a background
 * task. That worker hands the result back through the dispatcher to showNumericActionWorkerResult,
 * which shows the result and may store it under the target name. Apply copies the working lists
 * back, OK moves them back, and Cancel discards them. Nearly every handler first asks
 * questionForCancellation and returns when it yields true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Threading.Tasks;
using Forms = System.Windows.Forms;

namespace SelvaVel
{
    public partial class MCWindowOpFctNullstellen : Window
    {
        /// <summary>
        /// The caller's lists. Only Apply and OK write to them; every edit before that goes to the
        /// local lists below.
        /// </summary>
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;

        /// <summary>
        /// Working copies that the dialog, the sub-dialogs and the evaluator read and change.
        /// Cancel discards them and OK hands them over.
        /// </summary>
        private List<MCScalar> localScalarList;
        private List<MCMat> localMatList;
        private List<MCFct> localFctList;
        /// <summary>
        /// Becomes true once Apply has written to the caller's lists, so that Cancel or closing
        /// still reports true to the caller.
        /// </summary>
        private bool dialogDataChanged;

        MCOptions mcOpt;
        /// <summary>
        /// Holds the method and numeric settings. After a run that passed the input checks, it
        /// refers to the copy that run used, including its `data`, which the overview button shows.
        /// </summary>
        private MCNumericZeroParameters mcParameters;

        private MCMat mcMatSolutions;           // Lösung(en) der Nullstellen-Bestimmung
        private MCMat mcMatFx0;                 // f(x=x0) für alle Nullstellen

        /// <summary>
        /// The task of the last run. It is kept after that run ends and is passed to
        /// MCTask.questionForCancellation.
        /// </summary>
        private Task numericActionWorker_Task;
        /// <summary>
        /// The cursor saved at construction, restored by dialogIsEnabled(true) after the wait
        /// cursor.
        /// </summary>
        private Cursor orgCursor = null;



        public MCWindowOpFctNullstellen(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL )
        {
            InitializeComponent();

            /*      https://stackoverflow.com/questions/1670664/how-to-set-icon-to-wpf-window       */
            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            // Any image or URI failure here throws out of the constructor, because there is no try
            // block.
            this.Icon = BitmapFrame.Create(iconUri);
            orgCursor = Cursor;
            // No run exists yet, so this null is what questionForCancellation receives until the
            // first start.
            numericActionWorker_Task = null;

            mcOpt = MCOptions.getMainOptionElement();

            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;

            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();
            dialogDataChanged = false;

            //Greek letters
            textBoxFct.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBoxFct.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            //Greek letters
            textBoxx1Value.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBoxx1Value.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            //Greek letters
            textBoxx2Value.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBoxx2Value.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);

            //Greek letters
            textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxTarget.Text = "xn";
            

            // The order of these items must follow MCZeroDetection.MCDetectionMethod, because the
            // code casts the selected index to the enum and the enum back to an index. Item 3
            // (Newton) is also the fallback used when nothing is selected.
            comboBoxSolvingMethod.Items.Add("Intervallschachtelung");
            comboBoxSolvingMethod.Items.Add("Regula falsi");
            comboBoxSolvingMethod.Items.Add("Sekanten-Verfahren");
            comboBoxSolvingMethod.Items.Add("Newton-Verfahren");
            comboBoxSolvingMethod.Items.Add("Bairstow");
            comboBoxSolvingMethod.Items.Add("Bairstow (alle Lsg.)");



            mcParameters = new MCNumericZeroParameters();
            mcParameters.getZeroDetectionParametersFromOptions(mcOpt);
            // Selects the method from the stored options, so the dialog opens with the method last
            // saved in MCOptions.
            comboBoxSolvingMethod.SelectedIndex = (int)mcParameters.mcMethod;
            // The handler ignores sender and e, so a call with nulls is valid. It syncs the
            // enabled state and labels of the x1/x2 fields with the method just selected, even if
            // setting SelectedIndex did not fire the event.
            comboBoxSolvingMethod_SelectionChanged(null, null);

            // Each original is copied with getCopy, so edits made in this dialog leave the
            // caller's objects untouched until Apply or OK. A null list just yields an empty
            // working list.
            if (pOrgScalarList != null)
                foreach(var v in pOrgScalarList)
                    localScalarList.Add(v.getCopy() );
            if (pOrgMatList != null)
                foreach (var v in pOrgMatList)
                    localMatList.Add(v.getCopy());
            if (pOrgFctList != null)
                foreach (var v in pOrgFctList)
                    localFctList.Add(v.getCopy());

            // The initial layout shows only the single-result label pair. The second pair and the
            // view buttons appear only after a run returns two or more solutions.
            labelEqualResult.Visibility = Visibility.Visible;
            labelViewResult.Visibility = Visibility.Hidden;
            labelEqualResult2.Visibility = Visibility.Hidden;
            labelViewResult2.Visibility = Visibility.Hidden;
            buttonViewResult.Visibility = Visibility.Hidden;

            labelEqualZero.Visibility = Visibility.Visible;
            labelResultNrZero.Visibility = Visibility.Visible;
            labelEqualZero2.Visibility = Visibility.Hidden;
            labelResultNrZero2.Visibility = Visibility.Hidden;
            buttonViewResultNrZero.Visibility = Visibility.Hidden;

            mcMatSolutions = null;
            mcMatFx0 = null;
            // No data from a run exists yet, so the button for the run's data overview starts
            // disabled.
            buttonViewDataResult.IsEnabled = false;
        }       // public MCWindowOpFctNullstellen




        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The combo boxes are filled here and not in the constructor. Index 0 is then the
                // "<keine Auswahl>" placeholder, which the selection handlers skip.
                fillComboBoxen();

                comboBoxVariable.SelectedIndex = 0;
                comboBoxFct.SelectedIndex   = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                    "Message: [" + ex.Message + "]\r\n",
                    "Exception!",
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Exclamation);
            }
        }       // private void Window_Loaded



        private void fillComboBoxen()
        {
            // The function text is saved first, because restoring comboBoxFct's selection below
            // can fire comboBoxFct_SelectionChanged. That handler would overwrite a formula the
            // user has typed or edited.
            string strFct = textBoxFct.Text;
            // Both selections are remembered by their displayed name, so they can be found again
            // in the rebuilt item lists.
            string varItemStr = comboBoxVariable.SelectedItem?.ToString() ?? string.Empty;
            string fctItemStr = comboBoxFct.SelectedItem?.ToString() ?? string.Empty;

            comboBoxVariable.Items.Clear();
            comboBoxFct.Items.Clear();

            // Item 0 of both boxes is always this placeholder. The handlers test SelectedIndex > 0
            // so that it counts as no choice.
            comboBoxVariable.Items.Add("<keine Auswahl>");
            comboBoxFct.Items.Add("<keine Auswahl>");
            foreach (MCScalar s in localScalarList)
            {
                comboBoxVariable.Items.Add(s.name);
            }

            // Abstract functions go to the variable box, because a zero can be sought with respect
            // to them. Functions marked DO_SUBSTITUTE go to the function box. Functions with any
            // other marking are listed in neither.
            foreach (MCFct f in localFctList)
            {
                if (f.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT)
                {
                    comboBoxVariable.Items.Add(f.name);
                }
                else if (f.mcFctAbstract == MCFct.MCFctAbstract.DO_SUBSTITUTE)
                {
                    comboBoxFct.Items.Add(f.name);
                }
            }

            // Selects again by string equality. A name removed in a sub-dialog is not in the new
            // items, so that box keeps no old entry.
            comboBoxVariable.SelectedItem = varItemStr;
            comboBoxFct.SelectedItem = fctItemStr;

            // Restores the formula that the selection change above may have replaced.
            textBoxFct.Text = strFct;
        }       // private void fillComboBoxen



        private void comboBoxFct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Index 0 is the placeholder, and -1 occurs while the items are being cleared.
                // Both leave the function text as it is.
                if (comboBoxFct.SelectedIndex > 0 &&
                    comboBoxFct.SelectedItem is not null)
                {
                    string itemStr = comboBoxFct.SelectedItem.ToString();
                    // Looks the function up by its exact, case-sensitive name. With duplicates,
                    // Find returns the first.
                    MCFct? mcFct = localFctList.Find(x => (string.Compare(x.name, itemStr) == 0));
                    if (mcFct is null)
                    {
                        MessageBox.Show(
                            "Die ausgewählte Funktion konnte nicht gefunden werden!",
                            "Datenfehler!");
                        return;
                    }
                    else
                    {
                        // Only the formula text is taken over. Later edits in the text box are
                        // what getAndCheckParameters evaluates; the stored function is not
                        // changed.
                        textBoxFct.Text = mcFct.fctStr;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                    "Message: [" + ex.Message + "]\r\n",
                    "Exception!",
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Exclamation);
            }
        }       // private void comboBoxFct_SelectionChanged



        private void comboBoxFct_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Passes a null event argument, which the selection handler never reads. A double
            // click therefore reloads the formula even when the selection did not change.
            comboBoxFct_SelectionChanged(sender, null);
        }       // private void comboBoxFct_MouseDoubleClick



        private void comboBoxVariable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A true result means this handler must not go on, so no sub-dialog opens while a
                // run is pending.
                if (questionForCancellation())
                {
                    return; // =================================================>
                }

                // Takes the box's Text and not SelectedItem. A placeholder or unknown name falls
                // through to the scalar editor below with that name.
                string varName = comboBoxVariable.Text;

                Window? ok = null;

                // A name that exists as a function opens the function editor. Any other name,
                // including one that is not defined, opens the scalar editor.
                MCFct? fct = localFctList.Find(x => (string.Compare(x.name, varName) == 0));

                if (fct is not null)
                {
                    ok = new MCWindowDefFct(localScalarList, localMatList, localFctList, varName);
                }
                else
                {
                    ok = new MCWindowDefScalar(localScalarList, localMatList, localFctList, varName);
                }

                if (ok is not null)
                {
                    if (ok.ShowDialog() is true)
                    {
                        // The sub-dialog edits the shared local lists directly. The combo boxes
                        // are rebuilt only when it returns true.
                        fillComboBoxen();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                    "Message: [" + ex.Message + "]\r\n",
                    "Exception!",
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Exclamation);
            }
        }       // private void comboBoxVariable_MouseDoubleClick



        private void comboBoxVariables_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string itemStr = comboBoxVariable.SelectedItem?.ToString() ?? string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                    "Message: [" + ex.Message + "]\r\n",
                    "Exception!",
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Exclamation);
            }
        }       // private void comboBoxVariables_SelectionChanged



        private void comboBoxSolvingMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no selected item, the value 3 (Newton) is used. Otherwise the index is cast
                // straight to the enum, which relies on the item order set up in the constructor.
                mcParameters.mcMethod = (MCZeroDetection.MCDetectionMethod)
                            (comboBoxSolvingMethod.SelectedItem is not null ? comboBoxSolvingMethod.SelectedIndex : 3);

                // Newton needs a single start value, so only x1 is enabled. The bisection, regula
                // falsi and secant methods and plain Bairstow need two values.
                if (mcParameters.mcMethod == MCZeroDetection.MCDetectionMethod.NEWTON)
                {
                    textBoxx1Value.IsEnabled = true;
                    textBoxx2Value.IsEnabled = false;

                    labelx1.IsEnabled = true;
                    labelx2.IsEnabled = false;

                    buttonNumericParameters.IsEnabled = true;
                }       // if( mcParameters
                else if (mcParameters.mcMethod == MCZeroDetection.MCDetectionMethod.BAIRSTOW_ALL)
                {
                    textBoxx1Value.IsEnabled = false;
                    textBoxx2Value.IsEnabled = false;

                    labelx1.IsEnabled = false;
                    labelx2.IsEnabled = false;

                    buttonNumericParameters.IsEnabled = false;
                }       // else if (mcParameters
                else
                {
                    textBoxx1Value.IsEnabled = true;
                    textBoxx2Value.IsEnabled = true;

                    labelx1.IsEnabled = true;
                    labelx2.IsEnabled = true;

                    buttonNumericParameters.IsEnabled = true;
                }       // else

                // Both Bairstow variants read the two inputs as the p and q of a quadratic factor,
                // so the labels change. The evaluation below also uses p/q in its error texts.
                if (mcParameters.mcMethod == MCZeroDetection.MCDetectionMethod.BAIRSTOW ||
                    mcParameters.mcMethod == MCZeroDetection.MCDetectionMethod.BAIRSTOW_ALL)
                {
                    labelx1.Content = "p :";
                    labelx2.Content = "q :";
                }
                else
                {
                    labelx1.Content = "x(1) :";
                    labelx2.Content = "x(2) :";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                    "Message: [" + ex.Message + "]\r\n",
                    "Exception!",
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Exclamation);
            }
        }       // private void comboBoxSolvingMethod_SelectionChanged



        /// <summary>
        /// Builds the parameter set for one run as a copy of mcParameters and returns all input
        /// errors as one text in rcStr. Each error is a "- " line, and an empty rcStr means the
        /// inputs passed. A chosen abstract function is swapped for a scalar in the local lists,
        /// and the caller must undo this with transferBackAbstractFct on every path.
        /// </summary>
        private void getAndCheckParameters(
            out MCNumericZeroParameters cp,
            out string rcStr,
            string targetName)
        {
            rcStr = string.Empty;
            // Works on a copy, so a failed check leaves the stored settings unchanged.
            cp = mcParameters.getCopy();

            string varName = comboBoxVariable.SelectedItem?.ToString() ?? string.Empty;

            // Scalars are searched first. A name that exists as both a scalar and a function is
            // taken as the scalar.
            cp.t = localScalarList.Find( x=> (string.Compare(x.name,varName) == 0));
            if (cp.t is null)
            {
                cp.mcAbFct = localFctList.Find(x => (string.Compare(x.name, varName) == 0));   

                if (cp.mcAbFct is null)
                {
                    rcStr += "- ungültige oder keine Variable ausgewählt.\r\n";
                }
                else
                {       // in skalare Variable umwandeln, geht so lange das Stck lebt.
                    // The abstract function leaves the function list and an INTERMEDIATE REAL
                    // scalar of the same name takes its place. cp.mcAbFct keeps the function so
                    // that transferBackAbstractFct can restore it.
                    localFctList.Remove(cp.mcAbFct);
                    cp.t = new MCScalar(varName, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
                    localScalarList.Add(cp.t);
                }
            }
            // A variable with a fixed value is switched to a usable variable so the solver can
            // vary it. This changes the object in the local scalar list, not a copy.
            if( cp.t is not null && cp.t.isFixValue())
            {
                cp.t.setToUsableVariable();
            }

            // The evaluator must be built after the swap above, so that it sees the variable as a
            // scalar and not as an abstract function.
            cp.mcExpressionEval = new MCExpressionEval( localScalarList, localMatList, localFctList); 

            if (textBoxFct.Text.Length == 0)
            {
                rcStr += "- Es wurde noch keine Funktion eingegeben!\r\n";
            }
            // A function is built even when the text is empty. The error line added above stops
            // the run before it is used.
            cp.mcFct = new MCFct( string.Empty, textBoxFct.Text);

            // Clears the run data copied from the previous run, so the data button later reflects
            // only the new run.
            cp.data = null;

            // Start-Intervall
            cp.x1     = new double[2];
            if( cp.mcMethod != MCZeroDetection.MCDetectionMethod.BAIRSTOW_ALL)
            {
                try
                {
                    // The start value may be any expression, evaluated against the local lists.
                    // For example, "pi/2" is accepted if it evaluates to a real scalar, while a
                    // matrix or complex result adds an error line.
                    MCSymTab? mcSt = cp.mcExpressionEval.eval( textBoxx1Value.Text, 0);
                    if (mcSt is not null && mcSt.isRealScalar())
                        cp.x1[0] = mcSt.mcScalar.d_value;
                    else
                        rcStr += "- Wert für " + (cp.mcMethod == MCZeroDetection.MCDetectionMethod.BAIRSTOW ? "p" : "x1")  + " kein reeller Skalar!\r\n";
                }
                catch
                {
                    rcStr += "- Wert " + ( cp.mcMethod == MCZeroDetection.MCDetectionMethod.BAIRSTOW ? "p" : "x1") + " nicht lesbar!\r\n";
                }

                // Newton reads only x1, so x1[1] keeps 0 and an invalid x2 text causes no error.
                if (cp.mcMethod != MCZeroDetection.MCDetectionMethod.NEWTON)
                {
                    try
                    {
                        MCSymTab? mcSt = cp.mcExpressionEval.eval(textBoxx2Value.Text, 0);
                        if (mcSt is not null && mcSt.isRealScalar())
                            cp.x1[1] = mcSt.mcScalar.d_value;
                        else
                            rcStr += "- Wert für " + (cp.mcMethod == MCZeroDetection.MCDetectionMethod.BAIRSTOW ? "q" : "x2") + " kein reeller Skalar!\r\n";
                    }
                    catch
                    {
                        rcStr += "- Wert " + (cp.mcMethod == MCZeroDetection.MCDetectionMethod.BAIRSTOW ? "q" : "x2") + " nicht lesbar!\r\n";
                    }
                }
            }

            // An empty target name is allowed: the result is then only displayed and not stored. A
            // non-empty name must pass the identifier check, with keywords forbidden, and the
            // check's own message text is appended.
            if( targetName.Length > 0)
            {
                string nameStr = string.Empty;
                if (MCExpression.isValidName(targetName, ref nameStr, null, (int)MCOptions.MCForbiddenNames.KEYWORDS) != MCOptions.MCCheckIdentifierError.NONE) 
                {
                    rcStr += nameStr;
                }
            }
        }       // private void getAndCheckParameters



        /// <summary>
        /// Undoes the swap done by getAndCheckParameters. The function returns to the end of the
        /// local function list, and the temporary scalar is removed. Both references are then
        /// cleared, so a second call, or a call with null, does nothing.
        /// </summary>
        private void transferBackAbstractFct( MCNumericZeroParameters mcNullPara)
        {
            if (mcNullPara?.mcAbFct is not null)
            {
                localFctList.Add(mcNullPara.mcAbFct);
                localScalarList.Remove(mcNullPara.t);
                mcNullPara.mcAbFct = null;
                mcNullPara.t = null;
            }
        }       // private void transferBackAbstractFct



        private void buttonDefFct_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return; // =================================================>
                }

                // An empty string is passed when nothing is selected, which opens the function
                // editor without a preset name.
                string itemStr = comboBoxFct.SelectedItem?.ToString() ?? string.Empty;
                Window ok = new MCWindowDefFct(localScalarList, localMatList, localFctList, itemStr);
                if (ok?.ShowDialog() is true)
                {
                    fillComboBoxen();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                        "Exception aufgetreten!\r\n\r\n[" + ex.Message + "]",
                        "Fehler");
            }
        }       // private void buttonDefFct_Click



        private void buttonNumericParameters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return; // =============================================>
                }

                // The parameter dialog receives mcParameters itself, so any changes there apply to
                // the next run. After a run, this object is that run's parameter copy.
                Window ok = new MCWindowOpFctNullstellenNumParams(mcParameters);
                if (ok is not null)
                    ok.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception!");
            }
        }       // private void buttonNumericParameters_Click



        private void buttonViewResultNrZero_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(questionForCancellation())
                {
                    return; // =================================================>
                }

                // Stays null unless the last run returned more than two solutions, so the button
                // does nothing otherwise.
                if (mcMatFx0 is null)
                    return;

                MCWindowDefMatrixData mcW = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, mcMatFx0);  // Matrixdaten anzeigen
                mcW.ShowDialog();
                // The matrix window is disposed after it closes, so each click builds a new one.
                mcW.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                    "Message: [" + ex.Message + "]\r\n",
                    "Exception!",
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Exclamation);
            }
        }       // private void buttonViewResultNrZero_Click



        private void buttonViewResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(questionForCancellation())
                {
                    return; // =================================================>
                }

                // Filled only in the case of more than two solutions. With two, the values are
                // shown directly in the labels.
                if (mcMatSolutions is null)
                    return;

                MCWindowDefMatrixData mcW = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, mcMatSolutions);  // Matrixdaten anzeigen
                mcW.ShowDialog();
                mcW.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                    "Message: [" + ex.Message + "]\r\n",
                    "Exception!",
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Exclamation);
            }
        }       // private void buttonViewResult_Click



        private void buttonViewDataResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return; // =================================================>
                }

                // `data` is reset to null before each run, so the overview shows only what the
                // latest run filled in.
                if (mcParameters?.data is not null)
                {
                    MCWindowOpFctNullstellenOverview dataW = new MCWindowOpFctNullstellenOverview(mcParameters);
                    dataW.ShowDialog();
                    dataW.Dispose();
                }
                else
                {
                    MessageBox.Show(
                        "Es liegen noch keine Daten einer numerischen Berechnung vor!",
                        "Hinweis!");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                        "Exception aufgetreten!\r\n\r\n[" + ex.Message + "]",
                        "Fehler");
            }
        }       // private void buttonViewDataResult_Click



        /// <summary>
        /// Called with false before a run starts and with true when its result arrives. The
        /// cancellation token is reset on both calls, so the task started after the false call gets
        /// a fresh token.
        /// </summary>
        private void dialogIsEnabled( bool isEn)
        {
            comboBoxFct.IsEnabled = isEn;
            comboBoxVariable.IsEnabled = isEn;
            comboBoxSolvingMethod.IsEnabled = isEn;
            Cursor = isEn ? orgCursor : Cursors.Wait;
            MCTask.resetCtsAndToken();
        }       // private void dialogIsEnabled



        private bool questionForCancellation()
        {
            // Every handler that changes state or closes the dialog treats true as an order to
            // return at once. This keeps edits and a new run from overlapping with a pending task.
            return MCTask.questionForCancellation(numericActionWorker_Task, string.Empty);
        }       // private bool questionForCancellation



        /// <summary>
        /// One object passed between the UI thread and the worker. The parameters and target name
        /// go in, and the worker fills in rc and excStr before the UI handler reads them.
        /// </summary>
        private class MCNumericObjPassed
        {
            public MCNumericZeroParameters mcParameters;
            public string targetName;
            public MCZeroDetection.MCZeroDetectionError rc;
            public string excStr;

            public MCNumericObjPassed()
            {
                mcParameters = null;
                targetName = string.Empty;
                // UNDEF remains only if the worker never sets a code.
                rc = MCZeroDetection.MCZeroDetectionError.UNDEF;
                excStr = string.Empty;
            }       // public MCNumericObjPassed
        }       // class MCNumericObjPassed



        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            // Assigned only when all checks pass; the lambda below captures it.
            MCNumericObjPassed mcObjPassed; // nur ein Objekt zur Übergabe
            string targetName = string.Empty;
            MCNumericZeroParameters? cp = null;

            try
            {
                if (questionForCancellation())
                {
                    return; // =================================================>
                }

                string errStr = string.Empty;
                
                // Results of the previous run are hidden and cleared before anything is checked. A
                // failed check then leaves no old values on screen.
                labelEqualResult.Visibility = Visibility.Visible;
                labelViewResult.Visibility = Visibility.Hidden;
                labelEqualResult2.Visibility = Visibility.Hidden;
                labelViewResult2.Visibility = Visibility.Hidden;
                buttonViewResult.Visibility = Visibility.Hidden;

                labelEqualZero.Visibility = Visibility.Visible;
                labelResultNrZero.Visibility = Visibility.Hidden;
                labelEqualZero2.Visibility = Visibility.Hidden;
                labelResultNrZero2.Visibility = Visibility.Hidden;
                buttonViewResultNrZero.Visibility = Visibility.Hidden;

                mcMatSolutions = null;
                mcMatFx0 = null;
                buttonViewDataResult.IsEnabled = false;

                targetName = textBoxTarget.Text;
                getAndCheckParameters(out cp, out errStr, targetName);
                // On failure, the function swap is undone at once, because no worker will reach
                // showNumericActionWorkerResult to do it.
                if (errStr.Length > 0 || cp is null)
                {
                    transferBackAbstractFct(cp);
                    MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + errStr, "Fehler");
                    return;
                }
                // From here on, mcParameters is this run's copy, and showNumericActionWorkerResult
                // passes it to transferBackAbstractFct.
                mcParameters = cp;

                mcObjPassed = new MCNumericObjPassed();
                mcObjPassed.mcParameters = mcParameters;
                mcObjPassed.targetName = targetName;

                // Disabling the dialog also resets the token, which must happen before StartNew
                // reads MCTask.cancellationToken.
                dialogIsEnabled(false);

                numericActionWorker_Task = Task.Factory.StartNew(
                    () => { numericActionWorker(mcObjPassed); }, MCTask.cancellationToken);
            }
            catch (Exception ex)
            {
                // If starting fails, the dialog is enabled again and the swap undone, as the
                // worker will not report back.
                dialogIsEnabled(true);
                transferBackAbstractFct(cp);
                MessageBox.Show(
                    "Exception aufgetreten!\r\n\r\n[" + ex.Message + "]",
                    "Fehler");
            }
        }       // private void buttonAction_Click



        private delegate void showNumericActionWorkerResultDelegate(MCNumericObjPassed objPassed);
        /// <summary>
        /// Runs on the UI thread, called through Dispatcher.Invoke from the worker. It re-enables
        /// the dialog, undoes the variable swap, and then shows the result by count. More than one
        /// solution gives a column matrix, two of which are shown inline, and exactly one gives a
        /// scalar. Any other count or a non-OK code gives a message.
        /// </summary>
        private void showNumericActionWorkerResult(MCNumericObjPassed mcObjPassed)
        {
            try
            {
                // Done first, so the dialog is usable again and the local lists are restored
                // before any early return or message box below.
                dialogIsEnabled(true);

                transferBackAbstractFct(mcParameters);

                string targetName = mcObjPassed.targetName;
                MCZeroDetection.MCZeroDetectionError rc = mcObjPassed.rc;

                // The overview button follows whether this run produced data, whatever the return
                // code.
                buttonViewDataResult.IsEnabled = ( mcObjPassed.mcParameters.data is null) ? false : true;

                if (rc == MCZeroDetection.MCZeroDetectionError.OK)
                {
                    // Two or more solutions are treated as a matrix result. For example, 3
                    // solutions give a 3x1 matrix. A length of 0 falls to the scalar branch and
                    // fails its length check there.
                    if (mcObjPassed.mcParameters.solution is not null &&
                        mcObjPassed.mcParameters.solution.Length > 1)
                    {
                        // Ausgabe als Matrix
                        MCMat res = new MCMat(targetName, mcObjPassed.mcParameters.solution.Length, 1, false);
                        int i;
                        for (i = 0; i < res.rows; ++i)
                        {
                            res.m[i, 0] = mcObjPassed.mcParameters.solution[i];
                        }

                        // With exactly two solutions, both values and both f(x) values are shown
                        // inline. fx0 is read at indices 0 and 1 without a length check.
                        if (res.rows == 2)
                        {
                            labelEqualResult.Visibility = Visibility.Visible;
                            labelViewResult.Visibility = Visibility.Visible;
                            labelEqualResult2.Visibility = Visibility.Visible;
                            labelViewResult2.Visibility = Visibility.Visible;
                            buttonViewResult.Visibility = Visibility.Hidden;

                            labelEqualZero.Visibility = Visibility.Visible;
                            labelResultNrZero.Visibility = Visibility.Visible;
                            labelEqualZero2.Visibility = Visibility.Visible;
                            labelResultNrZero2.Visibility = Visibility.Visible;
                            buttonViewResultNrZero.Visibility = Visibility.Hidden;

                            // Values are formatted at display precision. The full values exist
                            // only in the stored result.
                            labelViewResult.Content = res.m[0, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                            labelViewResult2.Content = res.m[1, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);

                            labelResultNrZero.Content = mcObjPassed.mcParameters.fx0[0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                            labelResultNrZero2.Content = mcObjPassed.mcParameters.fx0[1].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                        }       // if( res.rows 
                        else
                        {
                            labelEqualResult.Visibility = Visibility.Visible;
                            labelViewResult.Visibility = Visibility.Hidden;
                            labelEqualResult2.Visibility = Visibility.Hidden;
                            labelViewResult2.Visibility = Visibility.Hidden;
                            buttonViewResult.Visibility = Visibility.Visible;


                            labelEqualZero.Visibility = Visibility.Visible;
                            labelResultNrZero.Visibility = Visibility.Hidden;
                            labelEqualZero2.Visibility = Visibility.Hidden;
                            labelResultNrZero2.Visibility = Visibility.Hidden;
                            buttonViewResultNrZero.Visibility = Visibility.Visible;

                            // With more than two solutions, they are kept for the view buttons.
                            // f(x) at each zero is copied into its own column matrix of fx0's
                            // length.
                            mcMatSolutions = res;
                            mcMatFx0 = new MCMat(string.Empty, mcObjPassed.mcParameters.fx0.Length, 1, false);

                            int j;
                            for (j = 0; j < mcMatFx0.rows; ++j)
                            {
                                mcMatFx0.m[j, 0] = mcObjPassed.mcParameters.fx0[j];
                            }
                        }

                        // Zuweisung Ergebnis
                        if (targetName.Length > 0 &&
                            MCVarious.validationCheck(localScalarList, localMatList, localFctList, res))
                        {
                            var v = localMatList.Find(x => (String.Compare(x.name, res.name) == 0));
                            if (v is null)
                            {
                                localMatList.Add(res);
                            }
                            else
                            {
                                // An existing matrix of that name is overwritten in place, so
                                // other references to that object see the new values.
                                res.copyTo(v);
                            }

                            // Removal passes a new object built with the same name. What
                            // List.Remove drops, if anything, depends on how MCScalar and MCFct
                            // define equality.
                            localScalarList.Remove(new MCScalar(res.name,
                                    MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                            localFctList.Remove(new MCFct(res.name));
                            // Rebuilt so a new or changed name shows up in the variable and
                            // function boxes.
                            fillComboBoxen();
                        }
                    }       // if
                    else
                    {       // nur ein Skalar Ergebnis vorhanden.
                        // Here solution and fx0 must each hold exactly one value. Anything else,
                        // such as OK with an empty solution array, is reported as inconsistent
                        // data and nothing is shown.
                        if( mcObjPassed.mcParameters.solution is null ||
                            mcObjPassed.mcParameters.solution.Length != 1 ||
                            mcObjPassed.mcParameters.fx0 is null           ||
                            mcObjPassed.mcParameters.fx0.Length != 1)
                        {
                            MessageBox.Show(
                                        "Die Nullstellen-Berechnung ist mit fehlerhaften Datenlängen zurückgekommen!",
                                        "Datenfehler!");
                            return;
                        }

                        // A scalar result is built under the target name, which may be empty. In
                        // that case it is only displayed.
                        MCScalar res = new MCScalar(targetName, mcObjPassed.mcParameters.solution[0]);

                        labelEqualResult.Visibility = Visibility.Visible;
                        labelViewResult.Visibility = Visibility.Visible;
                        labelEqualResult2.Visibility = Visibility.Hidden;
                        labelViewResult2.Visibility = Visibility.Hidden;
                        buttonViewResult.Visibility = Visibility.Hidden;

                        labelEqualZero.Visibility = Visibility.Visible;
                        labelResultNrZero.Visibility = Visibility.Visible;
                        labelEqualZero2.Visibility = Visibility.Hidden;
                        labelResultNrZero2.Visibility = Visibility.Hidden;
                        buttonViewResultNrZero.Visibility = Visibility.Hidden;

                        labelViewResult.Content = mcObjPassed.mcParameters.solution[0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                        labelResultNrZero.Content = mcObjPassed.mcParameters.fx0[0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);


                        // Zuweisung Ergebnis
                        if (targetName.Length > 0 &&
                            MCVarious.validationCheck(localScalarList, localMatList, localFctList, res))
                        {
                            var v = localScalarList.Find(x => (String.Compare(x.name, res.name) == 0));
                            if (v is null)
                            {
                                localScalarList.Add(res);
                            }
                            else
                            {
                                // An existing scalar of that name gets the new value in place. A
                                // new name is appended to the local list.
                                res.copyTo(v);
                            }

                            // Here too, same-named functions and matrices are passed as freshly
                            // built objects, so removal depends on their equality.
                            localFctList.Remove(new MCFct(res.name));
                            localMatList.Remove(new MCMat(res.name));
                            fillComboBoxen();
                        }
                    }       // else
                }   // (rc == OK ) 
                else if (rc == MCZeroDetection.MCZeroDetectionError.EXCEPTION)
                {
                    // The worker's exception text is shown as it stands.
                    MessageBox.Show(mcObjPassed.excStr, "Exception!");
                }
                else if (rc == MCZeroDetection.MCZeroDetectionError.ERROR_INTERVALL)
                {
                    // The interval error gets an extra note that, for the chosen method, the start
                    // values x(1) and x(2) do not necessarily enclose a zero.
                    MessageBox.Show(
                        "Die Nullstellen-Berechnung ist mit einem Fehlercode zurückgekommen!:\r\n" +
                        "rc = [" + rc.ToString() + "]\r\n\r\n" +
                        "Für das ausgewählte Verfahren wurde ein ungültiges Startintervall vorgegeben. " +
                        "Es liegt nicht unbedingt eine Nullstelle innerhalb der Intervallgrenzen x(1) und x(2)!",
                        "Fehler!");
                }
                else
                {
                    // All other codes, including CANCELED, are shown by their enum name only.
                    MessageBox.Show(
                        "Die Nullstellen-Berechnung ist mit einem Fehlercode zurückgekommen!:\r\n" +
                        "rc = [" + rc.ToString() + "]",
                        "Fehler!");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception!");
            }
        }       // private void showNumericActionWorkerResult



        /*     https://learn.microsoft.com/en-us/dotnet/api/system.threading.tasks.task.factory?view=net-7.0#system-threading-tasks-task-factory          */
        /*     https://learn.microsoft.com/en-us/dotnet/api/system.threading.tasks.taskfactory.startnew?view=net-7.0#system-threading-tasks-taskfactory-startnew(system-action-system-object-system-threading-tasks-taskcreationoptions-system-threading-tasks-taskscheduler)       */
        private void numericActionWorker(object obj_para)
        {
            // The cast must match what buttonAction_Click passes in. The parameter is typed object
            // only to fit the delegate shape.
            MCNumericObjPassed para = (MCNumericObjPassed)obj_para;
            MCZeroDetection.MCZeroDetectionError rc;

            try
            {
                // The whole computation runs here on a pool thread and writes its solutions, fx0
                // values and data into para.mcParameters.
                rc = MCZeroDetection.getZeroIntersections(para.mcParameters);
                para.rc = rc;
            }
            catch (Exception e)
            {
                // A cancellation exception becomes CANCELED, and any other exception becomes
                // EXCEPTION with its message kept for display.
                rc = MCTask.isOperationCanceledException( e) ?
                        MCZeroDetection.MCZeroDetectionError.CANCELED :
                        MCZeroDetection.MCZeroDetectionError.EXCEPTION;
                para.rc = rc;
                para.excStr = e.Message;
            }

            // Invoke blocks this thread until the UI handler has finished, so the task ends only
            // after the result is shown and the local lists are restored.
            Dispatcher.Invoke(new showNumericActionWorkerResultDelegate(showNumericActionWorkerResult), para);
        }       // private void numericActionWorker
        



        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return; // =================================================>
                }

                // The working lists are cleared and the caller's lists stay as they are. Any
                // earlier Apply has already written its copies there.
                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();
                // Reports true if Apply was used before, because the caller's lists did change.
                DialogResult = dialogDataChanged;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                    "Message: [" + ex.Message + "]\r\n",
                    "Exception!",
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Exclamation);
            }
        }       // private void buttonCancel_Click



        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return; // =================================================>
                }

                // The caller's lists are replaced with fresh copies of the working lists, so later
                // edits in the dialog do not reach the caller until the next Apply or OK.
                pOrgScalarList.Clear();
                pOrgMatList.Clear();
                pOrgFctList.Clear();

                foreach (MCScalar v in localScalarList)
                    pOrgScalarList.Add(v.getCopy());
                foreach (MCMat v in localMatList)
                    pOrgMatList.Add(v.getCopy());
                foreach (MCFct v in localFctList)
                    pOrgFctList.Add(v.getCopy());

                // Ensures Cancel and closing still report a change to the caller.
                dialogDataChanged = true;
            }
            catch
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }       // private void buttonApply_Click



        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return; // =================================================>
                }

                // OK hands over the working objects themselves. The local lists are cleared right
                // after, so each object ends up referenced only by the caller's lists.
                pOrgScalarList.Clear();
                pOrgMatList.Clear();
                pOrgFctList.Clear();

                foreach (MCScalar v in localScalarList)     // nur ptr-Assign OK, da Listen gleich leer gemacht werden.
                    pOrgScalarList.Add(v);
                foreach (MCMat v in localMatList)
                    pOrgMatList.Add(v);
                foreach (MCFct v in localFctList)
                    pOrgFctList.Add(v);

                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();

                DialogResult = true;
                Close();
            }
            catch
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }       // private void buttonOk_Click



        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 opens the help file's keyword index at the zero-search entry.
                Forms.Help.ShowHelp(null, "MCAnaHelp.chm", Forms.HelpNavigator.KeywordIndex, "Nullstellen");
            }
            else if (e.Key == Key.Escape)
            {
                // Escape behaves exactly like the Cancel button, including the check for a pending
                // run.
                buttonCancel_Click(sender, null);
            }
        }       // private void Window_KeyDown



        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Closing is blocked while questionForCancellation yields true, so the window
                // cannot close under a pending run.
                if (questionForCancellation())
                {
                    e.Cancel = true;
                    return; // =================================================>
                }

                // Closing the window after an Apply still reports a change to the caller.
                if (dialogDataChanged )
                {
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                    "Message: [" + ex.Message + "]\r\n",
                    "Exception!",
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Exclamation);
            }
        }       // private void Window_Closing
    }       // public partial class MCWindowOpFctNullstellen : Window
}       // namespace SelvaVel
