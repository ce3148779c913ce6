/*
 * Lets the user pick a 3D vector from working copies of the caller's scalar, matrix and function
 * lists, compute its transpose on a background task, and store the result under a chosen name. The
 * constructor copies the caller's lists, and all edits happen on those copies until OK writes them
 * back; Cancel discards them. The action button starts actionWorker through Task.Factory.StartNew,
 * and actionWorker calls MCMat.transpose and hands its result to showActionWorkerResult on the UI
 * thread through Dispatcher.Invoke. Most handlers first call questionForCancellation and stop when
 * it returns true.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using System.Threading.Tasks;


namespace SelvaVel
{
    public partial class MCWindowOp3DVectorTransposed : System.Windows.Window
    {
        /* decl. of private types */
        #region Structure for object passing 
        private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);

        /// <summary>
        /// Carries the input and output of one calculation between the UI thread and the worker:
        /// the worker fills rc and excStr and passes the same object back to
        /// showActionWorkerResult.
        /// </summary>
        private class MCObjPassed
        {
            public MCMat mcMat_Passed, mcMat_T;
            public MCMat.MCMatError rc;
            public string excStr;

            public MCObjPassed()
            {
                mcMat_Passed = null;
                mcMat_T = null;
                // UNDEF is neither NONE nor EXCEPTION, so a result that was never set would reach
                // the error-code branch of showActionWorkerResult.
                rc = MCMat.MCMatError.UNDEF;
                excStr = string.Empty;
            }
        }
        #endregion

        /// <summary>
        /// References to the caller's own lists; they are changed only in buttonOk_Click, where
        /// their content is replaced by the local lists.
        /// </summary>
        List<MCScalar> pOrgScalarList;
        List<MCMat> pOrgMatList;
        List<MCFct> pOrgFctList;
        List<MCScalar> localScalarList;
        List<MCMat> localMatList;
        List<MCFct> localFctList;
        /// <summary>
        /// The vector selected in comboBoxVector, set by comboBoxVector_SelectionChanged; it stays
        /// null until a selected name matches an entry in localMatList.
        /// </summary>
        MCMat mcMat;

        #region Declarations for Task handling  
        /// <summary>
        /// Null until the first calculation starts; it is passed to MCTask.questionForCancellation
        /// to decide whether work is still running.
        /// </summary>
        Task actionWorker_Task; /* declares a Task */
        System.Windows.Input.Cursor orgCursor; /* original cursor */
        #endregion

        public MCWindowOp3DVectorTransposed( List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
        {
            InitializeComponent();
            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(iconUri);

            #region Init process 2 
            actionWorker_Task = null; /* declares that no Task is running */
            // Saved so that dialogIsEnabled(true) can restore it after the wait cursor.
            orgCursor = this.Cursor; /* save the original cursor */
            #endregion

            // Stays hidden until a transpose has been stored, so the view button cannot open a
            // result that does not exist yet.
            buttonViewTransposed.Visibility = Visibility.Hidden;
            labelTransposed.Content = "Tp() =";

            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;

            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();
            if (pOrgScalarList != null)
            {   // local copy
                // getCopy is used so that sub-dialogs and calculations change only these copies,
                // not the caller's objects, until OK is pressed.
                foreach (MCScalar s in pOrgScalarList) { localScalarList.Add(s.getCopy()); }
            }
            if (pOrgMatList != null)
            {   // local copy
                foreach (MCMat s in pOrgMatList) { localMatList.Add(s.getCopy()); }
            }
            if (pOrgFctList != null)
            {   // local copy
                foreach (MCFct s in pOrgFctList) { localFctList.Add(s.getCopy()); }
            }

            textBoxTransposedName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxTransposedName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
        }


        #region Click-Handling

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.updateComboBoxVector();
                // Choosing index 0 raises SelectionChanged, which sets mcMat and proposes the
                // default result name.
                comboBoxVector.SelectedIndex = 0;
            }
            catch (Exception un_e)
            { System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + un_e.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning); }
        }

        /// <summary>
        /// Rebuilds the list from localMatList, keeping only entries whose is3dVector is true, then
        /// tries to reselect the earlier item by its name string. Items.Clear() raises
        /// SelectionChanged with no selected item, and that handler returns early.
        /// </summary>
        private void updateComboBoxVector()
        {
            string savedSelectedComboBoxVectorItem = (comboBoxVector.SelectedItem != null) ? comboBoxVector.SelectedItem.ToString() : string.Empty;
            comboBoxVector.Items.Clear();
            foreach (MCMat m in localMatList)
            {
                if (m.is3dVector) { comboBoxVector.Items.Add(m.name); }
            }

            comboBoxVector.SelectedItem = savedSelectedComboBoxVectorItem;
        }

        private void comboBoxVector_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (questionForCancellation()) { return; }  // activ thread running
                string comboBoxVectorString = (comboBoxVector.SelectedItem != null) ? comboBoxVector.SelectedItem.ToString() : string.Empty;
                MCWindowDefMatrix dlg = new MCWindowDefMatrix(localScalarList, localMatList, localFctList, comboBoxVectorString);
                if (dlg.ShowDialog() == true)
                {
                    // Refreshing the combo box can raise SelectionChanged, which overwrites the
                    // name box with "<vector>_T". The typed name is therefore saved first and
                    // written back afterwards.
                    string savedText = textBoxTransposedName.Text;
                    this.updateComboBoxVector(); textBoxTransposedName.Text = savedText;    // Temporary caching
                }
            }
            catch (Exception un_e)
            { System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + un_e.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning); }
        }

        private void comboBoxVector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBoxVector.SelectedItem == null) { return; }
                string str = comboBoxVector.SelectedItem.ToString();
                // string.Compare with two arguments is case-sensitive, so "V" does not match "v".
                // Find returns null when no name matches, and the label then keeps its old text.
                this.mcMat = localMatList.Find(x => string.Compare(x.name, str) == 0);
                if (this.mcMat != null)
                {
                    string mcMatNameLimited = MCExpression.limitedOnEPSL(this.mcMat.name, 4);
                    // A WPF Label treats a single underscore as an access-key marker, so each "_"
                    // is doubled to show it literally; for example, "v_1" becomes "v__1" and is
                    // shown as "Tp( v_1 ) =".
                    String TypesafeName = mcMatNameLimited.Replace("_", "__");
                    labelTransposed.Content = "Tp( " + TypesafeName + " ) =";
                    // Proposes the result name by appending "_T"; for example, vector "a" gives
                    // "a_T".
                    textBoxTransposedName.Text = this.mcMat.name + "_T";
                }
            }
            catch (Exception un_e)
            { System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + un_e.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning); }
        }

        /// <summary>
        /// Checks only the name, using isValidName with the keyword list as forbidden names. On
        /// error it shows the message text from isValidName and returns false.
        /// </summary>
        private bool validationCheck(MCMat cp)
        {
            bool rc = true;
            string errString = string.Empty;
            if (MCExpression.isValidName(cp.name, ref errString, null, (int)MCOptions.MCForbiddenNames.KEYWORDS) != MCOptions.MCCheckIdentifierError.NONE)
            { System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + errString, "Fehler"); rc = false; }

            return rc;
        }

        /// <summary>
        /// Builds an MCMat that holds only the prepared name from the text box and no data; it is
        /// used only for the name check.
        /// </summary>
        private MCMat getDataItem()
        {
            MCMat cp = new MCMat();

            cp.name = MCExpression.getPreparedNameString(textBoxTransposedName.Text);
            return cp;
        }

        private void buttonViewVector_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) { return; }  // activ thread running
                if (comboBoxVector.SelectedItem != null)
                {
                    string s = comboBoxVector.SelectedItem.ToString();
                    MCMat cp = localMatList.Find(x => string.Compare(x.name, s) == 0);
                    if (cp != null)
                    {
                        MCWindowDefMatrixData dlg = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, cp);
                        dlg.ShowDialog();
                        dlg.Dispose();
                    }
                }
            }
            catch (Exception un_e)
            { System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + un_e.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning); }
        }
  
        private void buttonViewTransposed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) { return; }  // activ thread running
                if (textBoxTransposedName.Text.Length > 0)
                {
                    // The name is prepared the same way as in getDataItem, so a view looks up the
                    // same name that the calculation stored. If the box was edited after the
                    // calculation, a different matrix or none may be found.
                    string s = MCExpression.getPreparedNameString(textBoxTransposedName.Text);
                    MCMat cp = localMatList.Find(x => string.Compare(x.name, s) == 0);
                    if (cp != null)
                    {
                        MCWindowDefMatrixData dlg = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, cp);
                        dlg.ShowDialog();
                        dlg.Dispose();
                    }
                }
            }
            catch (Exception un_e)
            { System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + un_e.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning); }
        }

        #region Task Handling
        /// <summary>
        /// Disables only the combo box; the other buttons stay active and are guarded by
        /// questionForCancellation. The token reset runs both before a task starts and after it
        /// ends.
        /// </summary>
        private void dialogIsEnabled(bool isEn)
        {   /* enable/disable dialog controls (and to change cursor shape) ?! */
            comboBoxVector.IsEnabled = isEn;
            this.Cursor = (isEn) ? orgCursor : System.Windows.Input.Cursors.Wait;
            // Because buttonAction_Click calls this before StartNew, the MCTask.cancellationToken
            // passed to StartNew belongs to the freshly reset source.
            MCTask.resetCtsAndToken();  // prepare the CancellationTokenSourcet and its associated cancellation-enabled object
        }

        private bool questionForCancellation()
        {
            // A true result makes each caller return without acting.
            return MCTask.questionForCancellation(actionWorker_Task, string.Empty);
        }
        #endregion

        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) { return; }  // activ thread running

                MCOptions mcOptions = MCOptions.getMainOptionElement();

                // With no vector selected, the click does nothing and shows no message.
                if (this.mcMat == null) { return; }
                MCMat cp = this.getDataItem();
                if (this.validationCheck(cp))
                {
                    // An empty matrix that carries only the checked name; the worker fills it
                    // through MCMat.transpose.
                    MCMat pMCMatT = new MCMat(cp.name);
                    buttonViewTransposed.Visibility = Visibility.Hidden;

                    MCExpressionEval ee = new MCExpressionEval(localScalarList, localMatList, localFctList);
                    // If this check fails on the selected vector, the action stops before any
                    // control is disabled, so no task is started.
                    if ((this.mcMat != null) && !MCVarious.symbolicNumericGegencheck(ee, mcMat)) { return; }
                    /* prepare parameter for actionWorker */
                    MCObjPassed pObj = new MCObjPassed();
                    pObj.mcMat_Passed = this.mcMat;
                    pObj.mcMat_T = pMCMatT;
                    dialogIsEnabled(false); /* disable dialog controls */
                    this.actionWorker_Task =
                    Task.Factory.StartNew(() => this.actionWorker(pObj), MCTask.cancellationToken);
                }
            }
            catch (Exception) { dialogIsEnabled(true); System.Windows.MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler"); }
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke and re-enables the dialog whatever the
        /// outcome. On NONE, the result name is checked again against all three lists. An existing
        /// matrix of that name is overwritten in place by copyTo; otherwise the result is added as
        /// a new matrix. The Remove calls get freshly built MCScalar and MCFct objects with that
        /// name, so what they remove depends on how those types compare for equality.
        /// </summary>
        private void showActionWorkerResult(MCObjPassed mcObjPassed)
        {
            try
            {
                dialogIsEnabled(true);  /* enable dialog controls again */

                MCOptions mcOptions = MCOptions.getMainOptionElement();

                MCMat pOMCMat = mcObjPassed.mcMat_T;
                MCMat.MCMatError rc = mcObjPassed.rc;
                if (rc == MCMat.MCMatError.NONE)
                {
                    if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, pOMCMat))
                    {
                        MCMat cp = localMatList.Find(x => string.Compare(x.name, pOMCMat.name) == 0);
                        if (cp != null) { pOMCMat.copyTo(cp); }
                        else
                        {
                            localMatList.Add(pOMCMat);
                            localScalarList.Remove(new MCScalar(pOMCMat.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                            localFctList.Remove(new MCFct(pOMCMat.name));
                            string savedText = textBoxTransposedName.Text;
                            // The combo box is rebuilt only when a new matrix was added, and the
                            // typed name is restored because the rebuild can rename it through
                            // SelectionChanged.
                            this.updateComboBoxVector(); textBoxTransposedName.Text = savedText;    // Temporary caching
                        }
                        buttonViewTransposed.Visibility = Visibility.Visible;
                    }
                }
                else if (rc == MCMat.MCMatError.EXCEPTION)
                { System.Windows.MessageBox.Show("Exception aufgetreten!\r\n\nrc = [" + rc.ToString() + "]\r\n[" + mcObjPassed.excStr + "]", "Fehler"); }
                else
                { System.Windows.MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n\nrc = [" + rc.ToString() + "]\r\n" + mcObjPassed.excStr, "Fehler aufgetreten!"); }
            }
            catch (Exception e)
            { System.Windows.MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + e.Message + "]", "Fehler"); }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it touches no controls and reports everything through
        /// the passed object. A cancellation exception becomes OPERATION_CANCELED and any other
        /// exception becomes EXCEPTION, each with its message kept in excStr.
        /// </summary>
        private void actionWorker(object obj_para) // when submitting more than 1 parameter
        {
            MCObjPassed mcObjPassed = (MCObjPassed)obj_para;
            try
            {
                mcObjPassed.rc = MCMat.transpose(mcObjPassed.mcMat_Passed, mcObjPassed.mcMat_T);
                if (mcObjPassed.rc != MCMat.MCMatError.NONE)
                { mcObjPassed.excStr = "Die Transponierte konnte nicht berechnet werden!"; }
            }
            catch (Exception e)
            { mcObjPassed.excStr = e.Message; mcObjPassed.rc = (MCTask.isOperationCanceledException(e)) ? MCMat.MCMatError.OPERATION_CANCELED : MCMat.MCMatError.EXCEPTION; }

            // Invoke is synchronous, so the task completes only after showActionWorkerResult has
            // returned.
            Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult), mcObjPassed);
        }

        /// <summary>
        /// Discards the working copies; the caller's lists are untouched and DialogResult is not
        /// set.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) { return; }  // activ thread running
                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();
                Close();
            }
            catch (Exception un_e)
            { System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + un_e.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning); }
        }

        /// <summary>
        /// Fills the caller's existing list instances with the local objects themselves, not with
        /// new copies, so references the caller holds see the new content. Clearing the local lists
        /// afterwards removes only their references, not the objects now held by the caller's
        /// lists.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) { return; }  // activ thread running
                pOrgScalarList.Clear();
                pOrgMatList.Clear();
                pOrgFctList.Clear();

                foreach (MCScalar s in localScalarList) { pOrgScalarList.Add(s); }
                foreach (MCMat s in localMatList) { pOrgMatList.Add(s); }
                foreach (MCFct s in localFctList) { pOrgFctList.Add(s); }
                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();

                DialogResult = true;
                Close();
            }
            catch (Exception un_e)
            { System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + un_e.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning); }
        }

        #endregion

        #region KeyDown-, Mouse-, Closing-Handling
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            { System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", HelpNavigator.KeywordIndex, "Transponieren eines Vektors"); return; }

            // Escape goes through the cancel handler with null event arguments, which that handler
            // does not read.
            if (e.Key == System.Windows.Input.Key.Escape)
            { buttonCancel_Click(sender, null); }

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is blocked while questionForCancellation reports that work is still running.
            try { if (questionForCancellation()) { e.Cancel = true; } }
            catch (Exception un_e)
            { System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + un_e.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning); }
        }
        #endregion

    }
}
