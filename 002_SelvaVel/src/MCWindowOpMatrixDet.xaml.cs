/*
 * Computes the determinant of a square matrix that the user picks, in a dialog that works on
 * private copies of the caller's scalar, matrix and function lists. The constructor copies the
 * lists, and the combo boxes choose the matrix and the algorithm. The action button packs the
 * inputs into an MCObjPassed and runs actionWorker as a Task. The worker marshals the filled
 * object back to the UI thread, where showActionWorkerResult stores the result as a scalar in the
 * local list. Only OK writes the local lists back into the caller's list objects. Every button
 * handler first asks whether a running task should be cancelled, and returns early if so.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelvaVel
{
    /// <summary>
    /// Interaktionslogik für MCWindowOpMatrixDet.xaml
    /// </summary>
    public partial class MCWindowOpMatrixDet : Window
    {
        /// <summary>
        /// The caller's lists. They are only read in the constructor and refilled in
        /// buttonOk_Click, so the caller keeps the same list instances.
        /// </summary>
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;
        /// <summary>
        /// Working copies that all editing dialogs and the computation use, so that Cancel leaves
        /// the caller's data unchanged.
        /// </summary>
        private List<MCScalar> localScalarList;
        private List<MCMat> localMatList;
        private List<MCFct> localFctList;
        /// <summary>
        /// The matrix currently selected in comboBoxMatrix, found by name. It stays null until a
        /// selection matches, and buttonAction_Click does nothing while it is null.
        /// </summary>
        private MCMat mcMat;
        /// <summary>
        /// Algorithm chosen in comboBoxDetMethod, taken directly from its selected index.
        /// </summary>
        private MCMat.MCMatDetAlg algDet;
        /// <summary>
        /// The running determinant task, or null before the first run.
        /// MCTask.questionForCancellation inspects it to decide whether work is still in progress.
        /// </summary>
        private Task actionWorker_Task;
        /// <summary>
        /// Saved so that dialogIsEnabled can restore it after showing the wait cursor.
        /// </summary>
        private Cursor orgCursor;

        public MCWindowOpMatrixDet(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
        {
            InitializeComponent();
            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(iconUri);
            actionWorker_Task = null;
            orgCursor = this.Cursor;
            
            this.pOrgFctList = pOFL;
            this.pOrgMatList = pOML;
            this.pOrgScalarList = pOSL;
            
            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();
            this.mcMat = null;
            // Each list is deep-copied element by element with getCopy. A null list is skipped and
            // leaves its local list empty.
            if (this.pOrgScalarList != null)  // Operation Copy
            {
                foreach (MCScalar tScalar in this.pOrgScalarList)
                {
                    this.localScalarList.Add(tScalar.getCopy());
                }
            }
            if (this.pOrgMatList != null)  // Operation Copy
            {
                foreach (MCMat tMat in this.pOrgMatList)
                {
                    this.localMatList.Add(tMat.getCopy());
                }
            }
            if (this.pOrgFctList != null)  // Operation Copy
            {
                foreach (MCFct tFct in this.pOrgFctList)
                {
                    this.localFctList.Add(tFct.getCopy());
                }
            }

            // Both small and capital Greek letter sets are offered in the name box, which defaults
            // to "det" until a matrix is selected.
            textBoxDetName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxDetName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBoxDetName.Text = "det";
            // The item order matters: comboBoxDetMethod_SelectionChanged casts the selected index
            // straight to MCMatDetAlg. Index 3 is the symbolic entry that the checkbox handlers
            // set.
            comboBoxDetMethod.Items.Add("automatische numerische Auswahl");
            comboBoxDetMethod.Items.Add("rekursives (Definitions-)Verfahren");
            comboBoxDetMethod.Items.Add("LR-Zerlegung");
            comboBoxDetMethod.Items.Add("symbolisches Verfahren");
            // The symbolic result marker and the view button are shown only after a successful
            // symbolic computation.
            labelEqualSymbolic.Visibility = Visibility.Hidden;
            buttonViewResult.Visibility = Visibility.Hidden;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                updateComboBoxMatrix();
                // Setting the indexes fires both SelectionChanged handlers. This initialises
                // mcMat, the name box and algDet before the user acts.
                comboBoxMatrix.SelectedIndex = 0;
                comboBoxDetMethod.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        
        /// <summary>
        /// Rebuilds the matrix list from localMatList with only square matrices and then reselects
        /// the previously selected name. Clearing the items fires comboBoxMatrix_SelectionChanged,
        /// which can overwrite textBoxDetName.
        /// </summary>
        private void updateComboBoxMatrix()
        {
            string selectedItemString = comboBoxMatrix.SelectedItem != null ? comboBoxMatrix.SelectedItem.ToString() : string.Empty;
            this.comboBoxMatrix.Items.Clear();
            foreach (MCMat tMat in this.localMatList)
            {
                // Non-square matrices have no determinant and are left out of the list.
                if (tMat.isQuadratic() == false)
                {
                    continue;
                }
                this.comboBoxMatrix.Items.Add(tMat.name);    
            }
            comboBoxMatrix.SelectedItem = selectedItemString;
        }

        private void comboBoxMatrix_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    return;
                }
                string selectedItemString = comboBoxMatrix.SelectedItem != null ? comboBoxMatrix.SelectedItem.ToString() : string.Empty;
                // Opens the matrix definition dialog on the local lists, so any edits stay local
                // until OK.
                MCWindowDefMatrix dmw = new MCWindowDefMatrix(localScalarList, localMatList, localFctList, selectedItemString);
                Nullable<bool> nbOK = dmw.ShowDialog();
                if (nbOK == true)
                {
                    // The name box is saved and restored because updateComboBoxMatrix can trigger
                    // comboBoxMatrix_SelectionChanged, which would reset it to "det_" plus the
                    // matrix name.
                    string sbuff = textBoxDetName.Text;
                    this.updateComboBoxMatrix();
                    textBoxDetName.Text = sbuff;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }

        private void comboBoxMatrix_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBoxMatrix.SelectedItem == null)
                {
                    return;
                }
                string name = comboBoxMatrix.SelectedItem.ToString();
                // The match is exact and case-sensitive (string.Compare with no options). With
                // duplicate names, Find returns the first one.
                mcMat = this.localMatList.Find(x => string.Compare(x.name, name) == 0);
                if (mcMat != null)
                {
                    string sbuff = MCExpression.limitedOnEPSL(mcMat.name, 4);
                    // A WPF Label treats a single underscore as an access-key marker, so each one
                    // is doubled to display literally. For example, "A_1" shows as "A_1" instead
                    // of "A1".
                    sbuff = sbuff.Replace("_", "__");
                    labelDet.Content = "Det( " + sbuff + " )";
                    // The old value is cleared so that a result from another matrix is not shown
                    // next to the new one.
                    this.labelDetValue.Content = string.Empty;
                    this.textBoxDetName.Text = "det_" + mcMat.name;
                } 
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }        
        }

        private void comboBoxDetMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no selection the algorithm falls back to automatic. The checkbox is then
                // synced to match. Setting IsChecked fires the checkbox handlers, but they change
                // the index only in cases where the loop stops after one round.
                algDet = comboBoxDetMethod.SelectedItem != null ? (MCMat.MCMatDetAlg) this.comboBoxDetMethod.SelectedIndex : MCMat.MCMatDetAlg.DET_TYPE_AUTO;
                if (algDet == MCMat.MCMatDetAlg.DET_TYPE_SYMBOLIC)
                {
                    checkBoxSymbolic.IsChecked = true;
                }
                else
                {
                    checkBoxSymbolic.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }        
        }

        /// <summary>
        /// Keeps the checkbox and the method combo box consistent. Checking forces the symbolic
        /// method (index 3). Unchecking while index 3 is selected falls back to index 0, which in
        /// turn sets algDet to automatic. Unchecking with another method leaves it as it is.
        /// </summary>
        private void checkBoxSymbolic_Checked(object sender, RoutedEventArgs e)
        {
            if (checkBoxSymbolic.IsChecked.GetValueOrDefault() == true)
            {
                this.comboBoxDetMethod.SelectedIndex = 3;
            }
            else if (this.comboBoxDetMethod.SelectedIndex == 3)
            {
                this.comboBoxDetMethod.SelectedIndex = 0;
            }
        }

        private void checkBoxSymbolic_Unchecked(object sender, RoutedEventArgs e)
        {
            // Both events share one handler, which branches on the current IsChecked value.
            checkBoxSymbolic_Checked(sender, e);
        }

        /// <summary>
        /// Validates the result name against the identifier rules and shows the error text in a
        /// message box. It returns false when the name is refused.
        /// </summary>
        private bool validationCheck(MCScalar cp)
        {
            bool lrc = true;
            string errStr = string.Empty;
            // MCOptions.MCForbiddenNames.KEYWORDS also refuses the names of constants and functions.
            if (MCExpression.isValidName(cp.name, ref errStr, null, (int)MCOptions.MCForbiddenNames.KEYWORDS) != MCOptions.MCCheckIdentifierError.NONE)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + "\r\n" + "\r\n" + errStr, "Fehler");
                lrc = false;
            }
            return lrc;
        }

        /// <summary>
        /// Builds a scalar that carries only the prepared name from the name box. Its value is
        /// filled in later by the determinant computation.
        /// </summary>
        private MCScalar getDataItem()
        {
            MCScalar tVar = new MCScalar { name = MCExpression.getPreparedNameString(textBoxDetName.Text) };
            return tVar;
        }

        private void buttonViewMatrix_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    return;
                }
                string name;
                if (comboBoxMatrix.SelectedItem == null)
                {
                    return; // aus dem Event raus
                }
                name = comboBoxMatrix.SelectedItem.ToString();
                // This local variable shadows the mcMat field. The viewer shows the matrix named
                // in the combo box at the time of the click.
                MCMat mcMat = localMatList.Find(x => string.Compare(x.name, name) == 0);
                if (mcMat == null)
                {
                    return; // aus dem Event raus
                }
                MCWindowDefMatrixData dmw = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, mcMat);
                dmw.ShowDialog();
                dmw.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Shows the full string value of the scalar whose name is currently in the name box. The
        /// button becomes visible only after a symbolic result. If no scalar of that name exists
        /// yet, nothing happens.
        /// </summary>
        private void buttonViewResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    return;
                }
                MCOptions.getMainOptionElement();
                MCScalar tScalarVar = getDataItem();
                MCScalar mcScalar = localScalarList.Find(x => string.Compare(x.name, tScalarVar.name) == 0);
                if (mcScalar == null)
                {
                    return; // aus dem Event raus
                }
                string txtString = mcScalar.getStringValue(MCOptions.MCPrecision.DISPLAY);
                MCWindowDefFctResultFunction dlg = new MCWindowDefFctResultFunction(txtString);
                dlg.Title = "Determinante " + mcScalar.name;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Locks or unlocks the inputs and switches the cursor. It also resets MCTask's
        /// cancellation source, so the task started right after the disabling call gets a fresh
        /// token.
        /// </summary>
        private void dialogIsEnabled(bool isEn)
        {
            comboBoxMatrix.IsEnabled = isEn;
            comboBoxDetMethod.IsEnabled = isEn;
            checkBoxSymbolic.IsEnabled = isEn;
            this.Cursor = isEn == true ? orgCursor : Cursors.Wait;
            MCTask.resetCtsAndToken();
        }

        /// <summary>
        /// Returns true when the caller should stop, based on the current task. The button and
        /// double-click handlers then return early, and Window_Closing cancels the close.
        /// </summary>
        private bool questionForCancellation()
        {
            return MCTask.questionForCancellation(actionWorker_Task, string.Empty);
        }

        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    return;
                }
                MCScalar tScalarVar;
                MCScalar mcScalar_Det = null;
                MCOptions.getMainOptionElement();
                if (this.mcMat == null)
                {
                    return;
                }             
                tScalarVar = getDataItem();
                if (this.validationCheck(tScalarVar) == true)
                {
                    // The result is created as an intermediate real scalar under the validated
                    // name. It is not yet in any list.
                    mcScalar_Det = new MCScalar(tScalarVar.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
                    this.labelDetValue.Content = string.Empty;
                    this.labelEqualSymbolic.Visibility = Visibility.Hidden;
                    this.buttonViewResult.Visibility = Visibility.Hidden;
                    
                    MCExpressionEval oEval = new MCExpressionEval(localScalarList, localMatList, localFctList);
                    // If this check against the matrix in the current evaluation context fails,
                    // the computation is not started.
                    if (mcMat != null && MCVarious.symbolicNumericGegencheck(oEval, mcMat) == false)
                    {
                        return;
                    }
                    
                    var objPassed = new MCObjPassed()
                    {
                        mcMat_Passed = this.mcMat,
                        mcScalar_Det = mcScalar_Det,
                        algDet = this.algDet,
                    };
                    // This must run before StartNew, because it resets the token source that
                    // MCTask.cancellationToken is read from.
                    dialogIsEnabled(false);
                    // The captured objPassed is the only data exchanged with the worker. The
                    // worker itself uses the local lists only when it builds the simplifier for
                    // the symbolic method.
                    actionWorker_Task = Task.Factory.StartNew(() => actionWorker(objPassed), MCTask.cancellationToken);
                }
            }
            catch
            {
                // Any failure while preparing or starting the task re-enables the dialog and
                // reports it as an input problem.
                dialogIsEnabled(true);
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }
        
        /// <summary>
        /// Runs on the UI thread, through Dispatcher.Invoke from actionWorker. The dialog is
        /// re-enabled first, whatever the outcome.
        /// </summary>
        private void showActionWorkerResult(MCObjPassed objPassed)
        {
            try
            {
                dialogIsEnabled(true);
                MCOptions.getMainOptionElement();
                MCScalar mcScalar_Det = objPassed.mcScalar_Det;
                MCMat.MCMatError rc = objPassed.rc;
                if (rc == MCMat.MCMatError.OK)
                {
                    // A result is stored only if it passes the shared validation against the local
                    // lists.
                    if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, mcScalar_Det) == true)
                    {
                        if (objPassed.algDet == MCMat.MCMatDetAlg.DET_TYPE_SYMBOLIC)
                        {
                            this.labelEqualSymbolic.Visibility = Visibility.Visible;
                            this.buttonViewResult.Visibility = Visibility.Visible;
                        }
                        this.labelDetValue.Content = mcScalar_Det.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                        // If a scalar with the same name exists, it is overwritten in place with
                        // copyTo, so the existing list entry keeps its identity. Otherwise the new
                        // scalar is appended. Running twice with "det_A", for example, updates one
                        // entry instead of adding a second.
                        MCScalar mcScalar = localScalarList.Find(x => string.Compare(x.name, mcScalar_Det.name) == 0);
                        if (mcScalar == null)
                        {
                            localScalarList.Add(mcScalar_Det);
                        }
                        else
                        {
                            mcScalar_Det.copyTo(mcScalar);
                        }
                    }
                }
                else if (rc == MCMat.MCMatError.EXCEPTION)
                {
                    MessageBox.Show("Exception aufgetreten!" + "\r\n" + "\n" +  "rc = [" + rc.ToString() + "]" + "\r\n" + "[" + objPassed.excStr + "]", "Fehler");
                }
                else
                {
                    // This branch also covers CANCELLED, which actionWorker sets for cancellation
                    // exceptions.
                    MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!" + "\r\n" + "\n" + "rc = [" + rc.ToString() + "]" + "\r\n" + objPassed.excStr, "Fehler aufgetreten!");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!" + "\r\n" + "\r\n" + "[" + ex.Message + "]", "Fehler");
            }
        }

        private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);
        
        /// <summary>
        /// Runs on a thread-pool thread. It fills objPassed with rc, the result scalar and an error
        /// text, and always ends by handing objPassed to the UI thread, even after an exception.
        /// </summary>
        private void actionWorker(object obj_para)
        {
            var objPassed = (MCObjPassed)obj_para;
            try
            {
                MCOptions mcOptions = MCOptions.getMainOptionElement();
                MCExpressionSimplify oSimp = null;
                // A simplifier is built only for the symbolic method. The other methods receive
                // null.
                if (objPassed.algDet == MCMat.MCMatDetAlg.DET_TYPE_SYMBOLIC)
                {
                    oSimp = new MCExpressionSimplify(localScalarList, localMatList, localFctList);
                }
                // The result scalar is filled through ref, with the tolerance taken from the main
                // options.
                objPassed.rc = MCMat.determinant(objPassed.mcMat_Passed, ref objPassed.mcScalar_Det, objPassed.algDet, mcOptions.toleranceForDeterminant, oSimp, 0);
                if (objPassed.rc != MCMat.MCMatError.OK)
                {
                    objPassed.excStr = "Die Operation konnte nicht durchgeführt werden!";
                }
                else
                {
                    // For symbolic results, the result string is passed through a plausibility
                    // check and the returned text replaces str_value.
                    if (oSimp != null)
                    {
                        MCExpressionPlausibility plb = new MCExpressionPlausibility((MCExpression)oSimp, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);
                        objPassed.mcScalar_Det.str_value = plb.checkPlausibility(objPassed.mcScalar_Det.getStringValue(MCOptions.MCPrecision.DISPLAY));
                    }
                }
            }  
            catch (Exception ex)
            {
                objPassed.excStr = ex.Message;
                // Cancellation through the task token is reported as CANCELLED, and any other
                // exception as EXCEPTION with its message.
                objPassed.rc = MCTask.isOperationCanceledException(ex) == true ? MCMat.MCMatError.CANCELLED : MCMat.MCMatError.EXCEPTION;
            }
            // Invoke blocks the worker until showActionWorkerResult has finished on the UI thread.
            Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult), objPassed);
        }

        /// <summary>
        /// Carries the inputs of one computation to the worker and its outputs back to the UI
        /// thread.
        /// </summary>
        private class MCObjPassed
        {
            public MCMat mcMat_Passed;
            public MCMat.MCMatDetAlg algDet;
            public MCScalar mcScalar_Det;
            public MCMat.MCMatError rc;
            public string excStr;

            public MCObjPassed()
            {
                this.mcMat_Passed = null;
                this.mcScalar_Det = null;
                // These defaults are overwritten by the object initializer in buttonAction_Click.
                // An rc of UNDEF stays only if the worker never assigns it.
                this.algDet = MCMat.MCMatDetAlg.DET_TYPE_SYMBOLIC;
                this.rc = MCMat.MCMatError.UNDEF;
                this.excStr = string.Empty;
            }
        }
        
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    return;
                }
                // Discards the working copies. The caller's lists were never modified, so nothing
                // is written back.
                this.localScalarList.Clear();
                this.localMatList.Clear();
                this.localFctList.Clear();
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    return;
                }
                // The caller's list objects are emptied and refilled with the local objects, not
                // with new copies. This way the caller sees every change through the references it
                // passed in.
                pOrgScalarList.Clear();
                this.pOrgMatList.Clear();
                this.pOrgFctList.Clear();
                foreach (MCScalar tVar in this.localScalarList)
                {
                    this.pOrgScalarList.Add(tVar);
                }
                foreach (MCMat tMat in this.localMatList)
                {
                    this.pOrgMatList.Add(tMat);
                }
                foreach (MCFct tFct in this.localFctList)
                {
                    this.pOrgFctList.Add(tFct);
                }
                // Clearing the local lists afterwards does not affect the caller's lists, which
                // now hold their own references to the same objects.
                this.localScalarList.Clear();
                this.localMatList.Clear();
                this.localFctList.Clear();
                DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 opens the compiled help file at the keyword index entry for this dialog.
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Determinante einer Matrix");
            }
            else  if (e.Key == Key.Escape)
            {
                // Escape behaves like the Cancel button. Passing null event args works because
                // buttonCancel_Click never reads them.
                buttonCancel_Click(sender, null);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    // The close is refused when questionForCancellation returns true.
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
    }
}
