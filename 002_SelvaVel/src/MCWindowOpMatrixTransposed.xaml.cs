/*
 * Lets the user pick a matrix from working copies of the caller's scalar, matrix and function
 * lists, compute its transpose on a background task, and store the result under a name they
 * choose. The constructor copies every element with getCopy, and all edits go to those copies: Ok
 * writes them into the caller's lists, while Cancel discards them. buttonAction_Click checks the
 * target name and runs a symbolic-numeric cross-check, then disables the combo box and starts
 * actionWorker with an MCObjPassed. The worker calls MCMat.transpose and hands the same object
 * back through Dispatcher.Invoke to showActionWorkerResult, which re-enables the dialog and
 * inserts or overwrites the result. The handlers first pass actionWorker_Task to
 * MCTask.questionForCancellation and return when it answers true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Threading.Tasks;

namespace SelvaVel
{
    /// <summary>
    /// Interaktionslogik für MCWindowOpMatrixTransposed.xaml
    /// </summary>
    public partial class MCWindowOpMatrixTransposed : Window
    {
        // Lokale Kopien der außerhalb übergebenen Werten:
        private List<MCScalar> pOrgScalarList;
        /// <summary>
        /// These hold the caller's own list objects, not copies; buttonOk_Click clears and refills
        /// them in place, so the caller sees changes only after Ok.
        /// </summary>
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;

        // Lokale Kopien:
        private List<MCScalar> localScalarList;
        /// <summary>
        /// Filled with getCopy clones in the constructor and passed to sub-dialogs and the
        /// evaluator, so their edits touch only these copies until Ok.
        /// </summary>
        private List<MCMat> localMatList;
        private List<MCFct> localFctList;

        /// <summary>
        /// One instance per run: the UI thread sets the source and an empty target, the worker
        /// fills in rc and excStr, and the same object returns to showActionWorkerResult.
        /// </summary>
        private class MCObjPassed
        {   // Objekt zur Kommunikation zwischen UI-Thread und Worker-Task:
            public MCMat mcMat_Passed;
            public MCMat mcMat_T;
            public MCMat.MCMatError rc;
            public string excStr;

            public MCObjPassed()
            {
                mcMat_Passed = null; 
                mcMat_T = null;
                // UNDEF is overwritten by actionWorker on both its normal and its exception path;
                // if it ever reached the UI, it would land in the generic error-code branch.
                rc = MCMat.MCMatError.UNDEF;
                excStr = string.Empty;
            }
        }

        /// <summary>
        /// Matrix currently chosen in the combo box, set by comboBoxMatrix_SelectionChanged;
        /// buttonAction_Click does nothing while it is null.
        /// </summary>
        private MCMat mcMat;

        /// <summary>
        /// Stays null until the first transpose starts; it is what questionForCancellation inspects
        /// before any action is allowed.
        /// </summary>
        private Task actionWorker_Task;
        /// <summary>
        /// Captured before any wait cursor is set, so dialogIsEnabled(true) can restore the
        /// window's original cursor.
        /// </summary>
        private Cursor orgCursor;

        public MCWindowOpMatrixTransposed(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
        {
            InitializeComponent();

            var uri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(uri);

            actionWorker_Task = null;

            orgCursor = this.Cursor;

            // Kept hidden until a transpose has been stored; showActionWorkerResult shows it and
            // each new run hides it again.
            this.buttonViewTransposed.Visibility = Visibility.Hidden;

            pOrgFctList = pOFL;
            pOrgMatList = pOML;
            pOrgScalarList= pOSL;
            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();
            // A null list from the caller just leaves the matching local list empty.
            if (pOrgScalarList != null)
            {
                foreach (MCScalar dt in pOrgScalarList) { localScalarList.Add(dt.getCopy()); }
            }
            if (pOrgMatList != null)
            {
                foreach (MCMat dt in pOrgMatList) { localMatList.Add(dt.getCopy()); }
            }
            if (pOrgFctList != null)
            {
                foreach (MCFct dt in pOrgFctList) { localFctList.Add(dt.getCopy()); }
            }
            this.textBoxTransposedName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            this.textBoxTransposedName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selecting the first entry raises SelectionChanged, which sets mcMat and proposes
                // a default target name.
                updateComboBoxMatrix();
                comboBoxMatrix.SelectedIndex = 0;
            }
            catch (Exception exc)
            {
                MessageBox.Show
                    ($"Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [{exc.Message}]\r\n",
                    "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        private void updateComboBoxMatrix()
        {
            // Items.Clear drops the selection, and re-selecting the old item raises
            // SelectionChanged, which overwrites the name box with "<matrix>_T"; saving both
            // values first and restoring the text last keeps the user's typed name.
            string tempStr_1 = this.textBoxTransposedName.Text;
            string tempStr = comboBoxMatrix.SelectedItem?.ToString();          // merken
            comboBoxMatrix.Items.Clear();
            foreach (var dt in localMatList)
            {
                comboBoxMatrix.Items.Add(dt.name);
            }
            comboBoxMatrix.SelectedItem = tempStr;                        // zurücklesen
            this.textBoxTransposedName.Text = tempStr_1;
        }

        private void comboBoxMatrix_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // ComboBoxMatrix: Doppelklick
            try
            {
                if (questionForCancellation()) { return; }
                string tempStr = comboBoxMatrix.SelectedItem?.ToString() ?? string.Empty;
                // The definition dialog works on the local lists; after it returns true the combo
                // box is rebuilt so added or renamed matrices appear.
                MCWindowDefMatrix mcWDM = new MCWindowDefMatrix(localScalarList, localMatList, localFctList, tempStr);
                if (mcWDM.ShowDialog() == true)
                {
                    updateComboBoxMatrix();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show($"Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [{exc.Message}]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        private void comboBoxMatrix_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBoxMatrix.SelectedItem == null) { return; };
                string tempStr = comboBoxMatrix.SelectedItem.ToString();
                // Exact, case-sensitive match on the name text; Find returns the first matching
                // matrix or null.
                mcMat = localMatList.Find((MCMat x) => string.Compare(x.name, tempStr) == 0);
                if (mcMat != null)
                {
                    string tempName = MCExpression.limitedOnEPSL(mcMat.name, 4);
                    // A single underscore in Label content marks an access key, so doubling it
                    // displays a literal one: after limiting, a name A_1 becomes A__1 and shows as
                    // "Tp( A_1 ) =".
                    tempName = tempName.Replace("_", "__");
                    labelTransposed.Content = "Tp( " + tempName + " ) =";
                    // Proposes a target name from the source name, e.g. matrix "A" gives "A_T";
                    // the user may overwrite it.
                    this.textBoxTransposedName.Text = mcMat.name + "_T";
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show($"Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [{exc.Message}]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Only the name is checked; isValidName writes its explanation into sE, which is shown to
        /// the user before false is returned.
        /// </summary>
        private bool validationCheck(MCMat cp)
        {
            string sE = string.Empty;
            bool isOk = true;
            if (MCExpression.isValidName(cp.name, ref sE) != MCOptions.MCCheckIdentifierError.NONE)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + "\r\n\r\n" + sE, "Fehler");
                isOk = false;
            }
            return isOk;
        }

        /// <summary>
        /// Builds an MCMat carrying only the prepared name from the text box; it serves to validate
        /// the name and is not stored.
        /// </summary>
        private MCMat getDataItem()
        {
            MCMat cp = new MCMat
            {
                name = MCExpression.getPreparedNameString(this.textBoxTransposedName.Text),
            };
            return cp;
        }

        private void buttonViewMatrix_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) { return; }
                if (this.comboBoxMatrix.SelectedItem != null)
                {
                    string tempName = this.comboBoxMatrix.SelectedItem.ToString();
                    MCMat _tempDT = localMatList.Find((MCMat x) => string.Compare(x.name, tempName) == 0);
                    if (_tempDT != null)
                    {
                        // Opens a modal data view of the selected source matrix and disposes the
                        // window once it closes.
                        MCWindowDefMatrixData mcWDF = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, _tempDT);
                        mcWDF.ShowDialog();
                        mcWDF.Dispose();
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show($"Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [{exc.Message}]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        private void buttonViewTransposed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) { return; }
                if (this.textBoxTransposedName.Text.Length > 0)
                {
                    // Prepared the same way as in getDataItem, so the lookup finds the matrix
                    // stored under that name by a finished transpose; if none exists yet, nothing
                    // opens.
                    string tempName = MCExpression.getPreparedNameString(this.textBoxTransposedName.Text);
                    MCMat _tempDT = localMatList.Find((MCMat x) => string.Compare(x.name, tempName) == 0);
                    if (_tempDT != null)
                    {
                        MCWindowDefMatrixData mcWDF = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, _tempDT);
                        mcWDF.ShowDialog();
                        mcWDF.Dispose();
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show($"Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [{exc.Message}]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        
        /// <summary>
        /// Only the combo box and cursor change; the buttons stay clickable, which is why every
        /// handler consults questionForCancellation.
        /// </summary>
        private void dialogIsEnabled(bool isEn)
        {   // isEn == true: Buttons und anderes ist freigegeben
            comboBoxMatrix.IsEnabled = isEn;
            this.Cursor = isEn ? orgCursor : Cursors.Wait;

            // Called right before StartNew, so the task receives the token created by this reset;
            // it runs again when the result arrives.
            MCTask.resetCtsAndToken();
        }

        private bool questionForCancellation()
        {
            return MCTask.questionForCancellation(actionWorker_Task, string.Empty);
        }

        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            MCWindowOpMatrixTransposed.MCObjPassed objPassed;
            try
            {
                if (questionForCancellation()) { return; }

                MCMat newMat;
                MCMat mcMat_T = null;
                MCOptions mcOpt = MCOptions.getMainOptionElement();
                // Without a selected source matrix there is nothing to transpose.
                if (mcMat == null) { return; }

                newMat = this.getDataItem();
                if (validationCheck(newMat) == true)
                {
                    // Empty matrix bearing the validated name; MCMat.transpose fills it on the
                    // worker thread.
                    mcMat_T = new MCMat(newMat.name);
                    this.buttonViewTransposed.Visibility = Visibility.Hidden;
                    // Symbolisch - Numerische Gegenprüfung:
                    MCExpressionEval mcExpEval = new MCExpressionEval(localScalarList, localMatList, localFctList);
                    if (mcMat != null)
                    {
                        // A failed cross-check aborts here, before the dialog is disabled or any
                        // task starts.
                        if (!MCVarious.symbolicNumericGegencheck(mcExpEval, mcMat: mcMat)) { return; }
                    }

                    objPassed = new MCObjPassed()
                    {
                        mcMat_Passed = mcMat,
                        mcMat_T = mcMat_T,
                    };

                    dialogIsEnabled(false);

                    // Returns at once; the token only stops a task that has not yet begun, and the
                    // result comes back through actionWorker's Dispatcher.Invoke.
                    this.actionWorker_Task = Task.Factory.StartNew(() => actionWorker(objPassed), MCTask.cancellationToken);
                }
            }
            catch
            {
                // Re-enables the dialog in case the exception came after dialogIsEnabled(false).
                dialogIsEnabled(true);
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }

        private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);

        /// <summary>
        /// Runs on the UI thread via Dispatcher.Invoke; the dialog is re-enabled first so every
        /// outcome leaves it usable. A result is stored only when rc is NO_ERR and
        /// MCVarious.validationCheck accepts it, while TASK_CANCELED and other codes go to the
        /// generic error message.
        /// </summary>
        private void showActionWorkerResult(MCWindowOpMatrixTransposed.MCObjPassed objPassed)
        {   // Ergebnisse der Worker-Task werden ausgewertet
            bool isOk = false;
            try
            {
                dialogIsEnabled(true);
                MCOptions mcOpt = MCOptions.getMainOptionElement();
                MCMat newMat = objPassed.mcMat_T;
                MCMat.MCMatError rc = objPassed.rc;
                if (rc == MCMat.MCMatError.NO_ERR)
                {
                    if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, newMat))
                    {
                        isOk = true;
                    }
                }
                else if (rc == MCMat.MCMatError.EXCEPTION)
                {
                    MessageBox.Show($"Exception aufgetreten!\r\n\nrc = [{rc.ToString()}]\r\n" +
                        $"[{objPassed.excStr}]", "Fehler");
                }
                else
                {
                    MessageBox.Show($"Berechnung kehrt mit Fehlercode zurück!\r\n\nrc = [{rc.ToString()}]\r\n" + $"{objPassed.excStr}", "Fehler aufgetreten!");
                }

                if (isOk == true && newMat != null)
                {
                    // An existing matrix with the same name keeps its object and gets the new
                    // contents through copyTo, so transposing A again into A_T replaces A_T's
                    // data; otherwise the result is appended.
                    MCMat _tempDT = localMatList.Find((MCMat x) => string.Compare(x.name, newMat.name) == 0);
                    if (_tempDT != null)
                    {
                        newMat.copyTo(_tempDT);          // vorhanden
                    }
                    else
                    {
                        localMatList.Add(newMat);
                    }
                    this.buttonViewTransposed.Visibility = Visibility.Visible;
                    // Rebuilding the combo box makes the new name selectable as a source.
                    updateComboBoxMatrix();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show($"Exception aufgetreten!\r\n\r\n[{exc.Message}]", "Fehler");
            }
        }

        /// <summary>
        /// Runs on a pool thread and touches no controls; it only writes into objPassed, and the
        /// result is handed to the UI thread afterwards.
        /// </summary>
        private void actionWorker(object obj_para)
        {   // Ausgeführt in der Worker-Task
            MCWindowOpMatrixTransposed.MCObjPassed objPassed = (MCWindowOpMatrixTransposed.MCObjPassed)obj_para;
            try
            {
                objPassed.rc = MCMat.transpose(objPassed.mcMat_Passed, objPassed.mcMat_T);
                if (objPassed.rc != MCMat.MCMatError.NO_ERR)
                {
                    objPassed.excStr = "Die Transponierte konnte nicht berechnet werden!";
                }

            }
            catch (Exception e)
            {
                objPassed.excStr = e.Message;
                // Cancellation exceptions are reported as TASK_CANCELED, all others as EXCEPTION,
                // with the message kept in excStr.
                objPassed.rc = MCTask.isOperationCanceledException(e) ? MCMat.MCMatError.TASK_CANCELED : MCMat.MCMatError.EXCEPTION;
            }
            // Reached after both the normal and the exception path; Invoke blocks this thread
            // until showActionWorkerResult has finished.
            this.Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult), objPassed);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) { return; }
                // Only the working copies are cleared; the caller's lists are untouched, and
                // DialogResult is left unset.
                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();
                Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show($"Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [{exc.Message}]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Klick auf Ok:
            try
            {
                if (questionForCancellation()) { return; }
                // The caller's lists receive the local objects themselves, replacing all their
                // previous content.
                pOrgScalarList.Clear(); pOrgMatList.Clear(); pOrgFctList.Clear();
                foreach (var dt in localScalarList) { pOrgScalarList.Add(dt); }
                foreach (var dt in localMatList) { pOrgMatList.Add(dt); }
                foreach (var dt in localFctList) { pOrgFctList.Add(dt); }
                // Clearing the local lists leaves the moved objects reachable only through the
                // caller's lists.
                localScalarList.Clear(); localMatList.Clear(); localFctList.Clear();
                DialogResult = true;
                Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show($"Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [{exc.Message}]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 opens the compiled help file at the keyword index entry for transposing a
                // matrix.
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm",
                    System.Windows.Forms.HelpNavigator.KeywordIndex, "Transponieren einer Matrix");
            }

            if (e.Key == Key.Escape)
            {
                // Escape goes through the Cancel handler, which does not use its event argument,
                // so null is passed.
                buttonCancel_Click(sender, null);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Also runs for the title-bar close and for Close() inside the button handlers;
                // when questionForCancellation returns true, the window stays open.
                if (questionForCancellation()) { e.Cancel = true; }
            }
            catch (Exception exc)
            {
                MessageBox.Show($"Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [{exc.Message}]\r\n", "Exception!", 
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
    }
}
