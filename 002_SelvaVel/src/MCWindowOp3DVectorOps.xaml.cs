/*
 * Hosts a WPF dialog that applies a 3D vector operation to named vectors and scalars: cross
 * product, dot product, scalar multiple, sum or difference. The constructor copies the caller's
 * scalar, matrix and function lists into local lists, and all editing and results go only to those
 * copies. Pressing the action button gathers the operands and the target name into an MCObjPassed
 * and runs actionWorker on a background task. The worker hands the result back through the
 * Dispatcher to showActionWorkerResult, which merges it into the local lists. Only buttonOk_Click
 * writes the local lists back into the caller's lists; Cancel and Escape discard them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelvaVel
{
    /// <summary>
    /// Interaktionslogik für MCWindowOp3DVectorOps.xaml
    /// </summary>
    public partial class MCWindowOp3DVectorOps : Window
    {
        /// <summary>
        /// Values match the order in which the constructor adds the entries to comboBoxOp, because
        /// comboBoxOp.SelectedIndex is compared with and cast to this enum throughout.
        /// </summary>
        private enum MCVectorOpIndex
        {
            crossProduct = 0,
            dotProduct,
            scalarMultiplication,
            addition,
            subtraction
        };

        /// <summary>
        /// Carries everything between the UI thread and actionWorker: the operands, the result
        /// objects, the symbolic flag and the operation, plus the return code and message the
        /// worker fills in for showActionWorkerResult.
        /// </summary>
        private class MCObjPassed
        {
            /// <summary>
            /// Operand a, taken from the window field mcMatA when the action is started.
            /// </summary>
            public MCMat mcMatA_Passed;
            /// <summary>
            /// Target for the vector-valued operations; null for the dot product.
            /// </summary>
            public MCMat mcMatAB;
            public MCMat mcMatB;
            /// <summary>
            /// Operand λ, used only for scalar multiplication instead of mcMatB.
            /// </summary>
            public MCScalar mcScalarB;
            /// <summary>
            /// Target for the dot product; it is passed by ref to MCMat.dotProduct3D, so the worker
            /// may replace the object and the UI reads it back from here.
            /// </summary>
            public MCScalar mcScalarAB;
            public bool symbolicChecked;
            public int selectedIndex; // MCVectorOpIndex
            /// <summary>
            /// Stays UNDEF until the worker sets it; showActionWorkerResult branches on NOERROR,
            /// EXCEPTION and every other value.
            /// </summary>
            public MCMat.MCMatError rc;
            /// <summary>
            /// Holds either the exception message or the worker's generic failure text, and is
            /// shown in the error boxes.
            /// </summary>
            public string excStr;

            #region ctors

            public MCObjPassed() : base()
            {
                mcMatA_Passed = null;
                mcMatAB = null;
                mcMatB = null;
                mcScalarB = null;
                mcScalarAB = null;
                symbolicChecked = false;
                // -1 matches no enum case, so an unset index falls into the worker's default
                // branch.
                selectedIndex = -1; // MCVectorOpIndex
                rc = MCMat.MCMatError.UNDEF;
                excStr = String.Empty;
            }

            #endregion
        }

        /// <summary>
        /// The caller's lists; they are touched only in buttonOk_Click, where their contents are
        /// replaced.
        /// </summary>
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;
        /// <summary>
        /// Working copies used by the dialogs, the combo boxes and the worker; results are added or
        /// merged here.
        /// </summary>
        private List<MCScalar> localScalarList;
        private List<MCMat> localMatList;
        private List<MCFct> localFctList;
        /// <summary>
        /// Currently selected vector a, looked up by name in localMatList; updateData does nothing
        /// while it is null.
        /// </summary>
        private MCMat mcMatA;
        /// <summary>
        /// Last started worker task, passed to MCTask.questionForCancellation so handlers can tell
        /// whether a computation is still running.
        /// </summary>
        private Task actionWorker_Task;
        /// <summary>
        /// Saved at construction so dialogIsEnabled(true) can restore it after the wait cursor.
        /// </summary>
        private Cursor orgCursor;

        /*******************************************************************************/
        public MCWindowOp3DVectorOps(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
        {
            InitializeComponent();
            // Loads the window icon from a pack URI for an application resource.
            Uri uriSource = new Uri("pack://application:,,,/MCAna_Icon09.png",UriKind.RelativeOrAbsolute);
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(uriSource);
            
            this.actionWorker_Task = null;
            this.orgCursor = this.Cursor;
            pOrgFctList = pOFL;
            pOrgMatList = pOML;
            pOrgScalarList = pOSL;
            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();

            mcMatA = null;
            // Each original is copied with getCopy, so edits made in sub-dialogs do not reach the
            // caller's objects unless OK is pressed. A null list simply leaves the matching local
            // list empty.
            if (pOrgScalarList != null)
            {
                foreach (MCScalar s in pOrgScalarList)
                {
                    localScalarList.Add(s.getCopy());
                }
            }

            if (pOrgMatList != null)
            {
                foreach (MCMat m in pOrgMatList)
                {
                    localMatList.Add(m.getCopy());
                }
            }

            if (pOrgFctList != null)
            {
                foreach (MCFct f in pOrgFctList)
                {
                    localFctList.Add(f.getCopy());
                }    
            }

            // Fills the name box with small and then capital Greek letters and gives it the
            // default result name "ab".
            textBoxResultName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxResultName.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBoxResultName.Text = "ab";

            // The order of these entries defines the MCVectorOpIndex values: index 0 is cross, 1
            // is dot, 2 is λ*a, 3 is a+b and 4 is a-b.
            comboBoxOp.Items.Add("axb: cross(a,b)");
            comboBoxOp.Items.Add("a*b");
            comboBoxOp.Items.Add("λ*a");
            comboBoxOp.Items.Add("a+b");
            comboBoxOp.Items.Add("a-b");
        }

        /*******************************************************************************/
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The order matters. Setting the operation first runs comboBoxOp_SelectionChanged,
                // whose updateData returns at once because mcMatA is still null. Selecting the
                // first vector then sets mcMatA and fills list b.
                this.updateComboBoxVectorA();
                comboBoxOp.SelectedIndex = (int)MCVectorOpIndex.crossProduct;
                comboBoxVectorA.SelectedIndex = 0;
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!"
                    + "\r\n\nMessage: [" + exc.Message + "]\r\n", "Exception!",
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /*******************************************************************************/
        private void updateComboBoxVectorA()
        {
            // Rebuilds list a from the 3D vectors in localMatList only and tries to reselect the
            // previous entry by its name string. If that name is gone, SelectedItem matches
            // nothing and list a is left without a selection.
            string selectedItemStr = (comboBoxVectorA.SelectedItem != null) ? comboBoxVectorA.SelectedItem.ToString() : String.Empty;

            comboBoxVectorA.Items.Clear();
            foreach (MCMat m in localMatList)
            {
                if (m.is3dVector)
                {
                    comboBoxVectorA.Items.Add(m.name);    
                }
            }

            comboBoxVectorA.SelectedItem = selectedItemStr;
        }

        /*******************************************************************************/
        private void comboBoxes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Every handler first asks MCTask whether a running computation should be
                // cancelled; a true answer stops the handler.
                if (questionForCancellation())
                    return;

                string nameString = (((ComboBox)sender).SelectedItem != null) ? ((ComboBox)sender).SelectedItem.ToString() : String.Empty;

                Window wnd = null;
                // Double-clicking list b while λ*a is chosen edits a scalar; every other case
                // edits a matrix under the selected name, or under an empty name when nothing is
                // selected.
                if (sender == comboBoxVectorB && comboBoxOp.SelectedIndex == (int)MCVectorOpIndex.scalarMultiplication)
                    wnd = new MCWindowDefScalar(localScalarList, localMatList, localFctList, nameString);
                else
                    wnd = new MCWindowDefMatrix(localScalarList, localMatList, localFctList, nameString);

                if (wnd != null)
                {
                    // Only an accepted dialog refreshes anything. List a is rebuilt, then the
                    // selection handler runs by hand so mcMatA is looked up again and list b is
                    // rebuilt from the edited local lists.
                    if (wnd.ShowDialog().GetValueOrDefault())
                    {
                        updateComboBoxVectorA();
                        // übernahme update des Dialog
                        comboBoxVectorA_SelectionChanged(null, null);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!"
                    + "\r\n\nMessage: [" + exc.Message + "]\r\n", "Exception!",
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /*******************************************************************************/
        private void comboBoxVectorA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A cleared list raises this event with no selection, so the null check keeps
                // mcMatA unchanged in that case.
                if (comboBoxVectorA.SelectedItem == null)
                    return;

                string nameString = comboBoxVectorA.SelectedItem.ToString();
                // List.Find returns the first vector with exactly this name, or null. A null
                // mcMatA makes updateData return without touching list b.
                mcMatA = localMatList.Find(x => string.Compare(x.name, nameString) == 0);
                updateData();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!"
                    + "\r\n\nMessage: [" + exc.Message + "]\r\n", "Exception!",
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /*******************************************************************************/
        private void comboBoxOp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The label for operand b switches to λ when the second operand is a scalar.
                if (comboBoxOp.SelectedIndex == (int)MCVectorOpIndex.scalarMultiplication)
                    labelVectorB.Content = "λ:";
                else
                    labelVectorB.Content = "b:";

                // The dot product yields a scalar, shown in labelScalarResult. The other
                // operations yield a vector reached through buttonViewOpResult, so the visible
                // controls swap. The scalar label is cleared either way so no stale result stays
                // visible.
                if (comboBoxOp.SelectedIndex == (int)MCVectorOpIndex.dotProduct)
                {
                    buttonViewOpResult.Visibility = Visibility.Hidden;
                    labelEqual2.Visibility = Visibility.Hidden;

                    labelScalarResult.Visibility = Visibility.Visible;
                    labelScalarResult.Content = String.Empty;
                    labelEqualScalarResult.Visibility = Visibility.Visible;
                }
                else
                {
                    buttonViewOpResult.Visibility = Visibility.Visible;
                    labelEqual2.Visibility = Visibility.Visible;
           
                    labelScalarResult.Content = String.Empty;
                    labelScalarResult.Visibility = Visibility.Hidden;
                    labelEqualScalarResult.Visibility = Visibility.Hidden;
                }

                // List b has to be rebuilt because its contents switch between 3D vectors and
                // scalars with the operation.
                updateData();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!"
                    + "\r\n\nMessage: [" + exc.Message + "]\r\n", "Exception!",
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /*******************************************************************************/
        private void updateData()
        {
            int activeIndex = -1;
            int loopIndex = -1;
            // Nothing happens until both vector a and an operation are chosen.
            if (mcMatA == null)
                return;

            if (comboBoxOp.SelectedIndex == -1)
                return;

            // Captured before Clear, because clearing the items also drops the selection.
            string selectedItemStr = (comboBoxVectorB.SelectedItem != null) ? comboBoxVectorB.SelectedItem.ToString() : String.Empty;
            comboBoxVectorB.Items.Clear();
            // Every operation except λ*a lists all 3D vectors, including vector a itself. λ*a
            // lists every scalar without filtering.
            if (comboBoxOp.SelectedIndex != (int)MCVectorOpIndex.scalarMultiplication)
            {
                foreach (MCMat m in localMatList)
                {
                    if (m.is3dVector)
                    {
                        comboBoxVectorB.Items.Add(m.name);
                        loopIndex++;
                        if (string.Compare(selectedItemStr, m.name) == 0)
                            activeIndex = loopIndex;
                    }
                }
            }
            else
            {
                foreach (MCScalar s in localScalarList)
                {
                    comboBoxVectorB.Items.Add(s.name);
                    loopIndex++;
                    if (string.Compare(selectedItemStr, s.name) == 0)
                        activeIndex = loopIndex;
                }
            }

            // If the old name is not found, list b stays unselected and buttonAction_Click will
            // reject the input.
            if (activeIndex != -1)
                comboBoxVectorB.SelectedIndex = activeIndex;
        }

        /*******************************************************************************/
        private bool validationCheck(MCMat mcMat)
        {
            string partOfMessage_str = String.Empty;
            bool isValid = true;

            if (MCOptions.MCCheckIdentifierError.NONE != MCExpression.isValidName(mcMat.name, ref partOfMessage_str))
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + partOfMessage_str, "Fehler");
                isValid = false;
            }
            return isValid;
        }

        /*******************************************************************************/
        private MCMat getDataItem()
        {
            MCMat mcMat = new MCMat();

            mcMat.name = MCExpression.getPreparedNameString(textBoxResultName.Text);

            return mcMat;
        }

        /*******************************************************************************/
        private void buttonViewVectorA_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

                // Opens the data viewer for the first matrix in localMatList whose name equals the
                // selected entry. With no selection or no match, nothing opens.
                if (comboBoxVectorA.SelectedItem != null)
                {
                    string str = comboBoxVectorA.SelectedItem.ToString();
                    foreach (MCMat m in localMatList)
                    {
                        if (string.Compare(m.name, str) == 0)
                        {
                            MCWindowDefMatrixData wndDefMatrixData = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, m);
                            wndDefMatrixData.ShowDialog();
                            wndDefMatrixData.Dispose();
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!"
                    + "\r\n\nMessage: [" + exc.Message + "]\r\n", "Exception!",
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /*******************************************************************************/
        private void buttonViewVectorB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

                // For vector operations the selected vector b is shown. For λ*a the scalar dialog
                // opens instead, and list b is rebuilt afterwards whatever the dialog returned,
                // since it may have added or renamed scalars.
                if (comboBoxOp.SelectedIndex != (int)MCVectorOpIndex.scalarMultiplication)
                {
                    if (comboBoxVectorB.SelectedItem != null)
                    {
                        string str = comboBoxVectorB.SelectedItem.ToString();
                        foreach (MCMat m in localMatList)
                        {
                            if (string.Compare(m.name, str) == 0)
                            {
                                MCWindowDefMatrixData wndDefMatrixData = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, m);
                                wndDefMatrixData.ShowDialog();
                                wndDefMatrixData.Dispose();
                                break;
                            }
                        }
                    }
                }
                else
                {
                    string str = (comboBoxVectorB.SelectedItem != null) ? comboBoxVectorB.SelectedItem.ToString() : String.Empty;
                    MCWindowDefScalar wndDefScalar = new MCWindowDefScalar(localScalarList, localMatList, localFctList, str);
                    wndDefScalar.ShowDialog();
                    updateData();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!"
                    + "\r\n\nMessage: [" + exc.Message + "]\r\n", "Exception!",
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /*******************************************************************************/
        private void buttonViewOpResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

                // Looks up the result under the current name in the box, so a name typed after the
                // computation can point to a different object or to none, in which case nothing
                // opens.
                MCMat tmpMatItem = this.getDataItem();
                if (!this.validationCheck(tmpMatItem))
                    return;

                // Vector results are shown in the matrix viewer. A dot-product result is looked up
                // in the scalar list and its display-precision string value is shown in a result
                // window titled with its name.
                if (comboBoxOp.SelectedIndex != (int)MCVectorOpIndex.dotProduct)
                {
                    MCMat mcMat = localMatList.Find((x) => string.Compare(x.name, tmpMatItem.name) == 0);
                    if (mcMat == null)
                        return;
                    MCWindowDefMatrixData wndDefMatrixData = new MCWindowDefMatrixData(localScalarList,
                                                                localMatList, localFctList, mcMat);
                    wndDefMatrixData.ShowDialog();
                    wndDefMatrixData.Dispose();
                }
                else
                {
                    MCOptions mcOptions = MCOptions.getMainOptionElement();
                    MCScalar mcScalar = localScalarList.Find((x) => string.Compare(x.name, tmpMatItem.name) == 0);
                    if (mcScalar == null)
                        return;

                    MCWindowDefFctResultFunction wndDefFct = new MCWindowDefFctResultFunction(mcScalar.getStringValue(MCOptions.MCPrecision.DISPLAY))
                        { Title = "Skalarprodukt " + mcScalar.name };
                    wndDefFct.ShowDialog();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!"
                    + "\r\n\nMessage: [" + exc.Message + "]\r\n", "Exception!",
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /*******************************************************************************/
        private void dialogIsEnabled(bool isEn)
        {
            comboBoxVectorA.IsEnabled = isEn;
            comboBoxOp.IsEnabled = isEn;
            comboBoxVectorB.IsEnabled = isEn;
            checkBoxSymbolic.IsEnabled = isEn;

            this.Cursor = (isEn) ? this.orgCursor : System.Windows.Input.Cursors.Wait;

            MCTask.resetCtsAndToken();
        }

        /*******************************************************************************/
        private bool questionForCancellation()
        {
            // Delegates to MCTask with the current worker task. A true result means the caller
            // must stop, and Window_Closing turns it into a cancelled close.
            return MCTask.questionForCancellation(this.actionWorker_Task);
        }

        /*******************************************************************************/
        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

                MCMat tmpMatItem = null;
                MCMat mcMatAB = null;
                MCScalar tmpScalarItem = null;
                MCScalar mcScalarAB = null;

                // Rejects an empty result name, a missing operand b, no operation or no vector a
                // before any work is done.
                if (textBoxResultName.Text.Length == 0 || comboBoxVectorB.SelectedItem == null
                    || comboBoxOp.SelectedItem == null || mcMatA == null)
                {
                    MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
                    return;
                }

                string actualName = String.Empty;
                MCScalar mcScalarB = null;
                MCMat mcMatB = null;
                // Both branches read the same combo entry. It is looked up as a vector for every
                // operation except λ*a, where it is looked up as a scalar.
                if (comboBoxOp.SelectedIndex != (int)MCVectorOpIndex.scalarMultiplication)
                {
                    actualName = comboBoxVectorB.SelectedItem.ToString();
                    mcMatB = localMatList.Find((x) => string.Compare(x.name, actualName) == 0);
                }
                else
                {
                    actualName = comboBoxVectorB.SelectedItem.ToString();
                    mcScalarB = localScalarList.Find((x) => string.Compare(x.name, actualName) == 0);
                }

                tmpMatItem = this.getDataItem();
                // A result object is created only when the name is valid. Vector operations get an
                // MCMat and the dot product gets a real intermediate MCScalar. A failed check
                // leaves both null, and the next guard returns after validationCheck has shown its
                // own message.
                if (validationCheck(tmpMatItem))
                {
                    if (comboBoxOp.SelectedIndex != (int)MCVectorOpIndex.dotProduct)
                        mcMatAB = new MCMat(tmpMatItem.name);
                    else
                        mcScalarAB = new MCScalar(tmpMatItem.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
                }

                // By && binding tighter than ||, this returns when no result object exists, when a
                // is missing, or when neither a vector b nor a scalar b was found.
                if (mcMatAB == null && mcScalarAB == null || mcMatA == null || (mcMatB == null && mcScalarB == null))
                    return;

                // Hides the previous result before the run, so a failed computation leaves nothing
                // from the earlier one visible.
                buttonViewOpResult.Visibility = Visibility.Hidden;
                labelEqual2.Visibility = Visibility.Hidden;
                labelScalarResult.Content = String.Empty;
                labelEqualScalarResult.Visibility = Visibility.Hidden;

                // Each operand goes through MCVarious.symbolicNumericGegencheck with an evaluator
                // built over the local lists. Any false result stops the action before a task is
                // started.
                MCExpressionEval mcExpressionEval = new MCExpressionEval(localScalarList, localMatList, localFctList);
                if (mcMatA != null && !MCVarious.symbolicNumericGegencheck(mcExpressionEval, mcMatA))
                    return;
                if (mcMatB != null && !MCVarious.symbolicNumericGegencheck(mcExpressionEval, mcMatB))
                    return;
                if (mcScalarB != null && !MCVarious.symbolicNumericGegencheck(mcExpressionEval, mcScalarB))
                    return;

                // Operands, result objects, the symbolic flag and the operation are all captured
                // here on the UI thread. The worker therefore never reads controls or the mcMatA
                // field.
                MCObjPassed mcObjPassed = new MCObjPassed();
                mcObjPassed.mcMatA_Passed = mcMatA;
                mcObjPassed.mcMatAB = mcMatAB;
                mcObjPassed.mcMatB = mcMatB;
                mcObjPassed.mcScalarB = mcScalarB;
                mcObjPassed.mcScalarAB = mcScalarAB;
                mcObjPassed.symbolicChecked = checkBoxSymbolic.IsChecked.GetValueOrDefault();
                mcObjPassed.selectedIndex = comboBoxOp.SelectedIndex;

                // dialogIsEnabled(false) runs before StartNew reads MCTask.cancellationToken, so
                // the token handed to the task is read after the reset call made there.
                dialogIsEnabled(false);
                this.actionWorker_Task = Task.Factory.StartNew(() => actionWorker(mcObjPassed), MCTask.cancellationToken);
            }
            catch
            {
                // Any exception while preparing re-enables the dialog and shows a generic
                // input-error message.
                dialogIsEnabled(true);

                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }

        /*******************************************************************************/
        private delegate void showActionWorkerResultDelegate(MCObjPassed objPassed);
        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke at the end of actionWorker. It
        /// re-enables the dialog first, then merges a successful result or reports the return code.
        /// </summary>
        private void showActionWorkerResult(MCObjPassed mcObjPassed)
        {
            try
            {
                dialogIsEnabled(true);

                MCMat mcMatAB = mcObjPassed.mcMatAB;
                // Read from the passed object rather than kept from before, because dotProduct3D
                // may have replaced it through its ref parameter.
                MCScalar mcScalarAB = mcObjPassed.mcScalarAB;

                if (mcObjPassed.rc == MCMat.MCMatError.NOERROR)
                {
                    if (mcObjPassed.selectedIndex != (int)MCVectorOpIndex.dotProduct)
                    {
                        // Before storing, MCVarious.validationCheck checks the result against the
                        // local lists. If a matrix of that name exists, copyTo overwrites it in
                        // place, so the object already in the list is kept; otherwise the result
                        // is appended.
                        if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, mcMatAB))
                        {
                            MCMat mcMat = localMatList.Find((x) => string.Compare(x.name, mcMatAB.name) == 0);
                            if (mcMat != null)
                                mcMatAB.copyTo(mcMat);
                            else
                                localMatList.Add(mcMatAB);

                            // List.Remove drops the first element that Equals a freshly built
                            // object carrying the result's name, so the outcome depends on the
                            // equality defined by MCScalar and MCFct.
                            localScalarList.Remove(new MCScalar(mcMatAB.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                            localFctList.Remove(new MCFct(mcMatAB.name));

                            buttonViewOpResult.Visibility = Visibility.Visible;
                            labelEqual2.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Same merge as for vectors, but into localScalarList; same-named entries
                        // are then removed from the matrix and function lists.
                        if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, mcScalarAB))
                        {
                            MCScalar mcScalar = localScalarList.Find((x) => string.Compare(x.name, mcScalarAB.name) == 0);
                            if (mcScalar != null)
                                mcScalarAB.copyTo(mcScalar);
                            else
                                localScalarList.Add(mcScalarAB);

                            localMatList.Remove(new MCMat(mcScalarAB.name));
                            localFctList.Remove(new MCFct(mcScalarAB.name));

                            // The scalar value is shown directly. The view button is offered only
                            // after a symbolic run.
                            labelScalarResult.Content = mcScalarAB.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                            labelEqualScalarResult.Visibility = Visibility.Visible;

                            if (mcObjPassed.symbolicChecked)
                            {
                                buttonViewOpResult.Visibility = Visibility.Visible;
                                labelEqual2.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                buttonViewOpResult.Visibility = Visibility.Hidden;
                                labelEqual2.Visibility = Visibility.Hidden;
                            }
                        }
                    }

                    // The result name is saved before the combo refresh and written back
                    // afterwards, so the box holds the same text once lists a and b show the new
                    // result.
                    string nameString = textBoxResultName.Text;

                    updateComboBoxVectorA();
                    updateData();

                    textBoxResultName.Text = nameString;
                }
                else if (mcObjPassed.rc == MCMat.MCMatError.EXCEPTION)
                {
                    MessageBox.Show("Exception aufgetreten!"
                        + "\r\n\nrc = [" + mcObjPassed.rc.ToString() + "]"
                        + "\r\n[" + mcObjPassed.excStr + "]", "Fehler");
                }
                else
                {
                    MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!"
                        + "\r\n\nrc = [" + mcObjPassed.rc.ToString() + "]"
                        + "\r\n" + mcObjPassed.excStr, "Fehler aufgetreten!");
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Exception aufgetreten!"
                        + "\r\n\r\n[" + exc.Message + "]", "Fehler");
            }
        }

        /*******************************************************************************/
        private void actionWorker(object obj_para)
        {
            MCObjPassed mcObjPassed = (MCObjPassed)obj_para;
            MCMat.MCMatError rc = MCMat.MCMatError.UNDEF;

            try
            {
                MCMat mcMatA = mcObjPassed.mcMatA_Passed;
                MCMat mcMatAB = mcObjPassed.mcMatAB;
                MCMat mcMatB = mcObjPassed.mcMatB;
                MCScalar mcScalarB = mcObjPassed.mcScalarB;
                // A simplifier over the local lists is created only for symbolic runs; the MCMat
                // routines receive null otherwise.
                MCExpressionSimplify tmpExpSimpl = (mcObjPassed.symbolicChecked)
                                                        ? new MCExpressionSimplify(localScalarList, localMatList, localFctList)
                                                        : null;


                // Each case checks that the operands it needs are present and otherwise reports
                // ERROR_UNKNOWN_METHOD, as the default case does for an index such as -1.
                switch ((MCVectorOpIndex)mcObjPassed.selectedIndex)
                {
                    case MCVectorOpIndex.crossProduct:
                        if (mcMatB != null && mcMatAB != null)
                            rc = MCMat.crossProduct3D(mcMatA, mcMatB, mcMatAB, tmpExpSimpl);
                        else
                            rc = MCMat.MCMatError.ERROR_UNKNOWN_METHOD;
                        break;

                    case MCVectorOpIndex.dotProduct:
                        // The dot product writes its scalar through a ref to the field of the
                        // passed object, not a local copy, so a replaced instance reaches
                        // showActionWorkerResult.
                        if (mcMatB != null && mcObjPassed.mcScalarAB != null)
                            rc = MCMat.dotProduct3D(mcMatA, mcMatB, ref mcObjPassed.mcScalarAB, tmpExpSimpl);
                        else
                            rc = MCMat.MCMatError.ERROR_UNKNOWN_METHOD;
                        break;

                    case MCVectorOpIndex.scalarMultiplication:
                        if (mcScalarB != null && mcMatAB != null)
                            rc = MCMat.scalarProduct3D(mcMatA, mcScalarB, mcMatAB, tmpExpSimpl);
                        else
                            rc = MCMat.MCMatError.ERROR_UNKNOWN_METHOD;
                        break;

                    case MCVectorOpIndex.addition:
                        if (mcMatB != null && mcMatAB != null)
                            rc = MCMat.add3D(mcMatA, mcMatB, mcMatAB, tmpExpSimpl);
                        else
                            rc = MCMat.MCMatError.ERROR_UNKNOWN_METHOD;
                        break;

                    case MCVectorOpIndex.subtraction:
                        if (mcMatB != null && mcMatAB != null)
                            rc = MCMat.minus3D(mcMatA, mcMatB, mcMatAB, tmpExpSimpl);
                        else
                            rc = MCMat.MCMatError.ERROR_UNKNOWN_METHOD;
                        break;

                    default:
                        rc = MCMat.MCMatError.ERROR_UNKNOWN_METHOD;
                        break;
                }
                                
                mcObjPassed.rc = rc;

                // Only successful symbolic runs go through MCExpressionPlausibility. A scalar
                // result has its string value replaced by the checked text, while a vector result
                // is passed whole to checkPlausibility.
                if (rc == MCMat.MCMatError.NOERROR && tmpExpSimpl != null)
                {
                    if (mcObjPassed.mcScalarAB != null)
                        mcObjPassed.mcScalarAB.str_value = new MCExpressionPlausibility(tmpExpSimpl, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL).checkPlausibility(mcObjPassed.mcScalarAB.str_value);
                    else if (mcMatAB != null)
                        new MCExpressionPlausibility(tmpExpSimpl, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL).checkPlausibility(mcMatAB);
                }

                // Any non-success code gets a generic message, overwriting nothing since excStr
                // starts empty.
                if (rc != MCMat.MCMatError.NOERROR)
                    mcObjPassed.excStr = "Die Operation konnte nicht durchgeführt werden!";
            }
            catch (Exception Exc)
            {
                mcObjPassed.excStr = Exc.Message;
                // Exceptions are split into cancellation and all others through
                // MCTask.isOperationCanceledException.
                mcObjPassed.rc = MCTask.isOperationCanceledException(Exc) ? MCMat.MCMatError.EXC_OPERATION_CANCELED : MCMat.MCMatError.EXCEPTION;
            }


            // Invoke blocks this worker until the UI thread has processed the result, and it runs
            // on every path, including after an exception.
            this.Dispatcher.Invoke(new showActionWorkerResultDelegate(showActionWorkerResult), mcObjPassed);
        }

        /*******************************************************************************/
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

                // Discards all work done in the dialog. The caller's lists were never modified,
                // because only the local copies were edited.
                mcMatA = null;
                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();

		        Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!"
                    + "\r\n\nMessage: [" + exc.Message + "]\r\n", "Exception!",
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /*******************************************************************************/
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                    return;

	            // Replaces the caller's list contents with the local items themselves, not with
	            // new copies. The later clearing of the local lists does not affect the caller's
	            // lists, since they are separate List objects.
	            pOrgScalarList.Clear();
                pOrgMatList.Clear();
                pOrgFctList.Clear();

                foreach (MCScalar s in localScalarList)
                    pOrgScalarList.Add(s);

                foreach (MCMat m in localMatList)
                    pOrgMatList.Add(m);

                foreach (MCFct f in localFctList)
                    pOrgFctList.Add(f);
		        
		        localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();

		        // Setting DialogResult lets the caller's ShowDialog return true.
		        DialogResult = true;

                this.mcMatA = null;

                Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!"
                    + "\r\n\nMessage: [" + exc.Message + "]\r\n", "Exception!",
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /*******************************************************************************/
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens the compiled help file at the keyword index entry for vector operations.
            // Escape goes through buttonCancel_Click with null event arguments, which that handler
            // never reads.
            if (e.Key == Key.F1)
            {
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Vektoroperationen");
            }
            else if (e.Key == Key.Escape)
                buttonCancel_Click(sender, null);
        }

        /*******************************************************************************/
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Closing is refused while MCTask.questionForCancellation returns true for the
                // running task.
                if (questionForCancellation())
                    e.Cancel = true;
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!"
                    + "\r\n\nMessage: [" + exc.Message + "]\r\n", "Exception!",
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
    }
}
