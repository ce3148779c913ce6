/*
 * A modal window that works on copies of the caller's scalar, matrix and function lists: the user
 * picks a square matrix, computes its eigenvalues on a background task, and can then compute
 * eigenvectors for all, one or a typed-in eigenvalue. Each click handler checks its inputs on the
 * UI thread, packs them into a transfer object and starts a task that reads the options held in
 * mcEvsParameters. The task hands that object back through Dispatcher.Invoke to a show method,
 * which re-enables the controls and stores valid results in localMatList. The fields mcA and mcEvs
 * carry the last eigenvalue result into the eigenvector step, so eigenvalues must exist before
 * "all" or "one" eigenvector runs. OK replaces the caller's list contents with the local lists;
 * Cancel only clears the local lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace SelvaVel
{
    public partial class MCWindowOpMatrixEigenvalues : Window
    {
        /// <summary>
        /// Holds the options that both workers read. It is built from the main options through
        /// getCopy and handed to both parameter dialogs, so each run in this window uses whatever
        /// those dialogs leave in localOpt.
        /// </summary>
        public class MCEvsParameters
        {
            /// <summary>
            /// Read on the worker thread by actionWorkerEvs and actionWorkerEVecs, never guarded by
            /// a lock.
            /// </summary>
            public MCOptions localOpt;

            /// <summary>
            /// Gives getCopy a target whose localOpt is non-null, which copyTo needs.
            /// </summary>
            public MCEvsParameters()
            {
                localOpt = new MCOptions();
            }

            public MCEvsParameters( MCOptions mcOpt )
            {
                localOpt = mcOpt.getCopy();
            }

            /// <summary>
            /// Builds an empty instance and lets copyTo overwrite its options, so both copy paths
            /// share one routine.
            /// </summary>
            public MCEvsParameters getCopy()
            {
                MCEvsParameters cp = new MCEvsParameters();
                copyTo(cp);

                return cp;
            }
            /// <summary>
            /// Requires cp.localOpt to be non-null; both constructors guarantee that.
            /// </summary>
            public void copyTo(MCEvsParameters cp)
            {
                localOpt.copyTo(cp.localOpt);
            }
        }

        /// <summary>
        /// Transfer object for one eigenvalue run. The click handler fills the inputs, the worker
        /// fills det, rc and excStr, and the show method reads them back on the UI thread.
        /// </summary>
        private class MCObjPassedEvs
        {
            public MCMat mcMatA;
            public MCMat mcMatH1;
            public MCMat mcMatH2;
            public MCMat mcMatEvs;
            /// <summary>
            /// Set only when the run succeeds, as the product of the eigenvalues; otherwise it
            /// stays null and the determinant label is left empty.
            /// </summary>
            public MCScalar det;
            public MCMat.MCMatEigenvalueAlg mcAlg;
            /// <summary>
            /// Starts as UNDEF; the worker overwrites it on both the success and the exception
            /// path.
            /// </summary>
            public MCMat.MCMatError rc;
            /// <summary>
            /// Any non-empty text makes the show method display a message, even when rc is neither
            /// CANCELLED_BY_USER nor EXCEPTION.
            /// </summary>
            public string excStr;

            public MCObjPassedEvs()
            {
                mcMatA = null;
                mcMatH1 = null;
                mcMatH2 = null;
                mcMatEvs = null;
                det = null;
                mcAlg = MCMat.MCMatEigenvalueAlg.UNDEF;
                rc = MCMat.MCMatError.UNDEF;
                excStr = string.Empty;
            }
        }

        /// <summary>
        /// Transfer object for one eigenvector run, filled by buttonActionEVecs_Click and completed
        /// by actionWorkerEVecs.
        /// </summary>
        private class MCObjPassedEVecs
        {
            public MCMat mcMatA;
            public MCMat mcMatEvs;
            public MCMat mcMatEvectors;
            /// <summary>
            /// Selection code read by the worker: -1 means nothing selected and aborts; -2 means
            /// all eigenvalues, skipping near-duplicates; -3 means one typed-in value stored as a
            /// 1x1 matrix; 0 or more is a row index into mcMatEvs, and every other row is skipped.
            /// </summary>
            public int EvsIndex;
            /// <summary>
            /// When true, the worker calls alterGanzzahlWithTolerance on each eigenvalue before
            /// computing its vectors.
            /// </summary>
            public bool isGanzzahlChecked;
            public MCMat.MCMatEigenvectorAlg mcAlg;
            public MCMat.MCMatError rc;
            public string excStr;

            public MCObjPassedEVecs()
            {
                mcMatA = null;
                mcMatEvs = null;
                mcMatEvectors = null;
                EvsIndex = -1;
                isGanzzahlChecked = true;
                mcAlg = MCMat.MCMatEigenvectorAlg.UNDEF;
                rc = MCMat.MCMatError.UNDEF;
                excStr = string.Empty;
            }
        }

        /// <summary>
        /// Used with Dispatcher.Invoke so that the result methods run on the UI thread, which owns
        /// the controls they change.
        /// </summary>
        private delegate void showActionWorkerResultDelegateEvs(MCObjPassedEvs objPassed);
        private delegate void showActionWorkerResultDelegateEVecs(MCObjPassedEVecs objPassed);

        /// <summary>
        /// The caller's lists. They are written only in buttonOk_Click, which replaces their
        /// contents.
        /// </summary>
        List<MCScalar> pOrgScalarList;
        List<MCMat> pOrgMatList;
        List<MCFct> pOrgFctList;

        /// <summary>
        /// Working lists filled with getCopy results of the caller's entries. All sub-dialogs, both
        /// workers and the result handling use these lists.
        /// </summary>
        List<MCScalar> localScalarList;
        List<MCMat> localMatList;
        List<MCFct> localFctList;

        /// <summary>
        /// mcA is the matrix the current eigenvalues belong to, and mcEvs is the entry in
        /// localMatList that holds them. The eigenvector step refuses to run when they are missing,
        /// unless a specific λ is typed in.
        /// </summary>
        MCMat mcA;
        MCMat mcEvs;
        MCEvsParameters mcEvsParameters;
        /// <summary>
        /// Null until the first run. questionForCancellation passes both fields to MCTask, so the
        /// handlers can stop while a task is active.
        /// </summary>
        Task actionWorkerEvs_Task;
        Task actionWorkerEVecs_Task;

        /// <summary>
        /// Saved so that dialogIsEnabled(true) can restore the cursor after the wait cursor.
        /// </summary>
        Cursor orgCursor;

        /// <summary>
        /// Takes the caller's three lists, copies their entries into the local lists, and sets up
        /// the name boxes and radio buttons. A null list is tolerated during the copy.
        /// </summary>
        public MCWindowOpMatrixEigenvalues(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
        {
            InitializeComponent();

            Uri uri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(uri);

            actionWorkerEvs_Task = null;
            actionWorkerEVecs_Task = null;

            orgCursor = this.Cursor;

            // The result viewers stay hidden until a run has stored a valid result under its name.
            buttonViewMatrixEvs.Visibility  = Visibility.Hidden;
            buttonViewMatrixEVecs.Visibility = Visibility.Hidden;

            MCOptions mcOpt = MCOptions.getMainOptionElement();

            mcA = null;
            mcEvs = null;
            // The options are taken from the main options element once, here, so later changes
            // made through the parameter dialogs apply to this window.
            mcEvsParameters = new MCEvsParameters(mcOpt);

            pOrgFctList = pOFL;
            pOrgMatList = pOML;
            pOrgScalarList = pOSL;

            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();

            // Each entry is copied with getCopy. A null caller list simply leaves the matching
            // local list empty.
            if (pOrgScalarList != null)
            foreach (MCScalar s in pOrgScalarList)
            {
                localScalarList.Add(s.getCopy());
            }
            if (pOrgMatList != null)
            foreach (MCMat m in pOrgMatList)
            {
                localMatList.Add(m.getCopy());
            }
            if (pOrgFctList != null)
            foreach (MCFct f in pOrgFctList)
            {
                localFctList.Add(f.getCopy());
            }

            textBoxEvs_Name.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxEvs_Name.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            // Default result names. They still go through getPreparedNameString and
            // validationCheck before use.
            textBoxEvs_Name.Text = "λ";

            textBoxEVecs_Name.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxEVecs_Name.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBoxEVecs_Name.Text = "xe";

            textBoxLambdaSpecific.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxLambdaSpecific.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            labelEvs.Content = "Eigenwerte [ λ ] =";
            radioButtonLambda.Content = "λ = ";
            radioButtonAll.Content = "allen λ's";
            radioButtonSpecific.Content = "λ = ";
            // With "all" selected, the eigenvector run sends EvsIndex -2.
            radioButtonAll.IsChecked = true;

            checkBoxGanzZahl.IsChecked = true;
        }

        /// <summary>
        /// Fills the method lists and selects the first matrix once the window's controls exist.
        /// Any exception is reported instead of failing the load.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                updateComboBoxMatrix();

                // buttonActionEvs_Click casts SelectedIndex straight to MCMat.MCMatEigenvalueAlg,
                // so the order of these items must match that enum's numbering.
                comboBoxSolvingMethod.Items.Add("QR-Algorithmus");
                comboBoxSolvingMethod.Items.Add("Polynom-Nullstellen-Berechnung");
             
                comboBoxSolvingMethod.SelectedIndex = 1;

                // Likewise cast to MCMat.MCMatEigenvectorAlg in buttonActionEVecs_Click, so the
                // item order is tied to that enum.
                comboBoxEVecsMethod.Items.Add("Methode GJP mit Wertevorgabe");
                comboBoxEVecsMethod.Items.Add("Methode mit Pseudoinversen");

                comboBoxEVecsMethod.SelectedIndex = 1;

                comboBoxMatrixA.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Rebuilds the matrix list from localMatList and lists only matrices for which isQuadratic
        /// is true. The previous selection is saved by name first, because Clear drops it, and is
        /// set again afterwards.
        /// </summary>
        private void updateComboBoxMatrix()
        {
            string selectItem = (comboBoxMatrixA.SelectedItem != null) ? comboBoxMatrixA.SelectedItem.ToString() : string.Empty;

            comboBoxMatrixA.Items.Clear();
            foreach (MCMat m in localMatList)
            {
                if (!m.isQuadratic())
                    continue;

                comboBoxMatrixA.Items.Add(m.name); 
            }
            comboBoxMatrixA.SelectedItem = selectItem;
        }

        /// <summary>
        /// Lists each eigenvalue in column 0 of mcEvs as display text, one entry per row. The old
        /// index is kept; -1 becomes 0. When mcEvs is null, the list is left empty.
        /// </summary>
        private void updateComboBoxLambda()
        {
            int selectedIndex = comboBoxLambda.SelectedIndex;

            comboBoxLambda.Items.Clear();
            if (mcEvs == null)
                return;

            for (int i = 0; i < mcEvs.rows; i++)
            {
                comboBoxLambda.Items.Add(mcEvs.m[i, 0].getValueAsStringToShow()); 
            }

            comboBoxLambda.SelectedIndex = Math.Max(selectedIndex, 0);
        }

        /// <summary>
        /// Opens the matrix definition dialog on the local lists for the selected name. A true
        /// dialog result refreshes the list, since matrices may have been added or changed in
        /// squareness.
        /// </summary>
        private void comboBoxMatrixA_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

                string name = (comboBoxMatrixA.SelectedItem != null) ? comboBoxMatrixA.SelectedItem.ToString() : string.Empty;

                MCWindowDefMatrix winDefMatrix = new MCWindowDefMatrix(localScalarList, localMatList, localFctList, name);
                if (winDefMatrix.ShowDialog() == true)
                {
                    updateComboBoxMatrix();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Keeps the determinant label's caption in step with the selected matrix name.
        /// </summary>
        private void comboBoxMatrixA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBoxMatrixA.SelectedItem == null)
                    labelDet.Content = "Det()";
                else
                    labelDet.Content = "Det(" + comboBoxMatrixA.SelectedItem.ToString().Replace("_", "__") + ")=";
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Returns true only when MCExpression.isValidName reports NONE. Otherwise rc_str receives
        /// that call's message text, which callers collect into their error summary.
        /// </summary>
        private bool validationCheck(string name, ref string rc_str)
        {
            bool ok = true;

            if (MCExpression.isValidName(name, ref rc_str, null) != MCOptions.MCCheckIdentifierError.NONE)
                ok = false;

            return ok;
        }

        /// <summary>
        /// Shared handler for the three view buttons. The sender picks where the name comes from:
        /// the matrix combo box or one of the two result name boxes, after getPreparedNameString.
        /// </summary>
        private void buttonViewMatrix_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

                string name;

                if ((Button)sender == buttonViewMatrixA)
                    name = (comboBoxMatrixA.SelectedItem != null) ? comboBoxMatrixA.SelectedItem.ToString() : string.Empty;
                else if ((Button)sender == buttonViewMatrixEvs)
                    name = MCExpression.getPreparedNameString(textBoxEvs_Name.Text);
                else if ((Button)sender == buttonViewMatrixEVecs)
                    name = MCExpression.getPreparedNameString(textBoxEVecs_Name.Text);
                else
                    name = string.Empty;

                // An empty name, or a name with no case-sensitive match in localMatList, does
                // nothing and shows no message.
                if (name.Length > 0)
                {
                    MCMat m = localMatList.Find(x => 0 == string.Compare(x.name, name));
                    if (m != null)
                    {
                        MCWindowDefMatrixData winDefMatrixData = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, m);
                        winDefMatrixData.ShowDialog();
                        // The data dialog is disposed right after it closes, because each click
                        // creates a new one.
                        winDefMatrixData.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        private void buttonParametersEvs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

                // The dialog receives the shared mcEvsParameters instance itself, not a copy, so
                // anything it writes into localOpt reaches the next worker run.
                MCWindowOpMatrixEigenvaluesNumParams win = new MCWindowOpMatrixEigenvaluesNumParams(mcEvsParameters);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        private void buttonParametersEVecs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

                // Same shared instance as the eigenvalue parameters, so both dialogs work on one
                // set of options.
                MCWindowOpMatrixEigenvectorNumParams win = new MCWindowOpMatrixEigenvectorNumParams(mcEvsParameters);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Locks the four combo boxes and shows the wait cursor while a worker runs, and undoes
        /// both afterwards. Buttons stay enabled, which is why every button handler first calls
        /// questionForCancellation.
        /// </summary>
        private void dialogIsEnabled(bool isEn)
        {
            comboBoxMatrixA.IsEnabled = isEn;
            comboBoxSolvingMethod.IsEnabled = isEn;
            comboBoxLambda.IsEnabled = isEn;
            comboBoxEVecsMethod.IsEnabled = isEn;
            Cursor = (isEn) ? orgCursor : Cursors.Wait;

            // Runs on both disable and enable. The click handlers call this before
            // Task.Factory.StartNew reads MCTask.cancellationToken, so each task starts with the
            // token produced here.
            MCTask.resetCtsAndToken();
        }

        private bool questionForCancellation()
        {
            // Returns true when MCTask.questionForCancellation returns true for either task.
            // Through short-circuiting, the eigenvector task is not consulted once the eigenvalue
            // task gives true.
            return (MCTask.questionForCancellation(actionWorkerEvs_Task) || MCTask.questionForCancellation(actionWorkerEVecs_Task));
        }

        /// <summary>
        /// Checks the selected matrix and the result name, then starts the eigenvalue worker.
        /// Nothing from a previous run is cleared until every input check has passed.
        /// </summary>
        private void buttonActionEvs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

                string helpStr = string.Empty;
                string winStr = string.Empty;
                string name;
                MCMat mcMatA = null;

                MCMat mcMatH1 = null;
                MCMat mcMatH2 = null;
                MCMat mcMatEvs = null;

                name = (comboBoxMatrixA.SelectedItem != null) ? comboBoxMatrixA.SelectedItem.ToString() : string.Empty;
                // Both names are checked before anything is reported, and each error is appended
                // to winStr, so one message box lists all problems.
                if (validationCheck(name, ref helpStr))
                {
                    mcMatA = localMatList.Find(x => 0 == string.Compare(x.name, name));
                }
                else
                    winStr = winStr + "\r\nIn der Matrix-Auswahl: " + helpStr;

                name = MCExpression.getPreparedNameString(textBoxEvs_Name.Text);
                if (validationCheck(name, ref helpStr))
                    mcMatEvs = new MCMat(name);
                else
                    winStr = winStr + "\r\nIn dem Bezeichner der Ergebnis-Eigenwerte: " + helpStr;

                if (winStr.Length > 0)
                {
                    MessageBox.Show("Prüfen Sie Ihre Eingaben auf Vollständigkeit!:\r\n" + winStr, "Fehler!");

                    return;
                }

                // Old results are hidden before the run so that the determinant and the view
                // buttons never show values from an earlier matrix.
                labelDetValue.Content = string.Empty;

                buttonViewMatrixEvs.Visibility = Visibility.Hidden;
                buttonViewMatrixEVecs.Visibility = Visibility.Hidden;

                MCExpressionEval mcEval = new MCExpressionEval(localScalarList, localMatList, localFctList);
                // When MCVarious.symbolicNumericGegencheck returns false for mcMatA, the handler
                // returns before mcA, mcEvs or the controls' enabled state change.
                if (mcMatA != null && !MCVarious.symbolicNumericGegencheck(mcEval, mcMatA))
                    return;

                MCObjPassedEvs objPassed = new MCObjPassedEvs();
                objPassed.mcMatA = mcMatA;

                objPassed.mcMatH1 = mcMatH1;
                objPassed.mcMatH2 = mcMatH2;
                objPassed.mcMatEvs = mcMatEvs;
                // Relies on the item order set up in Window_Loaded matching MCMatEigenvalueAlg.
                objPassed.mcAlg = (MCMat.MCMatEigenvalueAlg)comboBoxSolvingMethod.SelectedIndex;

                // Old eigenvalues are dropped before the run. A failed run then leaves none for
                // the eigenvector step, which checks mcEvs for null. mcA records which matrix the
                // eigenvalues belong to; it changes only here, together with mcEvs, so an input
                // error above keeps the old pair.
                mcA = mcMatA;
                mcEvs = null;

                // Disabling first also resets the cancellation token, which StartNew reads on the
                // next line.
                dialogIsEnabled(false);

                actionWorkerEvs_Task = Task.Factory.StartNew(() => { actionWorkerEvs(objPassed); }, MCTask.cancellationToken);
            }
            catch
            {
                // Any failure while preparing or starting the task re-enables the controls, so the
                // window is not left locked with the wait cursor.
                dialogIsEnabled(true);
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }

        /// <summary>
        /// Runs on the UI thread after each eigenvalue run. It re-enables the controls before
        /// anything else, so they are usable even if later steps throw.
        /// </summary>
        private void showActionWorkerResultEvs(MCObjPassedEvs mcObjPassed)
        {
            try
            {
                dialogIsEnabled(true);
             
                MCScalar mcDet = mcObjPassed.det;
                MCMat mcMatA = mcObjPassed.mcMatA;
                MCMat mcMatH1 = mcObjPassed.mcMatH1;
                MCMat mcMatH2 = mcObjPassed.mcMatH2;
                MCMat mcMatEvs = mcObjPassed.mcMatEvs;
                MCMat.MCMatError rc = mcObjPassed.rc;

                // Helper matrices are added only when no matrix of the same name exists, so an
                // existing entry is never replaced by them.
                if (mcMatH1 != null)
                {
                    if (localMatList.Find(x => 0 == string.Compare(x.name, mcMatH1.name)) == null)
                        localMatList.Add(mcMatH1);
                }
                if (mcMatH2 != null)
                {
                    if (localMatList.Find(x => 0 == string.Compare(x.name, mcMatH2.name)) == null)
                        localMatList.Add(mcMatH2);
                }

                // Cancellation, exceptions and other error texts are reported in that order of
                // priority, and at most one message is shown.
                if (rc == MCMat.MCMatError.CANCELLED_BY_USER)
                {
                    MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n\nrc = [" + rc.ToString() + "]\r\n" + mcObjPassed.excStr,
                                    "Fehler aufgetreten!");
                }
                else if (rc == MCMat.MCMatError.EXCEPTION)
                {
                    MessageBox.Show("Exception aufgetreten!\r\n\nrc = [" + rc.ToString() + "]\r\n[" + mcObjPassed.excStr + "]",
                                    "Fehler");
                }
                else if (mcObjPassed.excStr.Length > 0)
                {
                    MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n\nrc = [" + rc.ToString() + "]\r\n" + mcObjPassed.excStr,
                                    "Fehler aufgetreten!");
                }

                if (rc == MCMat.MCMatError.OK)
                { 
                    // A result accepted by MCVarious.validationCheck overwrites a same-named
                    // matrix in place through copyTo, so the list entry keeps its identity, and
                    // mcEvs then points to that entry.
                    if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, mcMatEvs))
                    {
                        MCMat m = localMatList.Find(x => 0 == string.Compare(x.name, mcMatEvs.name));
                        if (m != null)
                        {
                            mcMatEvs.copyTo(m);
                            mcEvs = m;
                        }
                        else
                        {
                            localMatList.Add(mcMatEvs);
                            mcEvs = mcMatEvs;
                        }
                        buttonViewMatrixEvs.Visibility = Visibility.Visible;
                    }
                    // If validation rejected the result, mcEvs is still the null set by the click
                    // handler, so the λ list comes out empty even though rc is OK.
                    updateComboBoxLambda();
                    comboBoxLambda.SelectedIndex = 0;
                    labelDetValue.Content = (mcDet != null) ? mcDet.getValueAsStringToShow() : string.Empty;
                }
                else
                {
                    // On any failure the λ list is emptied. mcEvs is already null, so the
                    // eigenvector step cannot use values from an earlier run.
                    comboBoxLambda.Items.Clear();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
            return;
        }

        /// <summary>
        /// Runs on a pool thread. It evaluates the selected matrix, runs the chosen eigenvalue
        /// method, derives the determinant on success, and always hands the transfer object back to
        /// the UI thread.
        /// </summary>
        private void actionWorkerEvs(object obj_para)
        {
            MCObjPassedEvs objPassed = (MCObjPassedEvs)obj_para;
            string excStr = string.Empty;

            try
            {
                MCOptions mcOpt = mcEvsParameters.localOpt;
                MCMat mcMatA = objPassed.mcMatA;
                MCMat mcMatH1 = objPassed.mcMatH1;
                MCMat mcMatH2 = objPassed.mcMatH2;
                MCMat mcMatEvs = objPassed.mcMatEvs;
                MCMat.MCMatEigenvalueAlg mcAlg = objPassed.mcAlg;
                MCMat.MCMatError rc = MCMat.MCMatError.UNDEF;

                // A fresh evaluator over the local lists turns the matrix's entries into numbers.
                // mcMatA is the same object as the entry in localMatList, so getNumericValuesFrom
                // acts on that entry.
                MCExpressionEval mcEval = new MCExpressionEval(localScalarList, localMatList, localFctList);
                MCSymTab mcSymTab;
                mcSymTab = mcEval.eval(mcMatA);

                mcMatA.getNumericValuesFrom(mcSymTab.mcMat);

                // If mcAlg matches neither branch, rc stays UNDEF and the failure text below is
                // produced.
                if (mcAlg == MCMat.MCMatEigenvalueAlg.QR_ALG)
                {
                    rc = MCMat.calc_Eigenvalues_QRMethod(mcMatA,
                                          mcMatH1, mcMatH2, mcMatEvs,
                                          mcOpt.toleranceForQREigenvalues,
                                          mcOpt.qrSteps, mcOpt.qrDeltaPercentage);
                }
                else if (mcAlg == MCMat.MCMatEigenvalueAlg.POLYNOM)
                {
                    MCPolynom.MCZeroDetectionParameters zeroDetParm = new MCPolynom.MCZeroDetectionParameters();
                    zeroDetParm.getParamsForEvsCalculation(mcOpt);

                    rc = MCMat.calc_Eigenvalues_PolynomMethod(mcMatA, mcMatEvs, zeroDetParm);
                }
                // A failure is described in excStr. ERROR_RESULT_APPARENTLY_FALSE replaces the
                // general sentence, while the other two codes append a hint to it.
                if (rc != MCMat.MCMatError.OK)
                {
                    excStr = "\r\nDie Eigenwerte konnten nicht berechnet werden!\r\n";
                    if (rc == MCMat.MCMatError.ERROR_ILL_CONDITIONED)
                        excStr = excStr + "\r\nEventuell bringt eine höhere Anzahl von Schritten Abhilfe!";
                    else if (rc == MCMat.MCMatError.ERROR_RESULT_APPARENTLY_FALSE)
                        excStr = "Die berechneten Eigenwerte sind anscheinend unbrauchbar und weichen zu sehr von einem vermeintlich richtigen Ergebnis ab!\r\nSie konnten nicht zuverlässig richtig berechnet werden!";
                    else if (rc == MCMat.MCMatError.ERROR_NOT_CONVERGENT_YET)
                        excStr = excStr + "\r\nEventuell schafft eine großzügigere (Zero-)Toleranz für die Eigenwert-Berechnung Abhilfe, einstellbar im Dialog \"Datei\"->\"Einstellungen\"->\"Parameter Eigenwerte...\" oder temporär hier im Dialog unter \"Parameter...\".\r\n";
                }
                else
                {
                    // The determinant is taken as the product of the eigenvalues, starting from
                    // 1.0. Eigenvalues 2, 3 and 4 give 1·2·3·4 = 24.
                    MCScalar det = new MCScalar(1.0);
                    for (int i = 0; i < mcMatEvs.rows; i++)
                    {
                        det = det * mcMatEvs.m[i, 0];
                    }
                    objPassed.det = det;
                }

                objPassed.rc = rc;
                objPassed.excStr = excStr;
            }
            catch (Exception exc)
            {
                objPassed.excStr = exc.Message;
                // Cancellation is told apart from other exceptions so that the show method can
                // choose the matching message.
                objPassed.rc = (MCTask.isOperationCanceledException(exc)) ? MCMat.MCMatError.CANCELLED_BY_USER : MCMat.MCMatError.EXCEPTION;
            }

            // Reached after both the try and the catch path, so the UI is re-enabled after every
            // run. Invoke waits until the UI method has finished.
            Dispatcher.Invoke(new showActionWorkerResultDelegateEvs(showActionWorkerResultEvs), objPassed);
        }

        /// <summary>
        /// Checks that eigenvalues exist and belong to the selected matrix, or reads a typed-in λ,
        /// then starts the eigenvector worker.
        /// </summary>
        private void buttonActionEVecs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

                string helpStr = string.Empty;
                string winStr = string.Empty;
                string name;

                MCMat mcMatA = null;
                MCMat mcMatEvectors = null;

                // These two checks are skipped for a specific λ, which needs no earlier eigenvalue
                // run. mcA alone being set means the last eigenvalue run did not deliver a valid
                // result.
                if (mcA == null && radioButtonSpecific.IsChecked == false)
                {
                    System.Windows.MessageBox.Show("Es wurden noch keine Eigenwerte berechnet!", "Fehler");
                    return;
                }

                if (mcEvs == null && radioButtonSpecific.IsChecked == false)
                {
                    System.Windows.MessageBox.Show("Es liegen aktuell keine Eigenwerte vor!", "Fehler");
                    return;
                }

                name = (comboBoxMatrixA.SelectedItem != null) ? comboBoxMatrixA.SelectedItem.ToString() : string.Empty;
                if (validationCheck(name, ref helpStr))
                {
                    mcMatA = localMatList.Find(x => 0 == string.Compare(x.name, name));
                    // The matrix is compared by name with the one the eigenvalues came from. With
                    // eigenvalues from A and matrix B selected, the run is refused; this also
                    // holds for a specific λ once mcA is set.
                    if (mcA != null && string.Compare(name, mcA.name) != 0)
                    {
                        System.Windows.MessageBox.Show("Prüfen Sie die Auswahl der Matrix!\r\n\r\nDie aktuell vorliegenden Eigenwerte wurden vorher von der Matrix [" + mcA.name + "] berechnet.", "Fehler");
                        return;
                    }
                       
                }
                else
                    winStr = winStr + "\r\nIn dem Bezeichner der ausgewählten Matrix: " + helpStr;
                
                name = MCExpression.getPreparedNameString(textBoxEVecs_Name.Text);
                if (validationCheck(name, ref helpStr))
                    mcMatEvectors = new MCMat(name);
                else
                    winStr = winStr + "\r\nIn dem Bezeichner des Ergebnis-Eigenvektors: " + helpStr;

                if (winStr.Length > 0)
                {
                    MessageBox.Show("Prüfen Sie Ihre Eingaben auf Vollständigkeit!\r\n" + winStr, "Fehler!");

                    return;
                }
                // A valid name that matches no entry in localMatList ends up here, because
                // validationCheck only tests the syntax of the name.
                if (mcMatA == null)
                {
                    MessageBox.Show("Prüfen Sie Ihre Eingaben auf Vollständigkeit!\r\nDie ausgewählte Matrix konnte nicht gefunden werden!", "Fehler");
                    return;
                }

                MCObjPassedEVecs objPassed = new MCObjPassedEVecs();
                objPassed.mcMatA = mcMatA;

                // The worker receives mcEvs.getCopy() rather than the stored eigenvalue matrix
                // itself.
                if (radioButtonSpecific.IsChecked == false)
                    objPassed.mcMatEvs = mcEvs.getCopy();
                else if (radioButtonSpecific.IsChecked == true)
                {
                    // A typed-in λ becomes a 1x1 eigenvalue matrix. The text is evaluated with the
                    // local lists, so it may refer to defined scalars; a non-scalar result aborts
                    // the run before any task starts.
                    objPassed.mcMatEvs = new MCMat("Evs", 1, 1);
                    MCMat.emptyFill(objPassed.mcMatEvs);

                    MCExpressionEval mcEval = new MCExpressionEval(localScalarList, localMatList, localFctList);
                    MCSymTab mcSymTab = mcEval.eval(MCExpression.prepareForProcessing(textBoxLambdaSpecific.Text));
                    if (mcSymTab.isScalar() == true)
                        objPassed.mcMatEvs.m[0, 0] = mcSymTab.mcScalar;
                    else
                    {
                        System.Windows.MessageBox.Show("Prüfen Sie Ihre Eingaben!\r\nDer eingegebene Eigenwert wurde nicht als Skalar erkannt!", "Fehler");
                        return;
                    }
                }      
                objPassed.mcMatEvectors = mcMatEvectors;
                objPassed.mcAlg = (MCMat.MCMatEigenvectorAlg)comboBoxEVecsMethod.SelectedIndex;

                // Encodes the radio choice for the worker. With "one λ" selected but an empty λ
                // list, SelectedIndex is -1, which is caught just below.
                objPassed.EvsIndex = -1;
                if(radioButtonAll.IsChecked == true)
                    objPassed.EvsIndex = -2;
                else if(radioButtonLambda.IsChecked == true)
                    objPassed.EvsIndex = comboBoxLambda.SelectedIndex;
                else if(radioButtonSpecific.IsChecked == true)
                    objPassed.EvsIndex = -3;

                if (objPassed.EvsIndex == -1)
                {
                    System.Windows.MessageBox.Show("Prüfen Sie Ihre Eingaben auf Vollständigkeit!\r\n\r\nEs ist kein Eigenwert für die Eigenvektor-Berechnung ausgewählt!\r\n", "Fehler");
                    return;
                }

                // Compares with true because IsChecked is a nullable bool; null counts as
                // unchecked.
                objPassed.isGanzzahlChecked = checkBoxGanzZahl.IsChecked == true;

                buttonViewMatrixEVecs.Visibility = Visibility.Hidden; 

                dialogIsEnabled(false);
                // The controls are disabled and the token reset before the task reads
                // MCTask.cancellationToken.
                actionWorkerEVecs_Task = Task.Factory.StartNew(() => { actionWorkerEVecs(objPassed); }, MCTask.cancellationToken);
            }
            catch (Exception ex)
            {
                dialogIsEnabled(true);
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!\r\n\r\nMeldung: [" + ex.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// Runs on the UI thread after each eigenvector run. It reports errors like the eigenvalue
        /// path but leaves mcA and mcEvs untouched.
        /// </summary>
        private void showActionWorkerResultEVecs(MCObjPassedEVecs mcObjPassed)
        {
            try
            {
                dialogIsEnabled(true);

                MCMat mcMatA = mcObjPassed.mcMatA;
                MCMat mcMatEvectors = mcObjPassed.mcMatEvectors;
                MCMat.MCMatError rc = mcObjPassed.rc;

                if (rc == MCMat.MCMatError.CANCELLED_BY_USER)
                {
                    MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n\nrc = [" + rc.ToString() + "]\r\n" + mcObjPassed.excStr,
                                    "Fehler aufgetreten!");
                }
                else if (rc == MCMat.MCMatError.EXCEPTION)
                {
                    MessageBox.Show("Exception aufgetreten!\r\n\nrc = [" + rc.ToString() + "]\r\n[" + mcObjPassed.excStr + "]",
                                    "Fehler");
                }
                else if (mcObjPassed.excStr.Length > 0)
                {
                    MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n\nrc = [" + rc.ToString() + "]\r\n" + mcObjPassed.excStr,
                                    "Fehler aufgetreten!");
                }

                if (rc == MCMat.MCMatError.OK)
                {
                    // An accepted result overwrites a same-named matrix in place through copyTo,
                    // or else is added as a new entry, and only then becomes viewable.
                    if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, mcMatEvectors))
                    {
                        MCMat m = localMatList.Find(x => 0 == string.Compare(x.name, mcMatEvectors.name));
                        if (m != null)
                        {
                            mcMatEvectors.copyTo(m);
                        }
                        else
                        {
                            localMatList.Add(mcMatEvectors);
                        }
                        buttonViewMatrixEVecs.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// Runs on a pool thread. It evaluates the matrix, computes vectors for each selected
        /// eigenvalue, keeps only non-null, linearly independent ones, and packs them as columns of
        /// the result.
        /// </summary>
        private void actionWorkerEVecs(object obj_para)
        {
            MCObjPassedEVecs objPassed = (MCObjPassedEVecs)obj_para;
            string excStr = string.Empty;

            try
            {
                MCOptions mcOpt = mcEvsParameters.localOpt;
                MCMat mcMatA = objPassed.mcMatA;
                MCMat mcMatEvs = objPassed.mcMatEvs;
                MCMat mcMatEvectors = objPassed.mcMatEvectors;
                MCMat.MCMatEigenvectorAlg mcAlg = objPassed.mcAlg;
                MCMat.MCMatError rc = MCMat.MCMatError.UNDEF;

                MCExpressionEval mcEval = new MCExpressionEval(localScalarList, localMatList, localFctList);
                MCSymTab mcSymTab;
                mcSymTab = mcEval.eval(mcMatA);

                mcMatA.getNumericValuesFrom(mcSymTab.mcMat);

                if (mcMatEvectors != null)
                {
                    MCMat.emptyFill(mcMatEvectors);

                    // One list gathers vectors across all eigenvalues, so each new vector is
                    // tested for independence against everything kept so far, not only against
                    // vectors of the same λ.
                    List<MCMat> resultVectorList = new List<MCMat>();
                    MCMat helpMat = new MCMat("eVector");

                    for (int i = 0; i < mcMatEvs.rows; i++)
                    {
                        bool isInList;
                        // Aborts with UNDEF and a message when no selection code was set.
                        if (objPassed.EvsIndex == -1)
                        {
                            rc = MCMat.MCMatError.UNDEF;
                            excStr = "Es ist kein Eigenwert für die Eigenvektor-Berechnung ausgewählt!\r\n";
                            break;
                        }
                        else if (objPassed.EvsIndex >= 0 && objPassed.EvsIndex != i)
                            continue;

                        // In "all" mode, eigenvalue i is skipped when an earlier one lies within
                        // the relative tolerance: |λi − λj| ≤ |λi|·p. With p = 0.01, λ = 2.00 then
                        // 2.01 gives 0.01 ≤ 0.0201, so 2.01 is skipped. With λi = 0, only an exact
                        // earlier 0 is skipped.
                        if (objPassed.EvsIndex == -2)
                        {
                            isInList = false;
                            for (int j = 0; j < i; j++)
                            {
                                if (MCScalar.abs(mcMatEvs.m[i, 0] - mcMatEvs.m[j, 0]) <= MCScalar.abs(mcMatEvs.m[i, 0]) * mcOpt.eigenvaluesDifferencePercentage)
                                {
                                    isInList = true;
                                    break;
                                }
                            }
                            if (isInList)
                                continue;
                        }

                        if (objPassed.isGanzzahlChecked == true)
                        {
                            // This changes the value in the worker's own eigenvalue matrix, so the
                            // changed value is what the vector method below receives.
                            mcMatEvs.m[i, 0].alterGanzzahlWithTolerance(mcOpt.eigenvaluesGanzzahlTolerance);
                        }

                        if (mcAlg == MCMat.MCMatEigenvectorAlg.FIRST_ALG_GJP)
                            rc = MCMat.calc_Eigenvectors_setGJP(mcMatA, mcMatEvs.m[i, 0], helpMat, mcOpt.toleranceForEigenvectorsGJP);
                        else if (mcAlg == MCMat.MCMatEigenvectorAlg.SECOND_ALG_PSEUDOINVERSE)
                            rc = MCMat.calc_Eigenvectors_PseudoInverse(mcMatA, mcMatEvs.m[i, 0], helpMat, mcOpt.toleranceForEigenvectorsPseudoInv);

                        // Any error stops the loop, so vectors already kept from earlier
                        // eigenvalues are not delivered as a result.
                        if (rc != MCMat.MCMatError.OK)
                        {
                            excStr = "Die Eigenvektoren konnten nicht berechnet werden!\r\n\n";
                            if (rc == MCMat.MCMatError.ERROR_RESULT_APPARENTLY_FALSE)
                            {
                                excStr = excStr + "Die berechneten Eigenvektoren weichen zu sehr von einem vermeintlich richtigen Ergebnis ab und sind anscheinend unbrauchbar!\r\nSie konnten nicht zuverlässig richtig berechnet werden!\r\n";
                                break;
                            }
                            else if (rc == MCMat.MCMatError.ERROR_IN_EIGENVALUEPROBLEM)
                                excStr = excStr + "Zu dem Eigenwert λ=[" + mcMatEvs.m[i, 0].getValueAsStringToShow() + "] konnte kein Eigenwert-Problem mit einem unterbestimmten Gleichungssystem ermittelt werden.\r\nDie Eigenvektoren konnten nicht zuverlässig richtig berechnet werden!\r\n\nAbhilfe schafft evtl. eine großzügigere Toleranz für die Eigenvektor-Berechnung, einstellbar im Dialog \"Datei\"->\"Einstellungen\"->\"Parameter Eigenwerte...\" oder temporär hier im Dialog unter \"Parameter...\".\r\n";

                            break;
                        }
                        else
                        {
                            // Each column of helpMat is a candidate vector. Collection stops once
                            // the list holds as many vectors as mcAlg's matrix has columns: for a
                            // 3x3 matrix, at most 3 vectors are kept in total.
                            for (int j = 0; resultVectorList.Count < mcMatA.columns && j < helpMat.columns; j++)
                            {
                                MCMat mcMat = new MCMat("tmpEVec_" + i.ToString() + "_" + j.ToString(), helpMat.rows, 1);
                                for (int k = 0; k < helpMat.rows; k++)
                                {
                                    mcMat.m[k, 0] = helpMat.m[k, j];
                                }

                                // Near-null columns and columns dependent on kept vectors are
                                // dropped, with their own tolerances taken from mcOpt.
                                if (!mcMat.isNullVector(mcOpt.toleranceForEigenvectorsIsNullvector) &&
                                        (MCMat.isLinearIndependent(resultVectorList, mcMat, mcOpt.toleranceForEigenvectorsLinearIndependence) == MCMat.MCMatError.OK))
                                    resultVectorList.Add(mcMat);
                            }
                        }
                    }
                    if ((rc == MCMat.MCMatError.OK) && (resultVectorList.Count > mcMatA.rows))
                    {
                        excStr = "Die Eigenvektoren konnten nicht zuverlässig richtig berechnet werden! Insgesamt wurden [" + resultVectorList.Count.ToString() + "] Eigenvektoren gefunden. Die ausgewählte Matrix ["
                                    + mcMatA.name + "] ist aber nur von der Dimension [" + mcMatA.rows.ToString() + "x" + mcMatA.columns.ToString() + "]!\r\n\nDie Anzahl der berechneten Eigenvektoren ist also zu hoch und kann nicht stimmen!";
                        rc = MCMat.MCMatError.ERROR_LIST_SIZE;
                    }
                    if (rc == MCMat.MCMatError.OK)
                    {
                        // The name-only result is replaced by an n x k matrix, with one
                        // column per kept vector. For a 3x3 matrix with eigenvalues 2, 2, 5, where
                        // λ = 2 yields two independent vectors, k is 3. If λ = 2 yields only one,
                        // k is 2.
                        objPassed.mcMatEvectors = new MCMat(objPassed.mcMatEvectors.name, mcMatA.rows, resultVectorList.Count);

                        // Copies the kept vectors in the order they were found, so column idx
                        // holds the idx-th kept vector.
                        int idx = 0;
                        foreach (MCMat m in resultVectorList)
                        {
                            for (int i = 0; i < m.rows; i++)
                            {
                                objPassed.mcMatEvectors.m[i, idx] = m.m[i, 0];
                            }
                            idx++;
                        }
                    }
                }

                // rc and excStr are written back only after the whole loop, so the show method
                // sees the final state of the run.
                objPassed.rc = rc;
                objPassed.excStr = excStr;
            }
            catch (Exception exc)
            {
                objPassed.excStr = exc.Message;
                objPassed.rc = (MCTask.isOperationCanceledException(exc)) ? MCMat.MCMatError.CANCELLED_BY_USER : MCMat.MCMatError.EXCEPTION;
            }
            
            // Reached after both the try and the catch path, which guarantees that the controls
            // are re-enabled.
            Dispatcher.Invoke(new showActionWorkerResultDelegateEVecs(showActionWorkerResultEVecs), objPassed);
        }

        /// <summary>
        /// Discards the local lists and closes the window; the caller's lists are not written.
        /// Closing runs Window_Closing, which checks the tasks again.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();

                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Replaces the contents of the caller's lists with the local entries themselves, not with
        /// copies. Clearing the local lists afterwards empties only those list objects; the entries
        /// stay in the caller's lists.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

                // No null check here, unlike the copy loops in the constructor, so the lists
                // passed in must be non-null for OK to succeed.
                pOrgScalarList.Clear();
                pOrgMatList.Clear();
                pOrgFctList.Clear();

                foreach (MCScalar s in localScalarList)
                {
                    pOrgScalarList.Add(s);
                }
                foreach (MCMat m in localMatList)
                {
                    pOrgMatList.Add(m);
                }
                foreach (MCFct f in localFctList)
                {
                    pOrgFctList.Add(f);
                }

                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();

                // Tells the opener that the lists were changed; Cancel never sets this.
                this.DialogResult = true;

                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// F1 opens the help file at a keyword; Escape goes through the cancel handler with null
        /// event arguments, which that handler does not read.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.F1))
            {
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Eigenwerte und -vektoren einer Matrix");
            }
            else if (e.Key.Equals(System.Windows.Input.Key.Escape))
            {
                buttonCancel_Click(sender, null);
            }
        }

        /// <summary>
        /// Also covers closing through the title bar. When questionForCancellation returns true,
        /// the close is refused, so the window stays open while that check reports an active task.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    e.Cancel = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

    }
}
