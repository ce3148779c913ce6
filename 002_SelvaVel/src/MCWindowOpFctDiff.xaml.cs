/*
 * A WPF dialog that differentiates a function expression once or twice, either symbolically or
 * numerically, with respect to one or two variables chosen from scalars and abstract functions.
 * The constructor copies the caller's scalar, matrix and function lists into local lists.
 * Combo-box refills, sub-dialogs and stored results all work on these copies, and only Apply or OK
 * write them back into the caller's lists. The action button reads the inputs on the UI thread and
 * starts one background task with MCTask's token; that task hands its result object back through
 * the Dispatcher to a show-result method, which re-enables the controls and stores any named
 * result. For a numeric run, abstract functions picked as variables are moved into the scalar list
 * first and moved back afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;


namespace SelvaVel
{
    /// <summary>
    /// Interaktionslogik für MCWindowOpFctDiff.xaml
    /// </summary>
    public partial class MCWindowOpFctDiff : Window
    {

        #region "Klassenvariablen"

        /// <summary>
        /// The caller's scalar list. The dialog reads it once in the constructor and otherwise only
        /// clears and refills it in Apply and OK.
        /// </summary>
        private System.Collections.Generic.List<MCScalar> pOrgScalarList;
        /// <summary>
        /// Working copy of the scalars. Sub-dialogs, the expression objects and stored results all
        /// read and change this list, not the caller's.
        /// </summary>
        private List<MCScalar> localScalarList;
        private System.Collections.Generic.List<MCMat> pOrgMatList;
        private List<MCMat> localMatList;
        private System.Collections.Generic.List<MCFct> pOrgFctList;
        private List<MCFct> localFctList;
        /// <summary>
        /// One entry per name offered as a differentiation variable. A scalar entry has
        /// diffVarAbFct null. An abstract-function entry holds the function plus an intermediate
        /// real scalar of the same name. fillComboBoxen keeps existing entries and replaces one
        /// only when its kind changes.
        /// </summary>
        private List<MCNumericDerivativeParameters.MCElement> numElementList;

        /// <summary>
        /// Set by Apply. Cancel, Escape and closing the window turn it into the DialogResult, so an
        /// earlier Apply is still reported as a change.
        /// </summary>
        private bool dialogDataChanged;
        /// <summary>
        /// Last matrix result, shown by the view button. It is reset to null at the start of every
        /// calculation.
        /// </summary>
        private MCMat mcMatResult;

        /// <summary>
        /// Shared by updateNumericParameters, the numeric parameter dialog and the numeric worker.
        /// Its n counts the used slots of m, which are filled first variable first.
        /// </summary>
        private MCNumericDerivativeParameters mcParameters;

        /// <summary>
        /// Task handles stay set after their task ends. questionForCancellation receives both on
        /// every check.
        /// </summary>
        private Task numericActionWorker_Task;
        private Task symbolicActionWorker_Task;

        /// <summary>
        /// Saved so dialogIsEnabled(true) can undo the wait cursor.
        /// </summary>
        private Cursor orgCursor;

        #endregion

        /// <summary>
        /// The three lists are kept by reference for the later write-back. A null list is skipped
        /// here and leaves its local list empty.
        /// </summary>
        public MCWindowOpFctDiff(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
        {

            InitializeComponent();

            // set icon for application
            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(iconUri);


            // initialise variables
            orgCursor = this.Cursor;

            // Null task handles mean nothing has been started yet.
            numericActionWorker_Task = null;
            symbolicActionWorker_Task = null;

            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;

            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();
            numElementList = new List<MCNumericDerivativeParameters.MCElement>();

            dialogDataChanged = false;
            mcMatResult = null;

            mcParameters = new MCNumericDerivativeParameters();

            // Both the capital and the small Greek letter sets are filled, for the function text
            // box and for the target text box alike.
            this.textBoxFct.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            this.textBoxFct.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);

            this.textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            this.textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            // Default target name. A non-empty target makes a successful result get stored under
            // this name.
            this.textBoxTarget.Text = "D_Fct";


            // copy all given lists
            if (this.pOrgScalarList != null)
            {
                foreach (MCScalar tmpScalar in this.pOrgScalarList)
                {
                    // getCopy is used so that edits in this dialog leave the caller's objects
                    // untouched until Apply or OK.
                    this.localScalarList.Add(tmpScalar.getCopy());
                }
            }

            if (this.pOrgFctList != null)
            {
                foreach (MCFct tmpFct in this.pOrgFctList)
                {
                    this.localFctList.Add(tmpFct.getCopy());
                }
            }

            if (this.pOrgMatList != null)
            {
                foreach (MCMat tmpMat in this.pOrgMatList)
                {
                    this.localMatList.Add(tmpMat.getCopy());
                }
            }

            // The result widgets stay hidden until a calculation succeeds. buttonAction_Click
            // hides them again before each run.
            this.labelEqualResult.Visibility = System.Windows.Visibility.Hidden;
            this.buttonViewResult.Visibility = System.Windows.Visibility.Hidden;
            this.labelViewResult.Visibility = System.Windows.Visibility.Hidden;
            this.textBoxDerivative.Text = String.Empty;


        }// constructor


        /// <summary>
        /// Runs after the controls exist. It fills the combo boxes and then selects index 0, the
        /// "&lt;keine Auswahl&gt;" entry, in each box.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.fillComboBoxen();

                this.comboBoxFirstVar.SelectedIndex = 0;
                this.comboBoxSecondVar.SelectedIndex = 0;
                this.comboBoxFct.SelectedIndex = 0;
            }
            catch ( Exception ex )
            {
                // Errors are only reported in a message box, and the window opens anyway.
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                    "Message: [" + ex.Message + "]" + "\r\n" ,
                    "Exception!",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning
                );
            }

        }// Window_Loaded


        /// <summary>
        /// Rebuilds the three combo boxes from the local lists while keeping the current
        /// selections, matched by their text. Index 0 of each box always holds "&lt;keine
        /// Auswahl&gt;", which is why the handlers treat only SelectedIndex &gt; 0 as a real
        /// choice. Scalars and IS_ABSTRACT functions become variable choices, and DO_SUBSTITUTE
        /// functions become function choices. The method also brings numElementList up to date for
        /// every variable name it lists.
        /// </summary>
        private void fillComboBoxen()
        {
            // Resetting the function selection further down can make the function selection
            // handler overwrite this text box. The text is therefore saved here and put back at
            // the end, which keeps the user's own edits.
            string oldTextBoxFctEntry = this.textBoxFct.Text;


            // The selections are remembered as strings because Items.Clear below drops both the
            // items and the selection.
            string selFirstVar = this.comboBoxFirstVar.SelectedItem == null ? String.Empty : this.comboBoxFirstVar.SelectedItem.ToString();
            string selSecondVar = this.comboBoxSecondVar.SelectedItem == null ? String.Empty : this.comboBoxSecondVar.SelectedItem.ToString();
            string selFct = this.comboBoxFct.SelectedItem == null ? String.Empty : this.comboBoxFct.SelectedItem.ToString();

            
            this.comboBoxFirstVar.Items.Clear();
            this.comboBoxSecondVar.Items.Clear();
            this.comboBoxFct.Items.Clear();

            this.comboBoxFirstVar.Items.Add("<keine Auswahl>");
            this.comboBoxSecondVar.Items.Add("<keine Auswahl>");
            this.comboBoxFct.Items.Add("<keine Auswahl>");

            // Example: if "x" was an abstract function and is now a scalar, the existing entry has
            // diffVarAbFct set, so it is replaced by a scalar entry. An entry that is already a
            // scalar entry is kept as it is.
            foreach (MCScalar tmpScalar in this.localScalarList)
            {
                this.comboBoxFirstVar.Items.Add(tmpScalar.name);
                this.comboBoxSecondVar.Items.Add(tmpScalar.name);


                MCNumericDerivativeParameters.MCElement tmpElement = new MCNumericDerivativeParameters.MCElement();

                tmpElement.diffVarScalar = tmpScalar;

                MCNumericDerivativeParameters.MCElement foundElement = this.numElementList.Find(
                    delegate(MCNumericDerivativeParameters.MCElement x) { return String.Compare(x.diffVarScalar.name, tmpScalar.name) == 0; }
                );

                if (foundElement == null) this.numElementList.Add(tmpElement);
                else if (foundElement.diffVarAbFct != null) this.numElementList[this.numElementList.IndexOf(foundElement)] = tmpElement;
            }


            foreach (MCFct tmpFct in this.localFctList)
            {
                // Functions of any other abstract kind appear in neither box.
                if (tmpFct.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT)
                {
                    this.comboBoxFirstVar.Items.Add(tmpFct.name);
                    this.comboBoxSecondVar.Items.Add(tmpFct.name);



                    MCNumericDerivativeParameters.MCElement tmpElement = new MCNumericDerivativeParameters.MCElement();

                    tmpElement.diffVarAbFct = tmpFct;
                    // The function gets a matching intermediate real scalar.
                    // updateNumericParameters can then put that scalar into the scalar list in
                    // place of the function.
                    tmpElement.diffVarScalar = new MCScalar(tmpFct.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);

                    MCNumericDerivativeParameters.MCElement foundElement = this.numElementList.Find(
                        delegate(MCNumericDerivativeParameters.MCElement x) { return String.Compare(x.diffVarScalar.name, tmpFct.name) == 0; }
                    );

                    // This is the reverse case: an existing entry for this name is replaced only
                    // when it is a scalar entry. An existing function entry keeps its old objects.
                    if (foundElement == null) this.numElementList.Add(tmpElement);
                    else if (foundElement.diffVarAbFct == null) this.numElementList[this.numElementList.IndexOf(foundElement)] = tmpElement;
                }
                else if (tmpFct.mcFctAbstract == MCFct.MCFctAbstract.DO_SUBSTITUTE)
                {
                    this.comboBoxFct.Items.Add(tmpFct.name);
                }

            }


            // The items are plain strings, so a remembered name is found by equality. A name that
            // is no longer listed, or the empty string from a box that had nothing selected,
            // matches no item and leaves that box without a selection.
            this.comboBoxFirstVar.SelectedItem = selFirstVar;
            this.comboBoxSecondVar.SelectedItem = selSecondVar;
            this.comboBoxFct.SelectedItem = selFct;

            this.textBoxFct.Text = oldTextBoxFctEntry;

        }// fillComboBoxen


        /// <summary>
        /// Copies the stored expression of the selected function into the function text box. The
        /// event arguments are not used, so the double-click handler can pass null.
        /// </summary>
        private void comboBoxFct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Index 0 is the "<keine Auswahl>" entry and changes nothing, so a typed
                // expression is kept when no function is chosen.
                if (this.comboBoxFct.SelectedIndex > 0 && this.comboBoxFct.SelectedItem != null)
                {
                    string fctName = this.comboBoxFct.SelectedItem.ToString();
                    MCFct foundFct = this.localFctList.Find(
                        delegate(MCFct x) { return String.Compare(x.name, fctName) == 0; }
                    );
                    if (foundFct == null)
                    {
                        MessageBox.Show("Die ausgewählte Funktion konnte nicht gefunden werden!", "Datenfehler!");
                        return;
                    }
                    this.textBoxFct.Text = foundFct.fctStr;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                    "Message: [" + ex.Message + "]" + "\r\n" ,
                    "Exception!",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning
                );
            }

        }// comboBoxFct_SelectionChanged

        /// <summary>
        /// Running the selection handler again reloads the stored expression, undoing manual edits
        /// in the text box.
        /// </summary>
        private void comboBoxFct_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            this.comboBoxFct_SelectionChanged(sender, null);

        }// comboBoxFct_MouseDoubleClick


        /// <summary>
        /// Shared handler for both variable boxes. It rebuilds the preview label from whichever of
        /// the two boxes has a real selection.
        /// </summary>
        private void comboBoxVariables_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string firstVarName = this.comboBoxFirstVar.SelectedIndex > 0 ? this.comboBoxFirstVar.SelectedItem.ToString() : String.Empty;
                string secondVarName = this.comboBoxSecondVar.SelectedIndex > 0 ? this.comboBoxSecondVar.SelectedItem.ToString() : String.Empty;


                this.fillLabelDerivative(firstVarName, secondVarName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                    "Message: [" + ex.Message + "]" + "\r\n" ,
                    "Exception!",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning
                );
            }

        }// comboBoxVariables_SelectionChanged


        /// <summary>
        /// Opens the matching definition dialog for the name shown in the clicked box: the function
        /// dialog if a local function has that name, otherwise the scalar dialog. The local lists
        /// are passed in, so whatever the dialog saves lands in the working copies. The boxes are
        /// refilled only when the dialog returns true.
        /// </summary>
        private void comboBoxVariable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The method stops here while a task is still running and is left running, because
                // a sub-dialog would change lists that the task is reading.
                if (this.questionForCancellation() == true) return;

                string varName = ((ComboBox)sender).Text;


                Window wnd = null;

                MCFct foundFct = this.localFctList.Find(
                    delegate(MCFct x) { return String.Compare(x.name, varName) == 0; }
                );


                if (foundFct != null)
                {
                    wnd = new MCWindowDefFct(this.localScalarList, this.localMatList, this.localFctList, varName);
                }
                else
                {
                    wnd = new MCWindowDefScalar(this.localScalarList, this.localMatList, this.localFctList, varName);
                }

                if (wnd != null)
                {
                    if (wnd.ShowDialog() == true)
                    {
                        this.fillComboBoxen();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                    "Message: [" + ex.Message + "]" + "\r\n" ,
                    "Exception!",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning
                );
            }

        }// comboBoxVariable_MouseDoubleClick


        /// <summary>
        /// Only builds the preview text; no calculation happens here. Examples: first "x", second
        /// "y" gives "Diff2( f(...), x, y )". Only second "y" gives "Diff( f(...), y )". No
        /// selection gives an empty label.
        /// </summary>
        private void fillLabelDerivative(string firstVarName, string secondVarName)
        {

            string derivStr = String.Empty;

            if ((firstVarName.Length > 0) && (secondVarName.Length > 0))
            {
                derivStr = "Diff2( f(...), " + firstVarName + ", " + secondVarName + " )";
            }
            else if (firstVarName.Length > 0)
            {
                derivStr = "Diff( f(...), " + firstVarName + " )";
            }
            else if (secondVarName.Length > 0)
            {
                derivStr = "Diff( f(...), " + secondVarName + " )";
            }

            this.labelDerivative.Content = derivStr;

        }// fillLabelDerivative


        /// <summary>
        /// Checks the target name with MCExpression.isValidName, rejecting keywords. It shows the
        /// collected error text and returns false when any error code other than NONE comes back.
        /// </summary>
        private bool validationCheck(string targetName)
        {
            string errorStr = String.Empty;

            bool bResult = true;

            if (MCExpression.isValidName(targetName, ref errorStr, null, (int)MCOptions.MCForbiddenNames.KEYWORDS) != MCOptions.MCCheckIdentifierError.NONE)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + errorStr, "Fehler");
                bResult = false;
            }

            return bResult;

        }// validationCheck


        /// <summary>
        /// Undoes the moves made by updateNumericParameters. For each used slot that holds an
        /// abstract function missing from the function list, every scalar with that name is removed
        /// and the original function object is added back. n is then reset to 0, so a second call
        /// finds no slots and changes nothing. It runs after the parameter dialog, after a numeric
        /// result and when starting a calculation fails.
        /// </summary>
        private void transferBackAbstractFcts()
        {
            if (this.mcParameters == null) return;


            for (int i = 0; i < this.mcParameters.n; ++i)
            {
                if (this.mcParameters.isAbstractFct(i))
                {
                    if (this.localFctList.Contains(this.mcParameters.m[i].diffVarAbFct) == false)
                    {
                        this.localScalarList.RemoveAll(x => String.Compare(x.name, this.mcParameters.m[i].diffVarScalar.name) == 0);
                        this.localFctList.Add(this.mcParameters.m[i].diffVarAbFct);
                    }
                }
            }

            this.mcParameters.n = 0;


        }// transferBackAbstractFcts


        /// <summary>
        /// Fills mcParameters.m with the entries for the selected variables, the first variable
        /// first. Example: only the second box holds "t", so "t" lands in slot 0 and n becomes 1.
        /// An abstract function picked this way has its intermediate scalar added to the scalar
        /// list and its function removed, so lists and expression objects built afterwards see that
        /// name as a scalar. It throws when nothing is selected; callers catch the exception and
        /// show its message.
        /// </summary>
        private void updateNumericParameters()
        {
            if (this.mcParameters == null) return;


            string firstVarName = this.comboBoxFirstVar.SelectedIndex > 0 ? this.comboBoxFirstVar.SelectedItem.ToString() : String.Empty;
            string secondVarName = this.comboBoxSecondVar.SelectedIndex > 0 ? this.comboBoxSecondVar.SelectedItem.ToString() : String.Empty;

            if ((firstVarName.Length == 0) && (secondVarName.Length == 0))
            {
                throw new Exception("Es wurde noch keine Variable ausgewählt!" + "\r\n\r\n");
            }

            // Starting again from zero lets the method run several times without stacking entries.
            this.mcParameters.n = 0;

            int j;

            {
                j = this.mcParameters.n;

                if (firstVarName.Length > 0)
                {
                    this.mcParameters.m[j] = this.numElementList.Find(
                        delegate(MCNumericDerivativeParameters.MCElement x) { return String.Compare(x.diffVarScalar.name, firstVarName) == 0; }
                    );
                    if (this.mcParameters.m[j] == null)
                    {
                        // A null here means numElementList has no entry for a listed name.
                        throw new Exception("unerwartete Exception!" + " - 1. Variablenname [" + firstVarName + "]" + " ist weder als Skalar, noch als abstrakte Funktion eingetragen!");
                    }

                    this.mcParameters.n += 1;


                    if (this.mcParameters.isAbstractFct(j))
                    {
                        // The Contains check keeps a second call from adding the same scalar
                        // again.
                        if (this.localScalarList.Contains(this.mcParameters.m[j].diffVarScalar) == false)
                        {
                            this.localScalarList.Add(this.mcParameters.m[j].diffVarScalar);
                            this.localFctList.Remove(this.mcParameters.m[j].diffVarAbFct);
                        }
                    }
                }
            }


            {
                j = this.mcParameters.n;

                if (secondVarName.Length > 0)
                {
                    this.mcParameters.m[j] = this.numElementList.Find(
                        delegate(MCNumericDerivativeParameters.MCElement x) { return String.Compare(x.diffVarScalar.name, secondVarName) == 0; }
                    );
                    if (this.mcParameters.m[j] == null)
                    {
                        throw new Exception("unerwartete Exception!" + " - 2. Variablenname [" + secondVarName + "]" + " ist weder als Skalar, noch als abstrakte Funktion eingetragen!");
                    }

                    this.mcParameters.n += 1;


                    if (this.mcParameters.isAbstractFct(j))
                    {
                        if (this.localScalarList.Contains(this.mcParameters.m[j].diffVarScalar) == false)
                        {
                            this.localScalarList.Add(this.mcParameters.m[j].diffVarScalar);
                            this.localFctList.Remove(this.mcParameters.m[j].diffVarAbFct);
                        }
                    }
                }
            }

            // transfer missing numeric elements back as scalar variables
            foreach (MCNumericDerivativeParameters.MCElement tmpElement in this.numElementList)
            {
                if (tmpElement.diffVarAbFct != null)
                {
                    bool foundInList = false;

                    for (int i = 0; i < this.mcParameters.n; ++i)
                    {

                        if (String.Compare(tmpElement.diffVarAbFct.name, this.mcParameters.m[i].diffVarScalar.name) == 0)
                        {
                            foundInList = true;
                            break;
                        }

                    }// for ( i )

                    if (foundInList == false)
                    {
                        // transfer back
                        if ((this.localFctList.Contains(tmpElement.diffVarAbFct) == false) && this.localScalarList.Exists(x => Object.ReferenceEquals(x, tmpElement.diffVarScalar)))
                        {
                            this.localScalarList.RemoveAll(x => String.Compare(x.name, tmpElement.diffVarAbFct.name) == 0);
                            this.localFctList.Add(tmpElement.diffVarAbFct);
                        }
                    }
                }
            }


        }// updateNumericParameters


        /// <summary>
        /// The order matters. updateNumericParameters puts the selected abstract functions into the
        /// scalar list first, the parameter dialog then works with the lists in that state, and
        /// transferBackAbstractFcts restores them. The dialog's return value is ignored, and
        /// mcParameters keeps whatever the dialog changed in it.
        /// </summary>
        private void buttonNumericParameters_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (this.questionForCancellation() == true) return;

                // update mcParameters for the parameter dialog
                this.updateNumericParameters();


                MCWindowOpFctDiffNumericParameters wnd = new MCWindowOpFctDiffNumericParameters(
                    this.localScalarList,
                    this.localMatList,
                    this.localFctList,
                    this.mcParameters
                );
                wnd.ShowDialog();


                //pack all abstract fcts and put them back
                this.transferBackAbstractFcts();
            }
            catch (Exception ex)
            {
                // Also catches the "no variable selected" exception from updateNumericParameters.
                MessageBox.Show(ex.Message, "Exception!");
                return;
            }

        }// buttonNumericParameters_Click


        /// <summary>
        /// Opens the function definition dialog for the text of the current function selection,
        /// which is an empty string when nothing is selected. The boxes are refilled after OK so
        /// new or renamed functions appear.
        /// </summary>
        private void buttonDefFct_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation() == true) return;

                string fctString = this.comboBoxFct.SelectedItem == null ? String.Empty : this.comboBoxFct.SelectedItem.ToString();

                MCWindowDefFct wnd = new MCWindowDefFct(
                    this.localScalarList,
                    this.localMatList,
                    this.localFctList,
                    fctString
                );
                if (wnd.ShowDialog() == true)
                {
                    this.fillComboBoxen();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!" + "\r\n\r\n" + "[" + ex.Message + "]", "Fehler");
            }

        }//buttonDefFct_Click


        /// <summary>
        /// Shows the last matrix result. It does nothing while a task runs or before any matrix
        /// result exists.
        /// </summary>
        private void buttonViewResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation() == true) return;

                if (this.mcMatResult == null) return;

                // The local lists go to the matrix dialog along with the result, and the dialog is
                // disposed once it closes.
                MCWindowDefMatrixData wnd = new MCWindowDefMatrixData(this.localScalarList, this.localMatList, this.localFctList, this.mcMatResult);
                wnd.ShowDialog();
                wnd.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                    "Message: [" + ex.Message + "]" + "\r\n" ,
                    "Exception!",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning
                );
            }

        }// buttonViewResult_Click


        /// <summary>
        /// Locks the inputs and shows the wait cursor while a task runs, and undoes both
        /// afterwards. MCTask.resetCtsAndToken is called on both transitions. buttonAction_Click
        /// calls this before Task.Factory.StartNew, so each task starts with the token MCTask holds
        /// after this reset.
        /// </summary>
        private void dialogIsEnabled(bool isEn)
        {
            this.comboBoxFct.IsEnabled = isEn;
            this.comboBoxFirstVar.IsEnabled = isEn;
            this.comboBoxSecondVar.IsEnabled = isEn;
            this.checkBoxNumeric.IsEnabled = isEn;

            this.Cursor = isEn ? this.orgCursor : Cursors.Wait;

            MCTask.resetCtsAndToken();

        }// dialogIsEnabled


        /// <summary>
        /// Returns true when a task is still active, as judged by MCTask.questionForCancellation,
        /// and every caller then aborts its own action. Because of the short-circuiting ||, the
        /// symbolic task is checked only when the numeric check returns false. The numeric check is
        /// given an empty question text.
        /// </summary>
        private bool questionForCancellation()
        {
            string questionString = "Angewählter Vorgang nicht möglich! " + "Symbolische Berechnung dauert noch an!" + "\r\n\r\n" + "Soll die Berechnung abgebrochen werden?";

            return MCTask.questionForCancellation(this.numericActionWorker_Task, String.Empty)
                || MCTask.questionForCancellation(this.symbolicActionWorker_Task, questionString)
            ;


        }// questionForCancellation


        /// <summary>
        /// Gathers the inputs on the UI thread, prepares the chosen variables and starts either the
        /// numeric or the symbolic task. It returns right away, and the result comes back through
        /// the show-result methods. An empty target name is allowed: the result is then shown but
        /// not stored.
        /// </summary>
        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation() == true) return;

                MCOptions mcOptions = MCOptions.getMainOptionElement();

                this.labelEqualResult.Visibility = System.Windows.Visibility.Hidden;
                this.buttonViewResult.Visibility = System.Windows.Visibility.Hidden;
                this.labelViewResult.Visibility = System.Windows.Visibility.Hidden;
                this.textBoxDerivative.Text = String.Empty;
                // Clearing the old matrix result keeps the view button from showing a result from
                // an earlier run.
                this.mcMatResult = null;


                string newVarName = this.textBoxTarget.Text;

                if (newVarName.Length > 0)
                {
                    if (this.validationCheck(newVarName) == false)
                    {
                        this.Cursor = this.orgCursor;
                        return;
                    }
                }


                string firstVarName = this.comboBoxFirstVar.SelectedIndex > 0 ? this.comboBoxFirstVar.SelectedItem.ToString() : String.Empty;
                string secondVarName = this.comboBoxSecondVar.SelectedIndex > 0 ? this.comboBoxSecondVar.SelectedItem.ToString() : String.Empty;

                if ((firstVarName.Length == 0) && (secondVarName.Length == 0))
                {
                    throw new Exception("Es wurde noch keine Variable ausgewählt!" + "\r\n\r\n");
                }



                // setToUsableVariable changes the scalar object inside the local list. The change
                // therefore persists and is written back by Apply or OK.
                if (firstVarName.Length > 0)
                {
                    // set fixed variables free for the subsequently calls of all classes
                    MCScalar firstScalar = this.localScalarList.Find(x => String.Compare(x.name, firstVarName) == 0);
                    if (firstScalar != null)
                    {
                        if (firstScalar.isFixValue() == true) firstScalar.setToUsableVariable();
                    }
                }


                if (secondVarName.Length > 0)
                {
                    // set fixed variables free for the subsequently calls of all classes
                    MCScalar secondScalar = this.localScalarList.Find(x => String.Compare(x.name, secondVarName) == 0);
                    if (secondScalar != null)
                    {
                        if (secondScalar.isFixValue() == true) secondScalar.setToUsableVariable();
                    }
                }


                // In the numeric path, updateNumericParameters must run before
                // MCExpressionSimplify is built. The simplifier then receives lists in which the
                // selected abstract functions have already been turned into scalars.
                if (this.checkBoxNumeric.IsChecked == true)
                {
                    // ensure all necessary parameters are set
                    this.updateNumericParameters();

                    MCNumericObjPassed mcObjPassed = new MCNumericObjPassed();
                    // fill objPassed-Data
                    mcObjPassed.fctStr = this.textBoxFct.Text;
                    mcObjPassed.targetName = newVarName;
                    mcObjPassed.mcExpressionSimplify = new MCExpressionSimplify(this.localScalarList, this.localMatList, this.localFctList);


                    // Controls are disabled and the token is reset before the task starts; this
                    // order is what gives the task the fresh token.
                    this.dialogIsEnabled(false);

                    // start worker
                    this.numericActionWorker_Task = Task.Factory.StartNew(
                        () => this.numericActionWorker(mcObjPassed),
                        MCTask.cancellationToken
                    );
                }
                else
                {
                    // symbolic operation
                    MCSymbolicObjPassed mcObjPassed = new MCSymbolicObjPassed();
                    // fill objPassed-Data
                    mcObjPassed.fctStr = this.textBoxFct.Text;
                    mcObjPassed.targetName = newVarName;
                    // The symbolic path moves no abstract functions and needs no mcParameters. It
                    // passes the variable names directly.
                    mcObjPassed.mcExpressionSimplify = new MCExpressionSimplify(this.localScalarList, this.localMatList, this.localFctList);
                    mcObjPassed.firstVarName = firstVarName;
                    mcObjPassed.secondVarName = secondVarName;


                    this.dialogIsEnabled(false);

                    // start worker
                    this.symbolicActionWorker_Task = Task.Factory.StartNew(
                        () => this.symbolicActionWorker(mcObjPassed),
                        MCTask.cancellationToken
                    );
                }

            }
            catch (Exception ex)
            {
                // The controls are re-enabled even if they were never disabled. For a numeric run,
                // abstract functions that updateNumericParameters may already have moved are put
                // back.
                MessageBox.Show("Exception aufgetreten!" + "\r\n\n" + "[" + ex.Message + "]", "Fehler");

                this.dialogIsEnabled(true);

                if (this.checkBoxNumeric.IsChecked == true)
                {
                    //pack all abstract fcts and put them back
                    this.transferBackAbstractFcts();
                }
            }

        }// buttonAction_Click


        /// <summary>
        /// Carries the inputs of one numeric run to the worker and its outputs back. A new instance
        /// is made per run. The worker fills the output fields, and the UI thread reads them only
        /// after Dispatcher.Invoke hands the object over.
        /// </summary>
        private class MCNumericObjPassed
        {
            // input
            public string fctStr;

            public string targetName;
            public MCExpressionSimplify mcExpressionSimplify;

            // output
            public MCDerivative.MCDerivativeReturnCode rc;
            public string excStr;
            public MCSymTab r2;
            public MCScalar d_result;
            public MCMat A;



            public MCNumericObjPassed()
            {
                this.fctStr = String.Empty;

                this.targetName = String.Empty;
                this.mcExpressionSimplify = null;

                // UNDEF and a scalar 0.0 are the values the result handler sees if the worker
                // never overwrites them.
                this.rc = MCDerivative.MCDerivativeReturnCode.UNDEF;
                this.excStr = String.Empty;
                this.r2 = null;
                this.d_result = new MCScalar(0.0);
                this.A = null;
            }

        }// class MCNumericObjPassed


        /// <summary>
        /// The symbolic counterpart. It also carries the two variable names and returns an
        /// MCDerResult in place of a number or matrix.
        /// </summary>
        private class MCSymbolicObjPassed
        {
            // input
            public string fctStr;

            public string targetName;
            public MCExpressionSimplify mcExpressionSimplify;

            // output
            public MCDerivative.MCDerivativeReturnCode rc;
            public string excStr;
            public MCSymTab r2;
            public MCExpressionDerivative.MCDerResult mcDerResult;

            public string firstVarName;
            public string secondVarName;


            public MCSymbolicObjPassed()
            {
                this.fctStr = String.Empty;

                this.targetName = String.Empty;
                this.mcExpressionSimplify = null;

                this.rc = MCDerivative.MCDerivativeReturnCode.UNDEF;
                this.excStr = String.Empty;
                this.r2 = null;
                this.mcDerResult = null;

                this.firstVarName = String.Empty;
                this.secondVarName = String.Empty;
            }

        }// class MCSymbolicObjPassed



        /// <summary>
        /// Runs on a thread-pool thread. It prepares the expression string and simplifies it to a
        /// symbol table only if it contains a matrix. With a matrix result it calls the matrix form
        /// of the numeric derivative; with no table or a scalar table, it wraps the text in a
        /// function named "FctToDerive" and calls the scalar form. Any other table kind yields
        /// EXCEPTION with a message.
        /// </summary>
        private void numericActionWorker(object obj_para)
        {
            MCNumericObjPassed objPassed = (MCNumericObjPassed)obj_para;

            try
            {
                string fctStr_toProcess = MCExpression.prepareForProcessing(objPassed.fctStr);

                // set pointer to new expression-class
                MCExpressionSimplify tmpExpressionSimplify = objPassed.mcExpressionSimplify;

                MCExpressionEval expressionEval = new MCExpressionEval(tmpExpressionSimplify);


                MCSymTab r2 = tmpExpressionSimplify.containsMatrix(fctStr_toProcess)
                    ? tmpExpressionSimplify.simplify(fctStr_toProcess, 0)
                    : null
                ;
                string toSolStr = r2 == null ? fctStr_toProcess : r2.simplified_Str;


                // save for later use
                objPassed.r2 = r2;


                if ((r2 != null) && (r2.isMatrix() == true))
                {
                    // matrix calculation
                    this.mcParameters.mcMat = r2.mcMat;
                    // mcParameters is shared with the UI thread. Only one of mcMat and mcFct is
                    // set, which selects the matrix or scalar calculation.
                    this.mcParameters.mcFct = null;

                    objPassed.rc = MCDerivative.doNumericDerivativeCalculation(expressionEval, this.mcParameters, out objPassed.A);
                }
                else if ((r2 == null) || (r2.isScalar() == true))
                {
                    // scalar calculation
                    this.mcParameters.mcMat = null;
                    this.mcParameters.mcFct = new MCFct("FctToDerive", toSolStr);

                    objPassed.rc = MCDerivative.doNumericDerivativeCalculation(expressionEval, this.mcParameters, out objPassed.d_result);
                }
                else
                {
                    objPassed.rc = MCDerivative.MCDerivativeReturnCode.EXCEPTION;
                    objPassed.excStr = "Die Funktion ist weder eine Skalare Funktion noch wird eine Matrix berechnet!";
                }
            }
            catch (Exception ex)
            {
                // Cancellation through the token becomes USER_CANCEL. The result handler reports
                // that code through its generic error-code branch, not as an exception message.
                objPassed.rc = MCTask.isOperationCanceledException(ex) ? MCDerivative.MCDerivativeReturnCode.USER_CANCEL : MCDerivative.MCDerivativeReturnCode.EXCEPTION;
                objPassed.excStr = ex.Message;
            }
            finally
            {
                // Runs in finally, so the result handler is reached after success, failure and
                // cancellation alike. Dispatcher.Invoke is synchronous, so the worker thread waits
                // until the handler has finished on the UI thread.
                this.Dispatcher.Invoke(new showNumericActionWorkerResultDelegate(this.showNumericActionWorkerResult), new object[] { objPassed });
            }

        }// numericActionWorker


        private delegate void showNumericActionWorkerResultDelegate(MCNumericObjPassed objPassed);
        /// <summary>
        /// Runs on the UI thread. It first re-enables the dialog and moves abstract functions back.
        /// Validation and combo-box refills below then see the lists in their normal form.
        /// </summary>
        private void showNumericActionWorkerResult(MCNumericObjPassed objPassed)
        {
            try
            {
                this.dialogIsEnabled(true);

                //pack all abstract fcts and put them back
                this.transferBackAbstractFcts();


                MCOptions mcOptions = MCOptions.getMainOptionElement();

                MCSymTab r2 = objPassed.r2;
                string targetName = objPassed.targetName;
                MCDerivative.MCDerivativeReturnCode rc = objPassed.rc;



                // With NO_ERROR, the result kind follows the symbol table: a table with id
                // MCMatrix means a matrix result; no table, or a scalar table, means a number in
                // d_result.
                if (rc == MCDerivative.MCDerivativeReturnCode.NO_ERROR)
                {
                    // matrix calculation
                    if ((r2 != null) && (r2.id == MCSymTab.MCExprId.MCMatrix))
                    {
                        this.buttonViewResult.Visibility = System.Windows.Visibility.Visible;
                        this.labelEqualResult.Visibility = System.Windows.Visibility.Visible;
                        this.textBoxDerivative.Text = "Das Ergebnis ist eine Matrix.\n" + "Zur Ansicht drücken Sie den Ansichts-Button!";


                        this.mcMatResult = objPassed.A;
                        // The matrix takes the target name even when that name is empty; an empty
                        // name only skips the storing step below.
                        this.mcMatResult.name = targetName;


                        // An existing matrix with the same name gets the new values through copyTo
                        // and keeps its object; otherwise the result object itself is added. A
                        // scalar or function equal, by its type's Equals, to a new object of that
                        // name is then removed from its list.
                        if ((targetName.Length > 0) && (MCVarious.validationCheck(this.localScalarList, this.localMatList, this.localFctList, this.mcMatResult) == true))
                        {
                            MCMat tmpMCMat = this.localMatList.Find(x => String.Compare(x.name, targetName) == 0);
                            if (tmpMCMat == null) this.localMatList.Add(this.mcMatResult);
                            else this.mcMatResult.copyTo(tmpMCMat);


                            this.localScalarList.Remove(new MCScalar(targetName, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                            this.localFctList.Remove(new MCFct(targetName));


                            this.fillComboBoxen();

                        }// if ( targetName.Length > 0 )
                    }
                    else
                    {
                        // scalar calculation
                        if ((r2 == null) || (r2.isScalar() == true))
                        {
                            // The value is wrapped in a scalar named after the target, so the same
                            // object serves for display and for storing.
                            MCScalar destScalar = new MCScalar(targetName, objPassed.d_result);


                            this.textBoxDerivative.Text = destScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);

                            this.labelEqualResult.Visibility = System.Windows.Visibility.Visible;
                            this.labelViewResult.Visibility = System.Windows.Visibility.Visible;
                            this.labelViewResult.Content = destScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);


                            if ((targetName.Length > 0) && (MCVarious.validationCheck(this.localScalarList, this.localMatList, this.localFctList, destScalar) == true))
                            {
                                MCScalar tmpMCScalar = this.localScalarList.Find(x => String.Compare(x.name, destScalar.name) == 0);
                                if (tmpMCScalar == null) this.localScalarList.Add(destScalar);
                                else destScalar.copyTo(tmpMCScalar);


                                this.localFctList.Remove(new MCFct(destScalar.name));
                                this.localMatList.Remove(new MCMat(destScalar.name));


                                this.fillComboBoxen();

                            }// if ( targetName.Length > 0 )
                        }
                    }// calculation
                }
                else if (rc == MCDerivative.MCDerivativeReturnCode.EXCEPTION)
                {
                    // EXCEPTION carries the worker's message. Every other code, including
                    // USER_CANCEL, is shown by its name in the branch below.
                    MessageBox.Show(objPassed.excStr, "Exception!");
                    this.textBoxDerivative.Text = "kein Ergebnis!";
                }
                else
                {
                    MessageBox.Show("Die Ableitungs-Methode ist mit einem Fehlercode zurückgekommen!:\r\n" + "[rc = " + rc.ToString() + "]", "Fehler!");
                    this.textBoxDerivative.Text = "kein Ergebnis!";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception!");
                this.textBoxDerivative.Text = "kein Ergebnis!";
                return;
            }
        }// showNumericActionWorkerResult


        /// <summary>
        /// The symbolic counterpart of numericActionWorker. It uses the same preparation and matrix
        /// detection, but calls MCExpressionDerivative's derive or deriveTwice on the expression
        /// string or the matrix. The result stays in objPassed.mcDerResult, which is null when
        /// neither a scalar nor a matrix table was found.
        /// </summary>
        private void symbolicActionWorker(object obj_para)
        {
            MCSymbolicObjPassed objPassed = (MCSymbolicObjPassed)obj_para;

            try
            {
                string fctStr_toProcess = MCExpression.prepareForProcessing(objPassed.fctStr);

                // set pointer to new expression-class
                MCExpressionSimplify tmpExpressionSimplify = objPassed.mcExpressionSimplify;

                MCExpressionEval expressionEval = new MCExpressionEval(tmpExpressionSimplify);


                MCSymTab r2 = tmpExpressionSimplify.containsMatrix(fctStr_toProcess)
                    ? tmpExpressionSimplify.simplify(fctStr_toProcess, 0)
                    : null
                ;
                string toSolStr = r2 == null ? fctStr_toProcess : r2.simplified_Str;


                string firstVarName = objPassed.firstVarName;
                string secondVarName = objPassed.secondVarName;


                // save for later use
                objPassed.r2 = r2;


                // Preset to NO_ERROR; only the "neither scalar nor matrix" branches and the catch
                // block replace it.
                objPassed.rc = MCDerivative.MCDerivativeReturnCode.NO_ERROR;

                MCExpressionDerivative tmpExpressionDerivative = new MCExpressionDerivative(tmpExpressionSimplify);
                MCExpressionDerivative.MCDerResult derResult2 = null;



                // possible that firstVarName has length = 0; <= derive once with second var
                if ((firstVarName.Length > 0) && (secondVarName.Length > 0))
                {
                    if ((r2 == null) || (r2.isScalar() == true))
                    {
                        // deriveTwice receives the first variable before the second, in the order
                        // shown in the preview label.
                        derResult2 = tmpExpressionDerivative.deriveTwice(toSolStr, firstVarName, secondVarName, true, true);
                    }
                    else if ((r2 != null) && (r2.isMatrix() == true))
                    {
                        // derive matrix
                        derResult2 = tmpExpressionDerivative.deriveTwice(r2.mcMat, firstVarName, secondVarName, true, true);
                    }
                    else
                    {
                        objPassed.rc = MCDerivative.MCDerivativeReturnCode.EXCEPTION;
                        objPassed.excStr = "Die Funktion ist weder eine skalare Funktion noch wird eine Matrix berechnet!";
                    }
                }
                else
                {
                    // Example: first "" and second "y" gives derive(toSolStr, "y"). With only the
                    // first variable set, that variable is used unchanged.
                    if (secondVarName.Length > 0) firstVarName = secondVarName;

                    if ((r2 == null) || (r2.isScalar() == true))
                    {
                        derResult2 = tmpExpressionDerivative.derive(toSolStr, firstVarName, true, true);
                    }
                    else if ((r2 != null) && (r2.isMatrix() == true))
                    {
                        // derive matrix
                        derResult2 = tmpExpressionDerivative.derive(r2.mcMat, firstVarName, true, true);
                    }
                    else
                    {
                        objPassed.rc = MCDerivative.MCDerivativeReturnCode.EXCEPTION;
                        objPassed.excStr = "Die Funktion ist weder eine skalare Funktion noch wird eine Matrix berechnet!";
                    }
                }
                objPassed.mcDerResult = derResult2;
            }
            catch (Exception ex)
            {
                objPassed.rc = MCTask.isOperationCanceledException(ex) ? MCDerivative.MCDerivativeReturnCode.USER_CANCEL : MCDerivative.MCDerivativeReturnCode.EXCEPTION;
                objPassed.excStr = ex.Message;
            }
            finally
            {
                // As in the numeric worker, the handler always runs on the UI thread, and this
                // thread waits for it to finish.
                this.Dispatcher.Invoke(new showSymbolicActionWorkerResultDelegate(this.showSymbolicActionWorkerResult), new object[] { objPassed });
            }

        }// symbolicActionWorker


        private delegate void showSymbolicActionWorkerResultDelegate(MCSymbolicObjPassed objPassed);

        /// <summary>
        /// Shows a symbolic result. A string result is stored as a function under the target name
        /// and is then evaluated once to show its value. A matrix result is handled like the
        /// numeric matrix case. Abstract functions are not moved back here because the symbolic
        /// path never moved them.
        /// </summary>
        private void showSymbolicActionWorkerResult(MCSymbolicObjPassed objPassed)
        {
            // Marks the evaluation step below. If that step throws, the exception is swallowed
            // without a message, and the derivative text already shown stays visible.
            bool eatException = false;

            try
            {
                this.dialogIsEnabled(true);


                MCOptions mcOptions = MCOptions.getMainOptionElement();

                MCSymTab r2 = objPassed.r2;
                string targetName = objPassed.targetName;
                string firstVarName = objPassed.firstVarName;
                string secondVarName = objPassed.secondVarName;
                MCExpressionDerivative.MCDerResult derResult2 = objPassed.mcDerResult;
                MCDerivative.MCDerivativeReturnCode rc = objPassed.rc;



                if (rc == MCDerivative.MCDerivativeReturnCode.NO_ERROR)
                {
                    if (derResult2.isString() == true)
                    {
                        this.textBoxDerivative.Text = derResult2.str;


                        MCFct destFct = new MCFct(targetName, derResult2.str);
                        // An existing function with the target name is overwritten through copyTo;
                        // otherwise the new function is added. A scalar or matrix equal to a new
                        // object of that name is then removed.
                        if ((targetName.Length > 0) && (MCVarious.validationCheck(this.localScalarList, this.localMatList, this.localFctList, destFct) == true))
                        {
                            MCFct tmpMCFct = this.localFctList.Find(x => String.Compare(x.name, destFct.name) == 0);
                            if (tmpMCFct == null) this.localFctList.Add(destFct);
                            else destFct.copyTo(tmpMCFct);


                            this.localScalarList.Remove(new MCScalar(destFct.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                            this.localMatList.Remove(new MCMat(destFct.name));


                            this.fillComboBoxen();
                        }// if ( targetName.Length > 0 )


                        // evaluate point, to check derivative
                        eatException = true;
                        // Evaluates the derivative text with the same simplifier and therefore the
                        // current variable values. The value label is shown only when the outcome
                        // is a scalar.
                        MCSymTab retSymTab_res = new MCExpressionEval(objPassed.mcExpressionSimplify).eval(derResult2.str, 0);

                        if (retSymTab_res.isScalar() == true)
                        {
                            this.labelEqualResult.Visibility = System.Windows.Visibility.Visible;
                            this.labelViewResult.Visibility = System.Windows.Visibility.Visible;
                            this.labelViewResult.Content = retSymTab_res.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                        }
                        // Reached only when the evaluation succeeded. After this point, exceptions
                        // are shown as usual.
                        eatException = false;
                    }
                    else if (derResult2.isMatrix() == true)
                    {
                        this.buttonViewResult.Visibility = System.Windows.Visibility.Visible;
                        this.labelEqualResult.Visibility = System.Windows.Visibility.Visible;
                        this.textBoxDerivative.Text = "Das Ergebnis ist eine Matrix.\n" + "Zur Ansicht drücken Sie den Ansichts-Button!";


                        // The matrix from the derivative result is kept as is and renamed. The
                        // view button shows it, and it is stored when the target is valid.
                        this.mcMatResult = derResult2.mcMat;
                        this.mcMatResult.name = targetName;


                        if ((targetName.Length > 0) && (MCVarious.validationCheck(this.localScalarList, this.localMatList, this.localFctList, this.mcMatResult) == true))
                        {
                            MCMat tmpMCMat = this.localMatList.Find(x => String.Compare(x.name, targetName) == 0);
                            if (tmpMCMat == null) this.localMatList.Add(this.mcMatResult);
                            else this.mcMatResult.copyTo(tmpMCMat);


                            this.localScalarList.Remove(new MCScalar(targetName, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                            this.localFctList.Remove(new MCFct(targetName));


                            this.fillComboBoxen();

                        }// if ( targetName.Length > 0 )
                    }//if ( derResult2.isString() == true )
                }
                else if (rc == MCDerivative.MCDerivativeReturnCode.EXCEPTION)
                {
                    MessageBox.Show(objPassed.excStr, "Exception!");
                    this.textBoxDerivative.Text = "kein Ergebnis!";
                }
                else
                {
                    MessageBox.Show("Die Ableitungs-Methode ist mit einem Fehlercode zurückgekommen!:\r\n" + "[rc = " + rc.ToString() + "]", "Fehler!");
                    this.textBoxDerivative.Text = "kein Ergebnis!";
                }
            }
            catch (Exception ex)
            {
                // After a swallowed evaluation failure, the "kein Ergebnis!" text is also skipped,
                // so the derivative string stays in the box.
                if (eatException == false)
                {
                    MessageBox.Show(ex.Message, "Exception!");
                    this.textBoxDerivative.Text = "kein Ergebnis!";
                }
            }
        }// showSymbolicActionWorkerResult


        /// <summary>
        /// Writes the state back while the dialog stays open. The caller's list objects are cleared
        /// and refilled with fresh copies, so further edits here do not reach the objects the
        /// caller now holds. dialogDataChanged then makes a later Cancel or close report true.
        /// </summary>
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation() == true) return;

                this.pOrgFctList.Clear();
                this.pOrgMatList.Clear();
                this.pOrgScalarList.Clear();


                foreach (MCFct tmpFct in this.localFctList)
                {
                    this.pOrgFctList.Add(tmpFct.getCopy());
                }

                foreach (MCMat tmpMat in this.localMatList)
                {
                    this.pOrgMatList.Add(tmpMat.getCopy());
                }

                foreach (MCScalar tmpScalar in this.localScalarList)
                {
                    this.pOrgScalarList.Add(tmpScalar.getCopy());
                }


                this.dialogDataChanged = true;
            }
            catch
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }

        }// buttonApply_Click


        /// <summary>
        /// Discards the working copies and closes. DialogResult reflects an earlier Apply, whose
        /// writes stay in the caller's lists. Closing raises Window_Closing, which asks about
        /// running tasks once more.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation() == true) return;

                this.localFctList.Clear();
                this.localMatList.Clear();
                this.localScalarList.Clear();
                this.numElementList.Clear();


                // Setting DialogResult on a window opened with ShowDialog also ends the dialog;
                // Close follows it.
                this.DialogResult = this.dialogDataChanged;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                    "Message: [" + ex.Message + "]" + "\r\n" ,
                    "Exception!",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning
                );
            }

        }// buttonCancel_Click


        /// <summary>
        /// Hands the working objects themselves to the caller, without copying, after clearing the
        /// caller's lists. Clearing the local lists afterwards empties only this dialog's
        /// containers; the objects now held by the caller stay untouched.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation() == true) return;

                this.pOrgFctList.Clear();
                this.pOrgMatList.Clear();
                this.pOrgScalarList.Clear();


                foreach (MCFct tmpFct in this.localFctList)
                {
                    this.pOrgFctList.Add(tmpFct);
                }

                foreach (MCMat tmpMat in this.localMatList)
                {
                    this.pOrgMatList.Add(tmpMat);
                }

                foreach (MCScalar tmpScalar in this.localScalarList)
                {
                    this.pOrgScalarList.Add(tmpScalar);
                }



                this.localFctList.Clear();
                this.localMatList.Clear();
                this.localScalarList.Clear();
                this.numElementList.Clear();


                this.DialogResult = true;
                this.Close();
            }
            catch
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }

        }// buttonOk_Click


        /// <summary>
        /// F1 opens the compiled help file at the keyword index for the differentiation topic.
        /// Escape goes through the Cancel handler, so it also asks about running tasks and reports
        /// an earlier Apply.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                System.Windows.Forms.Control ctrl = null;
                string keyword = "Differenzieren";

                System.Windows.Forms.Help.ShowHelp(ctrl, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, keyword);
            }
            else if (e.Key == Key.Escape)
            {
                this.buttonCancel_Click(sender, null);
            }

        }// Window_KeyDown


        /// <summary>
        /// Also runs when the window is closed by its title bar. A running task that is not to be
        /// cancelled vetoes the close. An earlier Apply turns into DialogResult true, matching what
        /// Cancel reports.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (this.questionForCancellation() == true)
                {
                    e.Cancel = true;
                    return;
                }

                if (this.dialogDataChanged == true)
                {
                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                    "Message: [" + ex.Message + "]" + "\r\n" ,
                    "Exception!",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Warning
                );
            }

        }// Window_Closing


    }// class MCWindowOpFctDiff
}// SelvaVel
