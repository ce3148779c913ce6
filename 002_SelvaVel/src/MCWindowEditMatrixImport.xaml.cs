/*
 * A WPF dialog that reads a tab-delimited text file into a named matrix and adds it to working
 * copies of the caller's scalar, matrix and function lists. The constructor fills the local lists
 * from the passed ones through getCopy. A load starts a background task running actionWorker,
 * which builds the matrix and hands it back through the Dispatcher to showActionWorkerResult; that
 * method inserts the matrix, or overwrites one of the same name, in localMatList. OK replaces the
 * contents of the caller's lists with the local items, and Cancel discards them. Every button and
 * the Closing handler first call questionForCancellation and stop when it returns true.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SelvaVel
{
    /// <summary>
    /// Interaction logic for MCWindowEditMatrixImport.xaml
    /// </summary>
    public partial class MCWindowEditMatrixImport : Window
    {
        /// <summary>
        /// The caller's lists. Nothing here modifies them until buttonOk_Click clears and refills
        /// them.
        /// </summary>
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;

        /// <summary>
        /// Working lists for the life of the dialog. The background task reads them when evaluating
        /// cells, and the result handler adds to localMatList on the UI thread.
        /// </summary>
        private List<MCScalar> localScalarList;
        private List<MCMat> localMatList;
        private List<MCFct> localFctList;

        /// <summary>
        /// The last import task, or null before the first load. It is handed to
        /// MCTask.questionForCancellation so that other actions can be held back while it runs.
        /// </summary>
        private System.Threading.Tasks.Task actionWorker_Task;
        /// <summary>
        /// Saved so that dialogIsEnabled(true) can restore it after the wait cursor.
        /// </summary>
        private Cursor orgCursor;

        public MCWindowEditMatrixImport(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
        {

            this.InitializeComponent();

            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(iconUri);

            // inits
            this.actionWorker_Task = null;
            this.orgCursor = this.Cursor;

            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;

            // create local lists
            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();

            // init greek control
            textBoxMatrixName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBoxMatrixName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);

            if (pOrgScalarList != null)
            {
                // Items enter the local list through getCopy rather than as the caller's
                // references, and a null source list simply leaves its local list empty.
                foreach (MCScalar sv in pOrgScalarList) { localScalarList.Add(sv.getCopy()); }
            }
            if (pOrgMatList != null)
            {
                foreach (MCMat mv in pOrgMatList) { localMatList.Add(mv.getCopy()); }
            }
            if (pOrgFctList != null)
            {
                foreach (MCFct mv in pOrgFctList) { localFctList.Add(mv.getCopy()); }
            }

            // preselect symbol
            radioButtonSymbol.IsChecked = true;

            // german selected per def.
            this.radioButtonGerman.IsChecked = true;

            // draft always true
            this.checkBoxDraft.IsChecked = true;
            
        }

        private bool validationCheck(MCMat mcMat)
        {
            bool rc = true;
            string errorStr = string.Empty;

            // errorStr is passed by ref and shown to the user whenever the check reports anything
            // other than NONE.
            if (MCExpression.isValidName(mcMat.name, ref errorStr, null, (int)MCOptions.MCForbiddenNames.KEYWORDS) != MCOptions.MCCheckIdentifierError.NONE)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + errorStr, "Fehler");
                rc = false;
            }

            return rc;
        }

        private MCMat getDataItem()
        {
            MCMat mcMatItem = new MCMat();

            // Only the prepared name is set here; actionWorker builds the rows, columns and cells.
            mcMatItem.name = MCExpression.getPreparedNameString(this.textBoxMatrixName.Text);

            return mcMatItem;
        }


        #region BUTTONHANDLER

        private void buttonViewMatrix_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) { return; }

                MCMat tmpMatItem = this.getDataItem();

                // Culture-sensitive, case-sensitive name match. If nothing has been loaded under
                // that name, the click does nothing.
                MCMat listMatItem = localMatList.Find(x => string.Compare(x.name, tmpMatItem.name) == 0);
                if (listMatItem == null) { return; }

                MCWindowDefMatrixData winMatVar = new MCWindowDefMatrixData( localScalarList,
                                                                             localMatList,
                                                                             localFctList,
                                                                             listMatItem);
                winMatVar.ShowDialog();
                winMatVar.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\r\nMessage: [" + ex.Message + "]\r\n",
                                "Exception!",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Exclamation);
            }
        }


        private void dialogIsEnabled(bool isEn)
        {
            this.textBoxMatrixName.IsEnabled = isEn;

            // A wait cursor is shown while the task runs, and the saved cursor comes back
            // afterwards.
            Cursor = isEn ? orgCursor : Cursors.Wait;

            // reset cts, token
            MCTask.resetCtsAndToken();
        }

        private bool questionForCancellation()
        {
            string str = "Angewählter Vorgang nicht möglich! Laden und Berechnung der Daten dauert noch an!\r\n\r\nSoll die Berechnung abgebrochen werden?";

            return MCTask.questionForCancellation(actionWorker_Task, str);
        }

        private void buttonLoad_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) { return; }

                MCMat mcMat_Var = this.getDataItem();

                if (validationCheck(mcMat_Var) == false) { return; }

                OpenFileDialog ofd = new OpenFileDialog();
                // Only .txt files are offered, and the content must be tab-separated.
                ofd.Filter = "Text-Dateien|*.txt";

                if (ofd.ShowDialog() == true)
                {
                    MCObjPassed objPassed = new MCObjPassed();
                    objPassed.mcMat_Passed = mcMat_Var;
                    objPassed.fileName = ofd.FileName;
                    // An undetermined IsChecked counts as unchecked.
                    objPassed.germanChecked = this.radioButtonGerman.IsChecked ?? false;
                    objPassed.draftChecked = this.checkBoxDraft.IsChecked ?? false;

                    dialogIsEnabled(false);

                    // The lambda captures objPassed. The worker fills in rc and the matrix on that
                    // same object, and the result handler reads them.
                    actionWorker_Task = System.Threading.Tasks.Task.Factory.StartNew(() => actionWorker(objPassed), MCTask.cancellationToken);
                }
            }
            catch
            {
                // If setup throws, the controls and cursor are restored before the message is
                // shown.
                dialogIsEnabled(true);
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }

        

        /// <summary>
        /// Lets actionWorker marshal the result handler onto the UI thread through
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);
        private void showActionWorkerResult(MCObjPassed objPassed)
        {
            try
            {
                // Task finished => dialog enabled
                dialogIsEnabled(true);

                MCObjPassed.MCTaskEndReason rc = objPassed.rc;
                MCMat mc_Mat = objPassed.mcMat_Passed;

                // Only a clean run changes localMatList. On errors or cancellation the list stays
                // as it was.
                if (rc == MCObjPassed.MCTaskEndReason.NOERROR)
                {
                    // exists
                    MCMat existM = localMatList.Find(x => string.Compare(x.name, mc_Mat.name) == 0);
                    if (existM == null)
                    {
                        localMatList.Add(mc_Mat);
                    }
                    else
                    {
                        // The existing list entry keeps its position and object, and it receives
                        // the new matrix through copyTo.
                        mc_Mat.copyTo(existM);
                    }
                }
                
                else if (rc == MCObjPassed.MCTaskEndReason.EXCEPTION)
                {
                    MessageBox.Show("Exception aufgetreten!\r\n\nrc = [" + rc.ToString() + "]\r\n[" + objPassed.excStr + "]",
                                    "Fehler");
                }
                else
                {
                    MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n\nrc = [" + rc.ToString() + "]\r\n" + objPassed.excStr,
                                    "Fehler aufgetreten!");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]",
                                "Fehler");
            }
        }

        private void actionWorker(object obj_para)
        {
            MCObjPassed passedObj = (MCObjPassed)obj_para;

            try
            {
                passedObj.rc = MCObjPassed.MCTaskEndReason.UNDEF;
                // The row count is the line count and the column count comes from the first line.
                // For example, "1,5\t2\t3" gives 3 columns. An empty file makes fileLineStr[0]
                // throw, which ends as EXCEPTION.
                string[] fileLineStr = System.IO.File.ReadAllLines(passedObj.fileName);

                char[] delimiter = new char[] { '\t' };
                int rows = fileLineStr.Length, columns = fileLineStr[0].Split(delimiter).Length;

                // From the passed matrix only the name is carried over into the newly sized
                // matrix.
                MCMat mc_Mat = new MCMat(passedObj.mcMat_Passed.name, rows, columns, false);
                MCFct mc_Fct = new MCFct();

                // The new matrix is stored before the loops fill it. On failure it stays partly
                // filled, but the handler uses it only on NOERROR.
                passedObj.mcMat_Passed = mc_Mat;

                for (int row = 0; row < mc_Mat.rows; ++row)
                {
                    string[] elem = fileLineStr[row].Split(delimiter);
                    // Every line must split into the same number of tab fields as the first. The
                    // message reports a 1-based row number.
                    if (elem.Length != mc_Mat.columns)
                    { throw new System.Exception("Anzahl der Spalten nicht konstant! - aufgetreten in Reihe [" + (row + 1).ToString() + "]"); }

                    for (int col = 0; col < mc_Mat.columns; ++col)
                    {
                        if (passedObj.germanChecked)
                        {
                            // Decimal commas become dots first, then semicolons become argument
                            // commas, so "f(1,5;2)" becomes "f(1.5,2)". Doing it in the other
                            // order would turn the new commas into dots as well.
                            mc_Fct.fctStr = elem[col].Replace(',', '.').Replace(';', ',');
                        }
                        else
                        {
                            mc_Fct.fctStr = elem[col];
                        }

                        mc_Mat.m[row, col] = new MCScalar();
                        mc_Mat.m[row, col].str_value = mc_Fct.fctStr;
                        // Each cell first holds its raw text as DRAFT. When draft is checked, the
                        // cells stay this way.
                        mc_Mat.m[row, col].scalarType = MCScalar.MCScalarType.DRAFT;
                    }
                }

                // wenn Draft-Replacement nicht gewählt wird, werden die Berechnungen im Hintergrund durchgeführt => Interemdiate
                if (passedObj.draftChecked == false)
                {
                    // Evaluation sees the local lists, so scalars, matrices and functions defined
                    // or loaded earlier in this dialog can be referenced in cell text.
                    MCExpressionEval mcExprEval = new MCExpressionEval(localScalarList, localMatList, localFctList);

                    for (int row = 0; row < mc_Mat.rows; ++row)
                    {
                        for (int col = 0; col < mc_Mat.columns; ++col)
                        {
                            mc_Fct.fctStr = mc_Mat.m[row, col].str_value;

                            MCSymTab result = mcExprEval.eval(mc_Fct, 0);

                            if (result.id == MCSymTab.MCExprId.MCScalar)
                            {
                                // The evaluated scalar replaces the cell. Its name is cleared and
                                // its source text is put back so the expression stays visible.
                                mc_Mat.m[row, col] = result.mcScalar.getCopy();
                                mc_Mat.m[row, col].name = string.Empty;
                                mc_Mat.m[row, col].str_value = mc_Fct.fctStr;
                                mc_Mat.m[row, col].scalarType = MCScalar.MCScalarType.INTERMEDIATE;
                            }
                            else
                            {
                                // Any cell that does not evaluate to a scalar ends the whole
                                // import as EXCEPTION.
                                throw new System.Exception("Unerwartetes Ergebnis!: id=(" + result.id.ToString() + ")");
                            }
                        }
                    }
                }

                passedObj.rc = MCObjPassed.MCTaskEndReason.NOERROR;
            }
            catch (Exception exc)
            {
                passedObj.excStr = exc.Message;
                // A cancellation recognized by MCTask is reported as CANCELLED_BY_USER instead of
                // EXCEPTION.
                passedObj.rc = MCTask.isOperationCanceledException(exc) ? MCObjPassed.MCTaskEndReason.CANCELLED_BY_USER : MCObjPassed.MCTaskEndReason.EXCEPTION;
            }

            // This blocks the worker until showActionWorkerResult has run on the UI thread, for
            // success and failure alike.
            this.Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult), passedObj);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) { return; }

                // Only the local copies are cleared. The caller's lists stay untouched, and
                // DialogResult is not set.
                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();

                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\r\nMessage: [" + ex.Message + "]\r\n",
                                "Exception!",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Exclamation);
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) { return; }

                // copy list
                pOrgScalarList.Clear();
                pOrgMatList.Clear();
                pOrgFctList.Clear();

                // The local items themselves, not further copies, move into the caller's lists.
                foreach (MCScalar v in localScalarList) { pOrgScalarList.Add(v); }
                foreach (MCMat v in localMatList) { pOrgMatList.Add(v); }
                foreach (MCFct v in localFctList) { pOrgFctList.Add(v); }

                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();

                // set ok
                this.DialogResult = true;

                // Close raises Window_Closing, which asks about a running task once more.
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n",
                                "Exception!",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Exclamation);
            }
        }

        #endregion

        #region WINHANDLER

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Opens the help file's keyword index at the matrix import topic.
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Import Matrizen");
            }
            else if (e.Key == Key.Escape)
            {
                // Escape goes through the Cancel path, including the running-task question. The
                // null event args are not used there.
                this.buttonCancel_Click(sender, null);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Cancelling the close keeps the window open when the user chooses to stop the
                // task.
                if (questionForCancellation()) { e.Cancel = true; }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n",
                                "Exception!",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Exclamation);
            }
        }


        #endregion

        // private type
        private class MCObjPassed
        {
            public MCMat mcMat_Passed;
            public string fileName;
            public bool germanChecked;
            public bool draftChecked;

            public enum MCTaskEndReason
            {
                /// <summary>
                /// Starting value. The worker overwrites it with NOERROR, EXCEPTION or
                /// CANCELLED_BY_USER before handing the object back.
                /// </summary>
                UNDEF = -1,
                NOERROR = 0,
                EXCEPTION,
                CANCELLED_BY_USER
            }
            /// <summary>
            /// Written on the worker thread and read by showActionWorkerResult after
            /// Dispatcher.Invoke.
            /// </summary>
            public MCTaskEndReason rc;
            /// <summary>
            /// Holds the caught exception's message, which the handler appends to its error
            /// dialogs.
            /// </summary>
            public string excStr;

            public MCObjPassed()
            {
                this.mcMat_Passed = null;
                this.germanChecked = false;
                this.draftChecked = false;
                this.rc = MCTaskEndReason.UNDEF;
                this.excStr = string.Empty;
            }
        }
    }
}
