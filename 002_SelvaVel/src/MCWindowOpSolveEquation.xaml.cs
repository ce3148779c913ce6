/*
 * A dialog for solving an equation symbolically: the caller's scalars, matrices and functions are
 * copied into local lists, the user picks a variable and enters both sides of the equation, and a
 * background task solves it over those local lists. The result handler runs back on the UI thread
 * and stores the true solutions under the target name, as a matrix, function or scalar. It also
 * adds any new side-value scalars. A run is buttonAction_Click, then getAndCheckParameters, then
 * symbolicEquationActionWorker on a task, then showSymbolicEquationActionWorkerResult through the
 * Dispatcher. Every other button first asks questionForCancellation so nothing touches the shared
 * lists while a run is active. Apply copies the local lists back to the caller and keeps the
 * dialog open; OK hands over the local objects and closes; Cancel discards them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;

using System.Threading.Tasks;


namespace SelvaVel
{
    /// <summary>
    /// Interaktionslogik für MCWindowOpSolveEquation.xaml
    /// </summary>
    public partial class MCWindowOpSolveEquation : Window
    {
        const int Const_digitsForSideVariableName = 3;
        const int Const_MaxErrorCodesToDisplay = 20;

        /// <summary>
        /// The caller's lists. They are written only by Apply and OK, and emptied and refilled in
        /// place so the caller's references stay valid.
        /// </summary>
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;

        /// <summary>
        /// Working lists filled with getCopy in the constructor. Editors, the solver and result
        /// storage all operate on these, never on the caller's lists.
        /// </summary>
        private List<MCScalar> localScalarList;
        private List<MCMat> localMatList;
        private List<MCFct> localFctList;

        /// <summary>
        /// Set only by Apply, so Cancel and closing can report that the caller's lists were already
        /// changed.
        /// </summary>
        private Boolean dialogDataChanged;

        private MCOptions mcOpt;

        /// <summary>
        /// The equation of the latest run; the course and control overview dialogs read it, and the
        /// result handler undoes the variable swap on it.
        /// </summary>
        private MCEquation mcEquation;
        /// <summary>
        /// Column of true solutions from the last run, or null; reset at the start of every run and
        /// read by the result viewer.
        /// </summary>
        private MCMat mcMatSolutions;

        /// <summary>
        /// Carries the equation and target name to the worker and the return code plus exception
        /// text back to the UI thread. rc starts as UNDEF and excStr as empty, so the handler sees
        /// those unless the worker sets them.
        /// </summary>
        private class MCSymEquActionObjPassed
        {
            public MCEquation mcEquation;
            public String targetName;

            public MCEquation.MCEquError rc;
            public String excStr;

            public MCSymEquActionObjPassed()
            {
                this.mcEquation = null;
                this.targetName = string.Empty;

                this.rc = MCEquation.MCEquError.UNDEF;
                this.excStr = string.Empty;
            }
        }

        /// <summary>
        /// The running solve task, or null before the first run; questionForCancellation inspects
        /// it before any action.
        /// </summary>
        Task symEquActionWorker_Task = null;
        /// <summary>
        /// Cursor saved at construction and restored by dialogIsEnabled(true) after the wait
        /// cursor.
        /// </summary>
        Cursor orgCursor;

        /// <summary>
        /// Each of the three arguments may be null; the matching local list then just stays empty.
        /// </summary>
        public MCWindowOpSolveEquation(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
        {
            InitializeComponent();

            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(iconUri);

            orgCursor = this.Cursor;

            symEquActionWorker_Task = null;

            mcOpt = MCOptions.getMainOptionElement();

            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;

            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();

            dialogDataChanged = false;

            // Each of the four input boxes gets both small and capital Greek letter sets.
            textBox_fL.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBox_fL.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            textBox_fR.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBox_fR.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            textBoxSideValueVariable.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxSideValueVariable.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            // Defaults: right side "0" so the user only types the left side of fL = 0, target name
            // "xn", side-value variable "k".
            textBox_fR.Text = "0";
            textBoxTarget.Text = "xn";
            textBoxSideValueVariable.Text = "k";

            mcEquation = null;

            if (pOrgScalarList != null)
            {
                foreach (MCScalar o in pOrgScalarList)
                {
                    localScalarList.Add(o.getCopy());
                }
            }

            if (pOrgMatList != null)
            {
                foreach (MCMat o in pOrgMatList)
                {
                    localMatList.Add(o.getCopy());
                }
            }

            if (pOrgFctList != null)
            {
                foreach (MCFct o in pOrgFctList)
                {
                    localFctList.Add(o.getCopy());
                }
            }

            // The three view buttons stay off until a run produces data for them; side values
            // start unchecked.
            buttonViewResult.IsEnabled = false;
            buttonViewDataCourse.IsEnabled = false;
            buttonViewDataControl.IsEnabled = false;
            checkBoxWithSideValue.IsChecked = false;

            mcMatSolutions = null;
        }

        /// <summary>
        /// Fills both combo boxes once the controls exist and selects the placeholder at index 0 in
        /// each.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                fillComboBoxen();
                this.comboBoxVariable.SelectedIndex = 0;
                this.comboBoxFct.SelectedIndex = 0;
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" + "Message: [" + exc.Message.ToString() + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Rebuilds both combo boxes from the local lists while keeping the current selections and
        /// the left-side text.
        /// </summary>
        void fillComboBoxen()
        {
            // Restoring the function selection below fires comboBoxFct_SelectionChanged, which
            // overwrites textBox_fL with the function text; this saved text is put back at the end
            // to undo that.
            String lS = this.textBox_fL.Text;

            String selDiffVar = this.comboBoxVariable.SelectedItem?.ToString() ?? string.Empty;
            String selMCVectorFct = this.comboBoxFct.SelectedItem?.ToString() ?? string.Empty;

            this.comboBoxVariable.Items.Clear();
            this.comboBoxFct.Items.Clear();

            // Index 0 is always the placeholder; the selection handler ignores index 0, so it
            // never loads a function.
            this.comboBoxVariable.Items.Add("<keine Auswahl>");
            this.comboBoxFct.Items.Add("<keine Auswahl>");

            foreach (MCScalar e in localScalarList)
            {
                this.comboBoxVariable.Items.Add(e.name);
            }

            // Abstract functions are offered as variables to solve for, while substitutable
            // functions are offered as templates for the left side; functions of any other kind
            // appear in neither box.
            foreach (MCFct f in localFctList)
            {
                if (f.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT)
                {
                    this.comboBoxVariable.Items.Add(f.name);
                }
                else if (f.mcFctAbstract == MCFct.MCFctAbstract.DO_SUBSTITUTE)
                {
                    this.comboBoxFct.Items.Add(f.name);
                }
            }

            this.comboBoxVariable.SelectedItem = selDiffVar;
            this.comboBoxFct.SelectedItem = selMCVectorFct;

            this.textBox_fL.Text = lS;
        }

        /// <summary>
        /// Copies the chosen substitutable function's text into the left side. The name is looked
        /// up again in localFctList, so a name that has vanished since the refill gives an error
        /// message instead.
        /// </summary>
        private void comboBoxFct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((this.comboBoxFct.SelectedIndex > 0) && (this.comboBoxFct.SelectedItem != null))
                {
                    String fctName = this.comboBoxFct.SelectedItem.ToString();

                    MCFct hg = localFctList.Find(x => string.Compare(x.name, fctName) == 0);

                    if (hg == null)
                    {
                        MessageBox.Show("Die ausgewählte Funktion konnte nicht gefunden werden!", "Datenfehler!");
                        return;
                    }

                    textBox_fL.Text = hg.fctStr;      
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" + "Message: [" + exc.Message.ToString() + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        private void comboBoxFct_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click re-applies the current function even when the selection did not change;
            // the handler does not use the event arguments, so null is passed.
            comboBoxFct_SelectionChanged(sender, null);
        }

        /// <summary>
        /// Opens an editor for the entry typed or selected in the variable box: the function editor
        /// if a function has that name, otherwise the scalar editor. A confirmed edit rebuilds the
        /// combo boxes.
        /// </summary>
        private void comboBoxVariable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return;
                }

                String varName = this.comboBoxVariable.Text;

                Window window = null;

                if (localFctList.Find(x => string.Compare(x.name, varName) == 0) != null)
                {
                    window = new MCWindowDefFct(localScalarList, localMatList, localFctList, varName);
                }
                else 
                {
                    window = new MCWindowDefScalar(localScalarList, localMatList, localFctList, varName);
                }

                if ((window != null) && window.ShowDialog() == true)
                {
                    fillComboBoxen();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" + "Message: [" + exc.Message.ToString() + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        private void comboBoxVariables_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                String selVariableName = this.comboBoxVariable.SelectedItem?.ToString() ?? string.Empty;
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" + "Message: [" + exc.Message.ToString() + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Always yields a new equation; every problem found is appended to rcStr as a German line,
        /// and an empty rcStr means the input is usable. If the chosen variable is an abstract
        /// function, it is moved out of localFctList and replaced by a temporary scalar of the same
        /// name. Every caller must undo that with transferBackAbstractFct, whatever the outcome.
        /// </summary>
        private void getAndCheckParameters(out MCEquation cp, out String rcStr, String targetName)
        {
            rcStr = string.Empty;
            String str = string.Empty;

            cp = new MCEquation();

            String selVariableName = this.comboBoxVariable.SelectedItem?.ToString() ?? string.Empty;

            //
            //localScalarList ist hier immer gültig.
            //
            cp.xn = localScalarList.Find(x => string.Compare(x.name, selVariableName) == 0);

            // No scalar has that name; the selection may be an abstract function or the
            // placeholder, and the placeholder ends up as an error.
            if (cp.xn == null)
            {
                //
                //Bei den unbestimmten Funktionen wird es einen Scalar zugehörig dazu in der localScalarList geben.
                //
                cp.mcAbFct = localFctList.Find(x => string.Compare(x.name, selVariableName) == 0);

                if (cp.mcAbFct == null)
                {
                    rcStr += "- ungültige oder keine Variable ausgewählt.\r\n";
                }
                else
                {
                    // The solver looks for the unknown among scalars. The function is taken out
                    // and an INTERMEDIATE real scalar with its name is added, so the name exists
                    // once while solving.
                    localFctList.Remove(cp.mcAbFct);

                    cp.xn = new MCScalar(selVariableName, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
                    localScalarList.Add(cp.xn);
                }
            }

            // A fixed-value scalar is turned into a usable variable so it can be solved for; only
            // the dialog's local copy is changed.
            if (cp.xn?.isFixValue() ?? false)
            {
                cp.xn.setToUsableVariable();
            }

            if (this.textBox_fL.Text.Length == 0)
            {
                rcStr += "- Es wurde noch keine linke Seite der Gleichung eingegeben!\r\n";
            }

            if (this.textBox_fR.Text.Length == 0)
            {
                rcStr += "- Es wurde noch keine rechte Seite der Gleichung eingegeben!\r\n";
            }

            // Both sides are converted even when empty, because the empty-text errors are already
            // recorded in rcStr and the caller stops on them.
            cp.fL = new MCEquLRInfo(MCExpression.prepareForProcessing(this.textBox_fL.Text));
            cp.fR = new MCEquLRInfo(MCExpression.prepareForProcessing(this.textBox_fR.Text));

            cp.mcEquPurpose = MCEquation.MCEquPurpose.UNDEF;

            cp.solveWithSideValues = this.checkBoxWithSideValue.IsChecked ?? false;

            // The side-value name is checked only when side values are enabled. A name over 13
            // characters is rejected before isValidName runs; for example "k" passes the length
            // check, while a 14-character name only gets the length message.
            if (cp.solveWithSideValues == true)
            {
                str = string.Empty;

                cp.sideValueVarName = this.textBoxSideValueVariable.Text;

                if (cp.sideValueVarName.Length > 13)
                {
                    rcStr += "- Der Bezeichner für die Nebenwerte ist zu lang! - Das Maximum sind [" + 13.ToString() + "] Zeichen.\r\n";
                }

                else if (MCExpression.isValidName(cp.sideValueVarName, ref str, null, (int)MCOptions.MCForbiddenNames.KEYWORDS) != MCOptions.MCCheckIdentifierError.NONE)
                {
                    rcStr += str;
                }
            }

            // An empty target name is allowed and skips the check; the result handler then shows
            // results but stores nothing under a name.
            if (targetName.Length > 0)
            {
                str = string.Empty;

                if (MCExpression.isValidName(targetName, ref str, null, (int)MCOptions.MCForbiddenNames.KEYWORDS) != MCOptions.MCCheckIdentifierError.NONE)
                {
                    rcStr += str;
                }
            }
        }

        /// <summary>
        /// Undoes the swap from getAndCheckParameters. It puts the function back, drops the
        /// temporary scalar and clears the function reference, so a second call on the same equation
        /// does nothing; xn stays for getXnName in the result messages. It does nothing for a null
        /// equation or a plain scalar variable.
        /// </summary>
        private void transferBackAbstractFct(MCEquation mcEqu)
        {
            if ((mcEqu?.mcAbFct) != null)
            {
                localFctList.Add(mcEqu.mcAbFct);
                localScalarList.Remove(mcEqu.xn);

                mcEqu.mcAbFct = null;
            }
        }

        /// <summary>
        /// Opens the function editor for the selected template function, or with an empty name when
        /// the placeholder is selected; refills the boxes if it was confirmed.
        /// </summary>
        private void buttonDefFct_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return;
                }

                String selVarName = this.comboBoxFct.SelectedItem?.ToString() ?? string.Empty;

                if (new MCWindowDefFct(localScalarList, localMatList, localFctList, selVarName)?.ShowDialog() == true)
                {
                    fillComboBoxen();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n" + "[" + exc.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// Shows the stored solution column in the matrix data dialog; the dialog gets the value
        /// returned by getCopy, and nothing happens when no true solutions exist.
        /// </summary>
        private void buttonViewResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return;
                }

                if (this.mcMatSolutions == null)
                {
                    return;
                }

                MCWindowDefMatrixData dlg = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, this.mcMatSolutions.getCopy());
                dlg.ShowDialog();
                dlg.Dispose();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" + "Message: [" + exc.Message.ToString() + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The control overview needs solution data, which exists only after a run has set
        /// mcSolutions on the equation.
        /// </summary>
        private void buttonViewDataControl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return;
                }

                if (this.mcEquation?.mcSolutions != null)
                {
                    MCWindowOpSolveEquationControlOverview dlg = new MCWindowOpSolveEquationControlOverview(this.mcEquation);
                    dlg.ShowDialog();
                    dlg.Dispose();
                }
                else
                {
                    MessageBox.Show("Es liegen noch keine Lösungsdaten einer Berechnung vor!", "Hinweis!");
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n" + "[" + exc.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// The course overview needs the step description list of the last run's equation.
        /// </summary>
        private void buttonViewDataCourse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return;

                }

                if (this.mcEquation?.mcEquStepDescrList != null)
                {
                    MCWindowOpSolveEquationCourseOverview dlg = new MCWindowOpSolveEquationCourseOverview(this.mcEquation);
                    dlg.ShowDialog();
                    dlg.Dispose();
                }
                else
                {
                    MessageBox.Show("Es liegen noch keine Verlaufsdaten einer Berechnung vor!", "Hinweis!");
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n" + "[" + exc.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// Turns only the input controls off or on and switches the wait cursor. The action buttons
        /// stay enabled, which is why each of them calls questionForCancellation first. It also
        /// resets the MCTask cancellation source and token on every call.
        /// </summary>
        private void dialogIsEnabled(Boolean isEn)
        {
            this.comboBoxFct.IsEnabled = isEn;
            this.comboBoxVariable.IsEnabled = isEn;
            this.textBox_fL.IsEnabled = isEn;
            this.textBox_fR.IsEnabled = isEn;
            this.checkBoxWithSideValue.IsEnabled = isEn;

            if (isEn == true)
            {
                this.Cursor = orgCursor;
            }
            else
            {
                this.Cursor = Cursors.Wait;
            }

            MCTask.resetCtsAndToken();
        }

        /// <summary>
        /// Every action handler returns early when this returns true; the decision is made by
        /// MCTask from the current task, which may be null or finished.
        /// </summary>
        private Boolean questionForCancellation()
        {
            return MCTask.questionForCancellation(symEquActionWorker_Task, string.Empty);
        }

        /// <summary>
        /// Starts one solve run: clears previous results, validates the input, and on success hands
        /// the equation to a background task. Input errors and exceptions during setup undo the
        /// variable swap before reporting.
        /// </summary>
        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            MCEquation mcEqu = null;

            try
            {
                if (questionForCancellation())
                {
                    return;
                }

                String rcStr = string.Empty;

                // Old results are dropped before validation, so a failed attempt never leaves the
                // previous run's buttons or matrix usable.
                this.buttonViewResult.IsEnabled = false;
                this.buttonViewDataCourse.IsEnabled = false;
                this.buttonViewDataControl.IsEnabled = false;

                this.mcMatSolutions = null;

                String targetName = this.textBoxTarget.Text;

                getAndCheckParameters(out mcEqu, out rcStr, targetName);

                if (rcStr.Length > 0 || mcEqu == null)
                {
                    // Validation failed after a possible swap; the abstract function must be
                    // returned before the message, or it would stay missing from localFctList.
                    transferBackAbstractFct(mcEqu);
                    MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + rcStr, "Fehler");
                    return;
                }

                this.mcEquation = mcEqu;

                MCSymEquActionObjPassed objPassed = new MCSymEquActionObjPassed();

                objPassed.mcEquation = mcEquation;
                objPassed.targetName = targetName;

                // This disables the inputs and also calls MCTask.resetCtsAndToken, so it has to
                // come before StartNew reads MCTask.cancellationToken below.
                dialogIsEnabled(false);

                // The worker runs on a pool thread over the shared local lists; its result always
                // comes back through showSymbolicEquationActionWorkerResult on the UI thread.
                symEquActionWorker_Task = Task.Factory.StartNew(() => symbolicEquationActionWorker(objPassed), MCTask.cancellationToken);
            }

            catch (Exception exc)
            {
                dialogIsEnabled(true);
                // If getAndCheckParameters had already swapped the variable when the exception
                // came, this restores it; the out parameter is written before any check.
                transferBackAbstractFct(mcEqu);
                MessageBox.Show("Exception aufgetreten!\r\n\r\n" + "[" + exc.Message + "]", "Fehler");
            }
        }

        private delegate void showSymEquActionWorkerResultDelegate(MCSymEquActionObjPassed objPassed);

        /// <summary>
        /// Runs on the UI thread after every run, successful or not. It restores the controls and
        /// undoes the variable swap before storing anything in the local lists, then reports by
        /// return code. On success it stores the true solutions and new side-value scalars, and
        /// rebuilds the combo boxes only if something was written.
        /// </summary>
        private void showSymbolicEquationActionWorkerResult(MCSymEquActionObjPassed mcObjPassed)
        {
            Boolean fillComboBoxes = false;

            try
            {
                dialogIsEnabled(true);

                transferBackAbstractFct(this.mcEquation);

                String targetName = mcObjPassed.targetName;
                MCEquation.MCEquError rc = mcObjPassed.rc;
                this.mcEquation = mcObjPassed.mcEquation;

                // The course view needs sub-equations; a null list makes the comparison false, so
                // the button stays off.
                this.buttonViewDataCourse.IsEnabled = this.mcEquation?.mcEquationList?.Count > 0;

                if (rc == MCEquation.MCEquError.NONE)
                {
                    // All counts come from the equation: all computed solutions, those that pass
                    // their own conditions, and "any value" solutions.
                    Int32 nrSol = this.mcEquation.getNrOfAllSolutions();
                    Int32 trueSol = this.mcEquation.getNrOfTrueSolutions();
                    Int32 anySol = this.mcEquation.getNrOfAnySolutions();

                    this.buttonViewDataControl.IsEnabled = nrSol > 0;
                    this.buttonViewResult.IsEnabled = trueSol > 0;

                    // The message for arbitrary solutions is only informational; the code
                    // continues with the other cases below it.
                    if (anySol > 0)
                    {
                        MessageBox.Show("Die Gleichungs-Berechnung ist mit einer \"beliebigen\" Lösung für [" + this.mcEquation.getXnName() + "] zurückgekommen!\r\n" +
                                            "Es müssen lediglich die eventuellen Bedingungen " +
                                            ((anySol == 1) ? "dieses Lösungsfalls eingehalten werden. Näheres, auch die Bedingungen, sind für diese beliebige Lösung im \"Verlaufs\"-Dialog einsehbar." :
                                                           "dieser [" + anySol.ToString() + "] Lösungsfälle eingehalten werden. Näheres, auch die Bedingungen, sind für diese beliebigen Lösungen im \"Verlaufs\"-Dialog einsehbar."));
                    }

                    {
                        // No solution at all, or only solutions that fail their conditions, ends
                        // here with nothing stored; fillComboBoxes is still false, so the skipped
                        // refill loses nothing.
                        if (nrSol == 0)
                        {
                            MessageBox.Show("Die Gleichungs-Berechnung ist ohne konkrete Lösung für [" + this.mcEquation.getXnName() + "] zurückgekommen!");
                            return;
                        }
                        else if (trueSol == 0 && anySol == 0)
                        {
                            MessageBox.Show("Die Gleichungs-Berechnung ist ohne richtige Lösung für [" + this.mcEquation.getXnName() + "] zurückgekommen!\r\n" + "\nKeine der [" + nrSol.ToString() + "] berechneten Lösungen erfüllt die Bedingungen mit denen sie gefunden wurden!");
                            return;
                        }
                        else if (trueSol > 0)
                        {
                            // A trueSol × 1 matrix named after the target, filled in the order of
                            // the sub-equations and their solutions with each solution that
                            // isTrueSolution accepts for its own sub-equation; with two true
                            // solutions it is 2 × 1 with rows 0 and 1.
                            MCMat targetResultMat = new MCMat(targetName, trueSol, 1, false);
                            Int32 ii = 0;

                            foreach (MCEquation oneMCEqu in this.mcEquation.mcEquationList)
                            {
                                foreach (MCEquSolution oneMCSol in oneMCEqu.mcSolutions)
                                {
                                    if (oneMCSol.isTrueSolution(oneMCEqu) == true)
                                    {
                                        targetResultMat.m[ii++, 0] = oneMCSol.xn.getCopy();
                                    }
                                }
                            }

                            this.mcMatSolutions = targetResultMat;

                            // More than one true solution is stored as a matrix; exactly one is
                            // stored as a function if it is symbolic, or otherwise as a scalar,
                            // all under the target name.
                            if (trueSol > 1)
                            {
                                if (targetName.Length > 0)
                                {
                                    // Results are written only for a non-empty target name that
                                    // MCVarious.validationCheck accepts. An existing matrix of
                                    // that name receives the values through copyTo instead of
                                    // being replaced in the list.
                                    if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, targetResultMat) == true)
                                    {
                                        MCMat findMat = localMatList.Find(x => string.Compare(x.name, targetResultMat.name) == 0);

                                        if (findMat == null)
                                        {
                                            localMatList.Add(targetResultMat);
                                        }
                                        else
                                        {
                                            targetResultMat.copyTo(findMat);
                                        }

                                        // The Remove calls pass new objects with the target name;
                                        // they take out a scalar or function entry only as far as
                                        // those types' equality matches by name.
                                        localScalarList.Remove(new MCScalar(targetResultMat.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                                        localFctList.Remove(new MCFct(targetResultMat.name));

                                        fillComboBoxes = true;
                                    }
                                }
                            }
                            else
                            {
                                if (targetResultMat.m[0, 0].isSymbolic())
                                {
                                    // A symbolic single solution becomes a function whose text is
                                    // the solution's string value at high precision.
                                    MCFct targetResultFct = new MCFct(targetName, targetResultMat.m[0, 0].getStringValue(MCOptions.MCPrecision.HIGH));

                                    if (targetName.Length > 0)
                                    {
                                        if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, targetResultFct) == true)
                                        {
                                            MCFct findFct = localFctList.Find(x => string.Compare(x.name, targetResultFct.name) == 0);

                                            if (findFct == null)
                                            {
                                                localFctList.Add(targetResultFct);
                                            }
                                            else
                                            {
                                                targetResultFct.copyTo(findFct);
                                            }

                                            localScalarList.Remove(new MCScalar(targetResultFct.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                                            localMatList.Remove(new MCMat(targetResultFct.name));

                                            fillComboBoxes = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // A numeric single solution becomes a scalar with the target
                                    // name and that value.
                                    MCScalar targetResultScalar = new MCScalar(targetName, targetResultMat.m[0, 0]);

                                    if (targetName.Length > 0)
                                    {
                                        if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, targetResultScalar) == true)
                                        {
                                            MCScalar findSca = localScalarList.Find(x => string.Compare(x.name, targetResultScalar.name) == 0);

                                            if (findSca == null)
                                            {
                                                localScalarList.Add(targetResultScalar);
                                            }
                                            else
                                            {
                                                targetResultScalar.copyTo(findSca);
                                            }

                                            localFctList.Remove(new MCFct(targetResultScalar.name));
                                            localMatList.Remove(new MCMat(targetResultScalar.name));

                                            fillComboBoxes = true;
                                        }
                                    }
                                }
                            }
                        }

                        // Side-value scalars produced by the sub-equations are added only if no
                        // scalar of that name exists yet; existing scalars are left as they are.
                        // This also runs when only arbitrary solutions were found.
                        if (this.mcEquation.solveWithSideValues == true)
                        {
                            foreach (MCEquation oneMCEqu in this.mcEquation.mcEquationList)
                            {
                                foreach (MCScalar sv in oneMCEqu.createdSideValueScalarList)
                                {
                                    MCScalar findSca = localScalarList.Find(x => string.Compare(x.name, sv.name) == 0);

                                    if (findSca == null)
                                    {
                                        if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, sv) == true)
                                        {
                                            localScalarList.Add(sv);
                                            localFctList.Remove(new MCFct(sv.name));
                                            localMatList.Remove(new MCMat(sv.name));

                                            fillComboBoxes = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (rc == MCEquation.MCEquError.EXCEPTION)
                {
                    MessageBox.Show("Die Berechnung ist mit Fehlercode rc=[" + rc.ToString() + "] und Fehlertext [" + mcObjPassed.excStr + "] zurückgekommen!", "Exception beim Lösen der Gleichung!");
                }
                else if (rc == MCEquation.MCEquError.CANCELLED_BY_USER)
                {
                    MessageBox.Show("Die Berechnung ist mit Fehlercode rc=[" + rc.ToString() + "] zurückgekommen!", "Exception beim Lösen der Gleichung!");
                }
                else
                {
                    // Any other code lists each sub-equation's code, at most
                    // Const_MaxErrorCodesToDisplay of them. With 25 elements, lines for 0 to 19
                    // are written, then one ellipsis line, and the loop stops.
                    String msgTxt = "Die Gleichungs-Berechnung ist mit einem Fehlercode zurückgekommen!:\r\n" + "rc = [" + MCEquation.getRcToShow(rc) + "]\r\n";

                    if (this.mcEquation?.mcEquationList?.Count > 0)
                    {
                        Int32 nr = 0;

                        foreach (MCEquation oneMCEqu in this.mcEquation.mcEquationList)
                        {
                            if (nr < Const_MaxErrorCodesToDisplay)
                            {
                                msgTxt += "\r\nGlg.'s-Element" + "[" + nr.ToString() + "]: [" + oneMCEqu.getRcToShow() + "]";
                                if (oneMCEqu.additionalRcString.Length > 0)
                                {
                                    msgTxt += " | [" + oneMCEqu.additionalRcString + "]";
                                }
                            }
                            else
                            {
                                msgTxt += "\r\n" + "..." + " " + "..." + " " + "...";
                                break;
                            }

                            nr++;
                        }
                    }

                    MessageBox.Show(msgTxt, "Fehler!");
                }

                if (fillComboBoxes == true)
                {
                    fillComboBoxen();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Exception!");
            }
        }

        /// <summary>
        /// Runs on the task's thread: builds the solver over the local lists and solves the
        /// prepared equation, turning exceptions into return codes. The result object is then
        /// passed to the UI thread.
        /// </summary>
        private void symbolicEquationActionWorker(object obj_para)
        {
            MCSymEquActionObjPassed objPassed = (MCSymEquActionObjPassed)obj_para;

            try
            {
                MCExpressionEquation newExpEqu = new MCExpressionEquation(localScalarList, localMatList, localFctList);

                objPassed.rc = newExpEqu.solve(objPassed.mcEquation, 0);
            }
            catch (Exception exc)
            {
                // A cancellation exception becomes CANCELLED_BY_USER; any other exception becomes
                // EXCEPTION. Both keep the message for the result dialog.
                objPassed.rc = MCTask.isOperationCanceledException(exc) ? MCEquation.MCEquError.CANCELLED_BY_USER : MCEquation.MCEquError.EXCEPTION;
                objPassed.excStr = exc.Message;
            }

            // Invoke blocks the worker until the result handler has finished on the UI thread, and
            // it runs on both the normal and the exception path.
            this.Dispatcher.Invoke(new showSymEquActionWorkerResultDelegate(this.showSymbolicEquationActionWorkerResult), new object[] { objPassed });
        }


        /// <summary>
        /// Discards all local edits. DialogResult is true only if Apply was used before, since the
        /// caller's lists were changed then.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return;
                }

                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();

                this.DialogResult = dialogDataChanged;
                this.Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" + "Message: [" + exc.Message.ToString() + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Replaces the caller's lists with getCopy results of the local entries and keeps the
        /// dialog open on its own lists; dialogDataChanged records that the caller's data changed.
        /// </summary>
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return;
                }

                pOrgScalarList.Clear();
                pOrgMatList.Clear();
                pOrgFctList.Clear();

                foreach (MCScalar x in localScalarList)
                {
                    pOrgScalarList.Add(x.getCopy());
                }

                foreach (MCMat x in localMatList)
                {
                    pOrgMatList.Add(x.getCopy());
                }

                foreach (MCFct x in localFctList)
                {
                    pOrgFctList.Add(x.getCopy());
                }

                dialogDataChanged = true;
            }
            catch
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }     
        }

        /// <summary>
        /// Hands the local objects themselves to the caller's lists, then empties the local lists,
        /// which the closing dialog no longer needs.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return;
                }

                pOrgScalarList.Clear();
                pOrgMatList.Clear();
                pOrgFctList.Clear();

                foreach (MCScalar x in localScalarList)
                {
                    pOrgScalarList.Add(x);
                }

                foreach (MCMat x in localMatList)
                {
                    pOrgMatList.Add(x);
                }

                foreach (MCFct x in localFctList)
                {
                    pOrgFctList.Add(x);
                }

                localScalarList.Clear();
                localMatList.Clear();
                localFctList.Clear();
    
                this.DialogResult = true;
                this.Close();
            }
            catch
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }     
        }

        /// <summary>
        /// F1 opens the help file's keyword index for this topic; Escape goes through the cancel
        /// path, including its running-task check.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Lösen einer Gleichung");
                return;
            }

            if (e.Key == Key.Escape)
            {
                buttonCancel_Click(sender, null);        
            }
        }

        /// <summary>
        /// Closing, for example from the title bar, is blocked while questionForCancellation says a
        /// run must not be left. After an Apply the result is true even without OK.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    e.Cancel = true;
                    return;
                }

                if (dialogDataChanged == true)
                {
                    this.DialogResult = true;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" + "Message: [" + exc.Message.ToString() + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }     
        }
    }
}
