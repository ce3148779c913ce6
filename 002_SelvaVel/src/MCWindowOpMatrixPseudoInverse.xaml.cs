/*
 * Lets the user pick a non-square matrix and compute its pseudoinverse under a new name, working
 * on copies of the caller's scalar, matrix and function lists. The constructor copies each element
 * into local lists, and every edit, definition dialog and stored result touches only those copies;
 * OK then replaces the contents of the caller's lists with them, while Cancel drops them. The
 * action button validates the target name, runs MCVarious.symbolicNumericGegencheck and starts a
 * background task that calls MCMat.pseudoInverse. That task hands its outcome back through
 * Dispatcher.Invoke to showActionWorkerResult, which stores the matrix on the UI thread. The
 * handlers reached from buttons, double-click and closing first call questionForCancellation with
 * the current task and return without acting when it yields true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SelvaVel
{
    /// <summary>
    /// Interaktionslogik für MCWindowOpMatrixPseudoInverse.xaml
    /// </summary>
    public partial class MCWindowOpMatrixPseudoInverse : Window
    {
        /// <summary>
        /// The caller's lists, kept by reference. They are only changed in buttonOk_Click, where
        /// their contents are replaced, so the caller sees changes only after OK.
        /// </summary>
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;
        
        /// <summary>
        /// Working copies built in the constructor. Every lookup, definition dialog, evaluator and
        /// new result in this window uses these, never the caller's lists.
        /// </summary>
        private List<MCScalar> localScalarList;
        private List<MCMat> localMatList;
        private List<MCFct> localFctList;
        /// <summary>
        /// Source matrix found by comboBoxMatrix_SelectionChanged; it is null when the selected
        /// name has no match, and buttonAction_Click then does nothing.
        /// </summary>
        private MCMat mcMat;
        /// <summary>
        /// Null until the first calculation; passed to MCTask.questionForCancellation so each
        /// handler can check the running calculation before acting.
        /// </summary>
        private System.Threading.Tasks.Task actionWorker_Task;
        /// <summary>
        /// Cursor at construction time, restored by dialogIsEnabled(true) after the wait cursor.
        /// </summary>
        private System.Windows.Input.Cursor orgCursor;

        public MCWindowOpMatrixPseudoInverse(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
        {
            InitializeComponent();
            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(iconUri);

            this.actionWorker_Task = null;
            this.orgCursor = this.Cursor;
            // Stays hidden until a computed result has been stored in localMatList, so the button
            // never points at a missing matrix.
            this.buttonViewInverse.Visibility = System.Windows.Visibility.Hidden;
            this.pOrgFctList = pOFL;
            this.pOrgMatList = pOML;
            this.pOrgScalarList = pOSL;

            this.localScalarList = new List<MCScalar>();
            this.localMatList = new List<MCMat>();
            this.localFctList = new List<MCFct>();

            // Each list is copied element by element with getCopy; a null argument simply leaves
            // the matching local list empty.
            if (pOrgScalarList != null)
            {
                foreach (MCScalar work in pOrgScalarList)
                {
                    this.localScalarList.Add(work.getCopy());
                }
            }

            if (pOrgMatList != null )
            {
                foreach (MCMat work in pOrgMatList)
                {
                    this.localMatList.Add(work.getCopy());
                }
            }

            if (pOrgFctList != null )
            {
                foreach (MCFct work in pOrgFctList)
                {
                    this.localFctList.Add(work.getCopy());
                }
            }

            this.textBoxInvName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            this.textBoxInvName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Filling the list and then choosing index 0 raises SelectionChanged, which
                // presets the label and the suggested result name for the first non-square matrix.
                this.updateComboBoxMatrix();
                this.comboBoxMatrix.SelectedIndex = 0; // 0 -> Bereite die erste vor.
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + exc.Message + "]\r\n",
                                               "Exception!",
                                                System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Rebuilds the combo box from localMatList and restores the previous selection and the
        /// result name. Clearing Items drops the selection, and setting SelectedItem again raises
        /// SelectionChanged, which would overwrite textBoxInvName with "&lt;name&gt;_PInv". Saving
        /// mcName first and writing it back keeps a name the user typed. If the old name is no
        /// longer listed, the selection stays empty.
        /// </summary>
        private void updateComboBoxMatrix()
        {
            string mcName = this.textBoxInvName.Text;
            string buffer;

            buffer = (string)(this.comboBoxMatrix.SelectedItem?.ToString());

            this.comboBoxMatrix.Items.Clear();

            // Für die Pseudoinverse eignen sich nur Matrizen, die keine quadratische Matrizen sind.
            foreach (MCMat work in this.localMatList)
            {
                // Square matrices are left out, so after a result is stored it appears here only
                // when it is itself non-square.
                if (!work.isQuadratic())
                {
                    this.comboBoxMatrix.Items.Add(work.name);
                }
            }

            this.comboBoxMatrix.SelectedItem = (string)buffer;
            this.textBoxInvName.Text = mcName;
        }

        private void comboBoxMatrix_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string name;

            try
            {
                if (this.questionForCancellation())
                {
                    return;
                }

                // Opens the definition dialog for the selected name, or for an empty name when
                // nothing is selected. The list is refreshed only on a true dialog result, because
                // only then can localMatList have changed.
                name = this.comboBoxMatrix.SelectedItem?.ToString();
                if (name == null)
                {
                    name = string.Empty;
                }

                var wmdl = new MCWindowDefMatrix(this.localScalarList, this.localMatList, this.localFctList, name);
                bool? result = wmdl.ShowDialog();
                if (result == true)
                {
                    this.updateComboBoxMatrix();
                }
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + exc.Message + "]\r\n",
                                               "Exception!",
                                                System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }

        private void comboBoxMatrix_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string mcName;

            try
            {
                if (this.comboBoxMatrix.SelectedItem == null)
                {
                    return;
                }

                mcName = this.comboBoxMatrix.SelectedItem.ToString();
                // string.Compare without options is case-sensitive, so "A" and "a" are different
                // matrices; Find returns the first match or null.
                this.mcMat = this.localMatList.Find(x => string.Compare(x.name, mcName) == 0);
                if (this.mcMat != null)
                {
                    string lhs = MCExpression.limitedOnEPSL(this.mcMat.name, 4);
                    lhs = lhs.Replace("_", "__");  // '_' ist ein Akzelerator im Label.

                    // Both inverse branches set the same label and the suggested name, e.g.
                    // "M_PInv" for a matrix named M. When neither method returns true, the label
                    // and name are cleared.
                    if (this.mcMat.goesForRightInverse())
                    {
                        this.labelInv.Content = "PseudoInv( " + lhs + " ) =";
                        this.textBoxInvName.Text = this.mcMat.name + "_PInv";
                    }
                    else if (this.mcMat.goesForLeftInverse())
                    {
                        this.labelInv.Content = "PseudoInv( " + lhs + " ) =";
                        this.textBoxInvName.Text = this.mcMat.name + "_PInv";
                    }
                    else
                    {
                        this.labelInv.Content = string.Empty;
                        this.textBoxInvName.Text = string.Empty;
                    }
                }
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + exc.Message + "]\r\n",
                                               "Exception!",
                                                System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Checks only the name of cp against the keyword rule. Any result other than NONE shows
        /// the collected text and returns false.
        /// </summary>
        private bool validationCheck(MCMat cp)
        {
            string names = string.Empty;
            bool ret = true;

            // On failure the text gathered in names is
            // shown.
            if (MCExpression.isValidName(cp.name, ref names,null,(int)MCOptions.MCForbiddenNames.KEYWORDS) != MCOptions.MCCheckIdentifierError.NONE)
            {
                System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + names,
                                               "Fehler");
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Builds an empty matrix that carries only the prepared name from the text box;
        /// buttonAction_Click uses it just to validate that name.
        /// </summary>
        private MCMat getDataItem()
        {
            MCMat work = new MCMat();
            work.name = MCExpression.getPreparedNameString(this.textBoxInvName.Text);
            return work;
        }

        private void buttonViewMatrix_Click(object sender, RoutedEventArgs e)
        {
            string mcName;

            try
            {
                if (this.questionForCancellation())
                {
                    return;
                }

                // Shows the data of the selected source matrix; with no selection or no matching
                // name, nothing happens.
                if (this.comboBoxMatrix.SelectedItem != null)
                {
                    mcName = this.comboBoxMatrix.SelectedItem.ToString();
                    var mcMat = this.localMatList.Find(x => (string.Compare(x.name, mcName) == 0));
                    if (mcMat != null)
                    { 
                        var wmdl = new MCWindowDefMatrixData(this.localScalarList, this.localMatList, this.localFctList, mcMat);
                        wmdl.ShowDialog();
                        wmdl.Dispose();
                    }
                }

            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + exc.Message + "]\r\n",
                                   "Exception!",
                                    System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }

        private void buttonViewInverse_Click(object sender, RoutedEventArgs e)
        {
            String name;

            try
            {
                if (this.questionForCancellation())
                {
                    return;
                }

                // The name is prepared the same way as in getDataItem, so the lookup finds the
                // matrix stored under that prepared name.
                if (this.textBoxInvName.Text.Length > 0)
                {
                    name = MCExpression.getPreparedNameString(this.textBoxInvName.Text);
                    var mcMat = this.localMatList.Find(x => (string.Compare(x.name, name) == 0));
                    if (mcMat != null)
                    {
                        var wmdl = new MCWindowDefMatrixData(this.localScalarList, this.localMatList, this.localFctList, mcMat);
                        wmdl.ShowDialog();
                        wmdl.Dispose();
                    }
                }
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + exc.Message + "]\r\n",
                                               "Exception!",
                                                System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Only the combo box and the symbolic check box are toggled; the other buttons stay
        /// enabled and rely on questionForCancellation. resetCtsAndToken runs on both transitions:
        /// just before a task starts, whose token is passed to StartNew, and again once the result
        /// is shown.
        /// </summary>
        private void dialogIsEnabled(bool isEn)
        {
            this.comboBoxMatrix.IsEnabled = isEn;
            this.checkBoxSymbolic.IsEnabled = isEn;
            this.Cursor = (isEn == true ? this.orgCursor : System.Windows.Input.Cursors.Wait);
            MCTask.resetCtsAndToken();
        }

        /// <summary>
        /// Passes the current task with an empty message text.
        /// </summary>
        private bool questionForCancellation()
        {
            return (MCTask.questionForCancellation(actionWorker_Task, string.Empty));
        }

        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            MCObjPassed wOP;

            try
            {
                if (this.questionForCancellation())
                {
                    return;
                }

                // The selection is read once here, so changing the combo box while the worker runs
                // does not change which matrix it inverts.
                var mcMatIn = this.mcMat;
                var mcMatResult = new MCMat();
                var otl = MCOptions.getMainOptionElement();

                if (mcMatIn == null)
                {
                    return;
                }

                // The name is checked before anything is computed; an invalid name stops the
                // action with the message from validationCheck.
                mcMatResult = this.getDataItem();
                if (this.validationCheck(mcMatResult) == false)
                {
                    return;
                }
                // Wir bereiten die Zielmatrix vor.
                // Allerdings ersetzen wir sie nur ein der Liste, wenn sie
                // schon in der Liste vorhanden ist und sämtliche folgenden
                // Berechnungen erfolgereich ausgeführt werden konnten.
                mcMatResult = new MCMat(mcMatResult.name);
                // Any earlier result may be replaced by this run, so its view button is hidden
                // until the new one is stored.
                this.buttonViewInverse.Visibility = System.Windows.Visibility.Hidden;

                var exprEval = new MCExpressionEval(this.localScalarList, this.localMatList, this.localFctList);
                // When this check returns false, the calculation is not started.
                if ((mcMatIn != null) && (MCVarious.symbolicNumericGegencheck(exprEval, mcMatIn) == false))
                {
                    return;
                }

                // Bundles source, target and mode into one object, because the worker delegate
                // receives a single argument.
                wOP = new MCObjPassed();
                wOP.mcMat_Passed = this.mcMat;
                wOP.mcMat_Inv = mcMatResult;
                wOP.symbolic = (this.checkBoxSymbolic.IsChecked == true ? true : false);

                // The dialog is disabled before the task starts; the catch below enables it again
                // if starting throws.
                dialogIsEnabled(false);
                this.actionWorker_Task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    actionWorker(wOP);
                }, MCTask.cancellationToken); // Für .NET 4.0 und höher hilfreich.
            }
            catch
            {
                this.dialogIsEnabled(true);
                System.Windows.MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }

        // Some gymnastics to allow us to pass several items to the handler delegate.
        class MCObjPassed
        {
            /// <summary>
            /// rc starts as UNDEF and excStr as empty; actionWorker sets rc, and sets excStr on
            /// failure.
            /// </summary>
            public MCMat.MCMatError rc;
            public string excStr;

            public MCMat mcMat_Passed;
            public MCMat mcMat_Inv;
            public bool symbolic;

            public MCObjPassed()
            {
                this.mcMat_Passed = null;
                this.mcMat_Inv = null;
                this.symbolic = false;
                this.rc = MCMat.MCMatError.UNDEF;
                this.excStr = string.Empty;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and does not touch any controls. Its catch does not
        /// rethrow, so it always ends with the Dispatcher.Invoke call, even after an exception or a
        /// cancellation.
        /// </summary>
        void actionWorker(Object obj_para)
        {
            MCObjPassed wOP = (MCObjPassed)obj_para;

            try
            {
                MCMat.MCMatError rt;

                var ep = MCOptions.getMainOptionElement();

                var exprSimplify = (MCExpressionSimplify)null;

                // The simplifier is only created in symbolic mode; in numeric mode null is passed
                // to pseudoInverse and the plausibility check is skipped.
                if (wOP.symbolic == true)
                {
                    exprSimplify = new MCExpressionSimplify(this.localScalarList, this.localMatList, this.localFctList);
                }
                // The result is written into wOP.mcMat_Inv; the returned code decides between
                // success and the error text below.
                rt = MCMat.pseudoInverse(wOP.mcMat_Passed,
                                         wOP.mcMat_Inv,
                                         ep.algInverse,
                                         ep.toleranceForInverseCalculation,
                                         exprSimplify,
                                         0);
                wOP.rc = rt;
                if (rt != MCMat.MCMatError.OK)
                {
                    wOP.excStr = "Die Pseudoinverse konnte nicht berechnet werden!";
                }
                else if (exprSimplify != null)
                {
                    // Die Prüfung macht wenig Sinn ohne den vorher aktiven Expression-Simplifyer.
                    var expr = (MCExpression)exprSimplify;
                    // The simplifier object is cast to MCExpression and used as the expression
                    // context for the plausibility check of the new matrix.
                    var pl = new MCExpressionPlausibility(expr, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);
                    // Die Prüfungen auf Plausibilität laufen auf die neu ermittelte Matrix hinaus,
                    // so dass der erste Parameter in Übereinstimmung ist mit dem zweiten Parameter.
                    pl.checkPlausibility(wOP.mcMat_Inv);
                }
            }
            catch (Exception ex)
            {
                wOP.excStr = ex.Message;
                // A cancellation is reported as OPERATION_CANCELED; any other exception becomes
                // EXCEPTION with its message in excStr.
                wOP.rc = (MCTask.isOperationCanceledException(ex) == true ? MCMat.MCMatError.OPERATION_CANCELED : MCMat.MCMatError.EXCEPTION);
            }

            // Invoke is synchronous, so the worker thread waits until showActionWorkerResult has
            // finished on the UI thread.
            Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult), wOP);
        }

        delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);

        /// <summary>
        /// Runs on the UI thread and enables the dialog again before anything else. On OK, it
        /// checks the result against the local lists, overwrites a same-named matrix through copyTo
        /// or appends the new one, shows the view button and refreshes the combo box. EXCEPTION and
        /// every other code, including OPERATION_CANCELED, show a message, and nothing is stored.
        /// </summary>
        void showActionWorkerResult(MCObjPassed mcObjPassed)
        {
            try
            {
                this.dialogIsEnabled(true);

                var ep = MCOptions.getMainOptionElement();

                var mcIM = mcObjPassed.mcMat_Inv;
                var rt = mcObjPassed.rc;

                if (rt == MCMat.MCMatError.OK)
                {
                    if (MCVarious.validationCheck(this.localScalarList, this.localMatList, this.localFctList, mcIM) == true)
                    {
                        // Vorbelegung mit der Kopie im Orginalzustand.
                        var mcOldMat = this.localMatList.Find(x => (string.Compare(x.name, mcIM.name) == 0));
                        if (mcOldMat != null)
                        {
                            // Copying into the existing object keeps its position in localMatList,
                            // and keeps other references to that object valid.
                            mcIM.copyTo(mcOldMat);
                        }
                        else
                        {
                            this.localMatList.Add(mcIM);
                        }

                        this.buttonViewInverse.Visibility = System.Windows.Visibility.Visible;
                        this.updateComboBoxMatrix();
                    }
                }
                else if (rt == MCMat.MCMatError.EXCEPTION)
                {
                    System.Windows.MessageBox.Show("Exception aufgetreten!\r\n\nrc = ["
                                                 + rt.ToString() + "]"
                                                 + "\r\n" + "[" + mcObjPassed.excStr + "]",
                                                 "Fehler");
                }
                else
                {
                    System.Windows.MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n\nrc = ["
                                                 + rt.ToString() + "]"
                                                 + "\r\n" + mcObjPassed.excStr,
                                                 "Fehler aufgetreten!");
                }
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Exception aufgetreten!\r\n\r\n["
                                               + exc.Message + "]",
                                               "Fehler");
            }
        }

        /// <summary>
        /// The caller's lists stay untouched, and DialogResult is not set, so a caller using
        /// ShowDialog gets a non-true result.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation())
                {
                    return;
                }

                this.localScalarList.Clear();
                this.localMatList.Clear();
                this.localFctList.Clear();
                this.Close();
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + exc.Message + "]\r\n",
                                               "Exception!",
                                                System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// The caller's list objects are kept, and only their contents are replaced by the local
        /// elements themselves, not by new copies. Clearing the local lists afterwards only drops
        /// this window's references, because the elements now live in the caller's lists.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation())
                {
                    return;
                }

                this.pOrgScalarList.Clear();
                this.pOrgMatList.Clear();
                this.pOrgFctList.Clear();

                foreach (var work in this.localScalarList)
                {
                    this.pOrgScalarList.Add(work);
                }

                foreach (var work in this.localMatList)
                {
                    this.pOrgMatList.Add(work);
                }

                foreach (var work in this.localFctList)
                {
                    this.pOrgFctList.Add(work);
                }

                this.localScalarList.Clear();
                this.localMatList.Clear();
                this.localFctList.Clear();
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + exc.Message + "]\r\n",
                                               "Exception!",
                                                System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 opens the help file at the keyword index entry for this dialog.
                System.Windows.Forms.Help.ShowHelp(null,
                                                  "MCAnaHelp.chm",
                                                  System.Windows.Forms.HelpNavigator.KeywordIndex,
                                                  "Pseudoinverse einer Matrix");
            }
            else if (e.Key == Key.Escape)
            {
                // Escape goes through the Cancel handler, so it performs the same cancellation
                // check and discards the local copies the same way.
                this.buttonCancel_Click(sender, null);
            }
        }

        /// <summary>
        /// Closing is vetoed whenever questionForCancellation returns true; this covers the
        /// title-bar close as well as the Close calls in the OK and Cancel handlers.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (this.questionForCancellation())
                {
                    e.Cancel = true;
                    return;
                }
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + exc.Message + "]\r\n",
                                               "Exception!",
                                                System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
    }
}
