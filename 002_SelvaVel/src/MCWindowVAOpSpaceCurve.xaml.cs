/*
 * Lets the user pick a space curve from a working copy of the caller's scalar, matrix, function
 * and vector-analysis lists, then compute its characteristics in the background and show them.
 * These are the tangent T, dsdt, T0, kappa, N0, B0 and tau. The constructor fills the local lists
 * from the caller's lists through getCopy, and every edit and calculation afterwards works only on
 * those local lists. buttonAction_Click validates the input and starts symbolicActionWorker as a
 * Task; the worker hands its MCSymbolicObjPassed back to the UI thread through Dispatcher.Invoke,
 * where showSymbolicActionWorkerResult stores the results. Apply, OK and Cancel decide what
 * reaches the caller's lists, and most handlers first ask questionForCancellation so nothing
 * changes while a calculation runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using static SelvaVel.MCExpression;
using static SelvaVel.MCExpression.MCGreekSymbolLetter;
using static SelvaVel.MCExpressionEval;
using static SelvaVel.MCVarious;
using static SelvaVel.MCTask;

namespace SelvaVel
{
    /// <summary>
    /// Interaction logic for MCWindowVAOpSpaceCurve.xaml
    /// </summary>
    public partial class MCWindowVAOpSpaceCurve : Window
    {
        /// <summary>
        /// The caller's lists. Only buttonApply_Click and buttonOk_Click write to them; every other
        /// step reads and changes the local lists below.
        /// </summary>
        List<MCScalar> pOrgScalarList;
        List<MCMat> pOrgMatList;
        List<MCFct> pOrgFctList;
        List<VAElement> pOrgVAList;

        /// <summary>
        /// Working lists filled in the constructor. The child dialogs, the expression evaluator and
        /// the background worker all operate on these lists.
        /// </summary>
        List<MCScalar> localScalarList;
        List<MCMat> localMatList;
        List<MCFct> localFctList;
        List<VAElement> localVAList;

        /// <summary>
        /// Set by buttonApply_Click so that Window_Closing still reports DialogResult true after
        /// the user applied changes and then closed the window another way.
        /// </summary>
        Boolean dialogDataChanged;

        MCOptions mcOpt;
        MCExpressionEval mcExpressionEval;

        /// <summary>
        /// The space curve currently selected in comboBoxCurveName; it refers to an element of
        /// localVAList, or is null when nothing is selected or the selected curve was deleted.
        /// </summary>
        VASpaceCurve vaSpaceCurve;

        /// <summary>
        /// Package of the most recent background calculation, set in buttonAction_Click just before
        /// the task starts.
        /// </summary>
        MCWindowVAOpSpaceCurve.MCSymbolicObjPassed? mcObjPassed_global;
        /// <summary>
        /// The running or last background calculation; questionForCancellation passes it to MCTask
        /// to decide whether an action must wait.
        /// </summary>
        Task? symbolicActionWorker_Task;
        /// <summary>
        /// Cursor saved at construction so that dialogIsEnabled(true) can restore it after the wait
        /// cursor.
        /// </summary>
        Cursor orgCursor;

        public MCWindowVAOpSpaceCurve(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, List<VAElement> pOVAL, String name = "")
        {
            InitializeComponent();
            Uri resourceLocater = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            Icon = BitmapFrame.Create(resourceLocater);  // i.e. property in instance!

            // No calculation runs yet, so questionForCancellation finds no task until
            // buttonAction_Click starts one.
            this.mcObjPassed_global = null;
            this.symbolicActionWorker_Task = null;
             this.orgCursor = this.Cursor;

            mcOpt = MCOptions.getMainOptionElement();
            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;
            pOrgVAList = pOVAL;

            // The local lists get their own instances from getCopy of each original element, so
            // edits here do not reach the caller until Apply or OK.
            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();
            localVAList = new List<VAElement>();

            dialogDataChanged = false;

            vaSpaceCurve = null;

            textBox_Parameter.fillGreek(MCGreekLetterType.SMALL);
            textBox_Parameter.fillGreek(MCGreekLetterType.CAPITAL);

            textBox_T.fillGreek(MCGreekLetterType.CAPITAL);
            textBox_T.fillGreek(MCGreekLetterType.SMALL);

            textBox_dsdt_Name.fillGreek(MCGreekLetterType.SMALL);
            textBox_dsdt_Name.fillGreek(MCGreekLetterType.CAPITAL);

            textBox_T0.fillGreek(MCGreekLetterType.CAPITAL);
            textBox_T0.fillGreek(MCGreekLetterType.SMALL);

            textBox_N0.fillGreek(MCGreekLetterType.CAPITAL);
            textBox_N0.fillGreek(MCGreekLetterType.SMALL);

            textBox_kappa_Name.fillGreek(MCGreekLetterType.SMALL);
            textBox_kappa_Name.fillGreek(MCGreekLetterType.CAPITAL);

            textBox_B0.fillGreek(MCGreekLetterType.CAPITAL);
            textBox_B0.fillGreek(MCGreekLetterType.SMALL);

            textBox_tau_Name.fillGreek(MCGreekLetterType.SMALL);
            textBox_tau_Name.fillGreek(MCGreekLetterType.CAPITAL);


            // A null original list is skipped and leaves the matching local list empty.
            if (pOrgScalarList != null)
                foreach (MCScalar sc in pOrgScalarList)
                    localScalarList.Add(sc.getCopy());

            if (pOrgFctList != null)
                foreach (MCFct sc in pOrgFctList)
                    localFctList.Add(sc.getCopy());

            if (pOrgMatList != null)
                foreach (MCMat sc in pOrgMatList)
                    localMatList.Add(sc.getCopy());

            if (pOrgVAList != null)
                foreach (VAElement va in pOrgVAList)
                    localVAList.Add(va.getCopy());


            // The t and position-vector combo boxes are filled before the curve name is selected.
            // Selecting a curve runs fillWithCurveData, which sets the selection in those two
            // boxes by name.
            updateComboBox_t();
            updateComboBox_posVector();
            updateComboBox_CurveName(name);

            // With no preset name, updateComboBox_CurveName leaves nothing selected. Choosing the
            // first curve here fires comboBoxCurveName_SelectionChanged and so shows that curve's
            // data.
            if (name.Length == 0 && comboBoxCurveName.Items.Count > 0)
                comboBoxCurveName.SelectedIndex = 0;

            // The evaluator is built over the local lists, so parameter expressions see the local
            // scalars, matrices and functions, including ones added later in this dialog.
            this.mcExpressionEval = new MCExpressionEval(this.localScalarList, this.localMatList, this.localFctList);
        }

        /// <summary>
        /// Rebuilds the t combo box from every local scalar name and then assigns the earlier
        /// selection again by its text, so a refresh after a child dialog keeps the chosen variable
        /// where the name still exists.
        /// </summary>
        private void updateComboBox_t()
        {
            String curSelectedItem = comboBox_t.SelectedItem?.ToString();
            comboBox_t.Items.Clear();

            foreach (MCScalar sc in localScalarList)
                comboBox_t.Items.Add(sc.name);

            comboBox_t.SelectedItem = curSelectedItem;
        }

        /// <summary>
        /// Lists only position vectors that are not drafts, and keeps the previous selection by
        /// name as updateComboBox_t does.
        /// </summary>
        private void updateComboBox_posVector()
        {
            String curSelectedItem = comboBoxPosVectorName.SelectedItem?.ToString();
            comboBoxPosVectorName.Items.Clear();

            foreach (VAElement va in localVAList)
            {
                if (  (va.isPosVector()) && (va.isDraft == false) )
                    comboBoxPosVectorName.Items.Add(va.name);
            }

            comboBoxPosVectorName.SelectedItem = curSelectedItem;
        }


        /// <summary>
        /// Lists the non-draft space curves and selects the entry whose name equals name; with no
        /// match p stays -1 and the selection is cleared. Example: curves c1 and c2 with name "c2"
        /// give p = 1, while a name just deleted gives -1.
        /// </summary>
        private void updateComboBox_CurveName(String name)
        {
            Int32 p = -1;

            comboBoxCurveName.Items.Clear();

            foreach (VAElement va in localVAList)
            {
                if ((va.isSpaceCurve()) && (va.isDraft == false))
                {
                    comboBoxCurveName.Items.Add(va.name);

                    if (String.Compare(va.name, name) == 0)
                        p = comboBoxCurveName.Items.Count - 1;
                }
            }

            comboBoxCurveName.SelectedIndex = p;
        }


        /// <summary>
        /// Looks up the chosen name among the local space curves and makes it the current curve.
        /// Because the search also requires isSpaceCurve, the cast cannot meet another kind of
        /// element with the same name.
        /// </summary>
        private void comboBoxCurveName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBoxCurveName.SelectedIndex > -1 && comboBoxCurveName.SelectedItem != null)
                {
                    String curveName = comboBoxCurveName.SelectedItem.ToString();

                    this.vaSpaceCurve = (VASpaceCurve)localVAList.Find(x => x.isSpaceCurve() && String.Compare(x.name, curveName) == 0);

                    if (this.vaSpaceCurve != null)
                        fillWithCurveData(this.vaSpaceCurve);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }


        private void comboBoxPosVectorName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


        /// <summary>
        /// Also called with null arguments after the parameter or the scalar list changes. It shows
        /// the chosen scalar's text in textBox_Parameter and its displayed value in the label, and
        /// shows empty text when no scalar has that name.
        /// </summary>
        private void comboBox_t_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBox_t.SelectedIndex > -1 && comboBox_t.SelectedItem != null)
                {
                    String varName = comboBox_t.SelectedItem.ToString();
                    MCScalar sc = localScalarList.Find(x => String.Compare(x.name, varName) == 0);

                    textBox_Parameter.Text = sc?.getStringValue(MCOptions.MCPrecision.DISPLAY) ?? String.Empty;
                    label_Parameter_Value.Content = sc?.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY) ?? String.Empty;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }


        /// <summary>
        /// Counts the space curves before the name dialog opens and compares afterwards. Only a
        /// higher or lower count means the dialog created a curve, and the last space curve in the
        /// list is then taken as the new one.
        /// </summary>
        private void buttonNewCurve_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                    return;

                Int32 n = localVAList.Count(vaElement => vaElement.isSpaceCurve());
                // Template holding the position vector and parameter currently chosen in this
                // window; it is later written into the new curve.
                VASpaceCurve vaSpaceCurve0 = new VASpaceCurve();
                // The text of the position-vector combo box decides the vector; if no position
                // vector has that name, a stays null and rt becomes empty.
                vaSpaceCurve0.a = (VAPosVector)localVAList.Find(x => x.isPosVector() && String.Compare(x.name, this.comboBoxPosVectorName.Text) == 0);
                vaSpaceCurve0.rt = vaSpaceCurve0.a?.name ?? String.Empty;
                vaSpaceCurve0.t = this.comboBox_t.Text;

                MCWindowVADefUniversalName miwVADefUniversalName = new MCWindowVADefUniversalName(MCWindowVADefUniversalName.MCUniversalType.SPACECURVE, localScalarList,
                localMatList, localFctList, localVAList, null);

                miwVADefUniversalName.ShowDialog();

                if (n != localVAList.Count(vaElement => vaElement.isSpaceCurve()))
                {
                    VASpaceCurve vaSpaceCurveLast = (VASpaceCurve)localVAList.Last(vaElement => vaElement.isSpaceCurve());

                    if (vaSpaceCurve0 != null)
                    {
                        // The template carries no name of its own, so the name given in the dialog
                        // is saved before copyTo and put back afterwards.
                        String localName = vaSpaceCurveLast.name;
                        vaSpaceCurve0.copyTo(vaSpaceCurveLast);
                        vaSpaceCurveLast.name = localName;
                    }

                    // Refreshes the list and selects the new curve by name, which fills the dialog
                    // with its data.
                    updateComboBox_CurveName(vaSpaceCurveLast.name);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben!\r\nEs ist ein Fehler aufgetreten! :\r\n\r\n" + exc.Message, "Fehler");
            }
        }


        /// <summary>
        /// Deletes the element named in the curve combo box from the local list. It refuses an
        /// element of another kind with that name by throwing, so the catch block shows the
        /// message.
        /// </summary>
        private void buttonDeleteCurve_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                    return;

                String varName = comboBoxCurveName.Text;

                if (varName.Length > 0)
                {
                    VAElement? vaElement = localVAList.Find(x => String.Compare(x.name, varName) == 0);

                    if (vaElement != null)
                    {
                        if (vaElement.isSpaceCurve() == false)
                            throw new Exception("Das zu löschende Element [" + varName + "] ist keine Vektorfunktion - und kann hier nicht gelöscht werden!");

                        localVAList.Remove(vaElement);
                        // Forgets the current curve when it was the one removed, so later actions
                        // report that no curve is selected rather than using the removed element.
                        if (this.vaSpaceCurve == vaElement)
                            this.vaSpaceCurve = null;
                        // The removed name is no longer in the list, so this refresh leaves no
                        // curve selected.
                        updateComboBox_CurveName(varName);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben! :\r\n\r\n" + exc.Message, "Fehler");
            }
        }

        /// <summary>
        /// Shared double-click handler: the sender decides whether the position-vector dialog or
        /// the scalar dialog opens, preloaded with the text currently in that box.
        /// </summary>
        private void comboBox_AllOps_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                    return;

                string curSelText = ((ComboBox)sender).Text;

                if (sender == comboBoxPosVectorName)
                {
                    // The position-vector dialog receives the scalar list too, which is one reason
                    // the t list is refreshed after either dialog.
                    MCWindowVADefPosVector miwVADefPosVector = new MCWindowVADefPosVector(localScalarList, localMatList, localFctList, localVAList,
                    curSelText, null);

                    if (miwVADefPosVector.ShowDialog() == true)
                    {
                        updateComboBox_posVector();
                        comboBoxPosVectorName_SelectionChanged(null, null);
                    }
                }
                else if (sender == comboBox_t)
                {
                    MCWindowDefScalar miwScalarDefineSc = new MCWindowDefScalar(localScalarList, localMatList, localFctList, curSelText);
                    Boolean b = miwScalarDefineSc.ShowDialog() == true;
                }

                // Runs for both senders so that scalars added or changed in either child dialog
                // show up in the t list and the parameter display.
                updateComboBox_t();
                comboBox_t_SelectionChanged(null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }




        /// <summary>
        /// Clears all result fields first so nothing from the previous curve remains, then shows
        /// only the characteristics that exist. Vector results (T, T0, N0, B0) show their name and
        /// enable their view button. Scalar results (dsdt, kappa, tau) show name, text value, the
        /// second equals label and the displayed value.
        /// </summary>
        private void fillWithCurveData(VASpaceCurve vaCurve)
        {
            MCOptions mcOpt = MCOptions.getMainOptionElement();

            try
            {
                clearDialogResultElements();

                if (vaCurve != null)
                {
                    // Selection by name; if the curve's t or rt is not in the lists, the combo box
                    // keeps no matching selection.
                    this.comboBox_t.SelectedItem = vaCurve.t;
                    this.comboBoxPosVectorName.SelectedItem = vaCurve.rt;

                    if (vaCurve.vaCh != null)
                    {
                        VASpaceCurve.VACharacteristics vaCurveCh = vaCurve.vaCh;

                        if (vaCurveCh.T != null)
                        {
                            textBox_T.Text = vaCurveCh.T.name;
                            buttonView_T.IsEnabled = true;
                        }

                        if (vaCurveCh.dsdt != null)
                        {
                            textBox_dsdt_Name.Text = vaCurveCh.dsdt.name;
                            textBox_dsdt_Value.Text = vaCurveCh.dsdt.getStringValue(MCOptions.MCPrecision.DISPLAY);
                            label_dsdt_Equal2.Visibility = Visibility.Visible;
                            label_dsdt_Value.Content = vaCurveCh.dsdt.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                        }

                        if (vaCurveCh.T0 != null)
                        {
                            textBox_T0.Text = vaCurveCh.T0.name;
                            buttonView_T0.IsEnabled = true;
                        }

                        if (vaCurveCh.kappa != null)
                        {
                            textBox_kappa_Name.Text = vaCurveCh.kappa.name;
                            textBox_kappa_Value.Text = vaCurveCh.kappa.getStringValue(MCOptions.MCPrecision.DISPLAY);
                            label_kappa_Equal2.Visibility = Visibility.Visible;
                            label_kappa_Value.Content = vaCurveCh.kappa.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                        }

                        if (vaCurveCh.N0 != null)
                        {
                            textBox_N0.Text = vaCurveCh.N0.name;
                            buttonView_N0.IsEnabled = true;
                        }

                        if (vaCurveCh.B0 != null)
                        {
                            textBox_B0.Text = vaCurveCh.B0.name;
                            buttonView_B0.IsEnabled = true;
                        }

                        if (vaCurveCh.tau != null)
                        {
                            textBox_tau_Name.Text = vaCurveCh.tau.name;
                            textBox_tau_Value.Text = vaCurveCh.tau.getStringValue(MCOptions.MCPrecision.DISPLAY);
                            label_tau_Equal2.Visibility = Visibility.Visible;
                            label_tau_Value.Content = vaCurveCh.tau.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }


        /// <summary>
        /// Resets every result field to empty, hides the value labels and disables the four view
        /// buttons, which only fillWithCurveData enables again.
        /// </summary>
        private void clearDialogResultElements()
        {
            buttonView_T.IsEnabled = false;
            buttonView_T0.IsEnabled = false;
            buttonView_N0.IsEnabled = false;
            buttonView_B0.IsEnabled = false;

            textBox_T.Text = String.Empty;
            textBox_T0.Text = String.Empty;
            textBox_N0.Text = String.Empty;
            textBox_B0.Text = String.Empty;

            textBox_dsdt_Name.Text = String.Empty;
            textBox_kappa_Name.Text = String.Empty;
            textBox_tau_Name.Text = String.Empty;

            textBox_dsdt_Value.Text = String.Empty;
            label_dsdt_Equal2.Visibility = Visibility.Hidden;
            label_dsdt_Value.Content = String.Empty;
            textBox_kappa_Value.Text = String.Empty;
            label_kappa_Equal2.Visibility = Visibility.Hidden;
            label_kappa_Value.Content = String.Empty;
            textBox_tau_Value.Text = String.Empty;
            label_tau_Equal2.Visibility = Visibility.Hidden;
            label_tau_Value.Content = String.Empty;
        }

        /// <summary>
        /// Clear button behaviour that depends on textBox_T. If it holds a name, all seven name
        /// boxes are emptied; otherwise they are filled with default names. Example: a first click
        /// after a calculation empties T, T0, N0, B0, dsdt, κ and τ, and a second click puts the
        /// defaults back. Value fields are cleared and view buttons disabled either way.
        /// </summary>
        private void toggleClearDialogResultElements()
        {
            buttonView_T.IsEnabled = false;
            buttonView_T0.IsEnabled = false;
            buttonView_N0.IsEnabled = false;
            buttonView_B0.IsEnabled = false;

            if (textBox_T.Text.Length > 0)
            {
                textBox_T.Text = String.Empty;
                textBox_T0.Text = String.Empty;
                textBox_N0.Text = String.Empty;
                textBox_B0.Text = String.Empty;
                textBox_dsdt_Name.Text = String.Empty;
                textBox_kappa_Name.Text = String.Empty;
                textBox_tau_Name.Text = String.Empty;
            }
            else
            {
                textBox_T.Text = "T";
                textBox_T0.Text = "T0";
                textBox_N0.Text = "N0";
                textBox_B0.Text = "B0";
                textBox_dsdt_Name.Text = "dsdt";
                textBox_kappa_Name.Text = "κ";
                textBox_tau_Name.Text = "τ";
            }

            textBox_dsdt_Value.Text = String.Empty;
            label_dsdt_Equal2.Visibility = Visibility.Hidden;
            label_dsdt_Value.Content = String.Empty;
            textBox_kappa_Value.Text = String.Empty;
            label_kappa_Equal2.Visibility = Visibility.Hidden;
            label_kappa_Value.Content = String.Empty;
            textBox_tau_Value.Text = String.Empty;
            label_tau_Equal2.Visibility = Visibility.Hidden;
            label_tau_Value.Content = String.Empty;
        }



        // dialog items ==> mcsymtab:
        // checks corresponding data of dialog items
        private Boolean getDataItem(out VASpaceCurve? cp)
        {
            // Collects one message line per failed check, so the user sees all problems at once.
            // The method succeeds exactly when nothing was collected.
            String varName;
            String inputResults = String.Empty;

            // cp refers to the selected curve even when later checks fail, but the curve's fields
            // are only changed when every check passes.
            cp = null;

            try
            {
                if (this.vaSpaceCurve == null)
                {
                    inputResults += "- Es ist keine Raumkurve ausgewählt!\r\n";
                }
                else
                {
                    cp = this.vaSpaceCurve;
                }

                varName = comboBoxPosVectorName.Text;
                VAPosVector? a = (VAPosVector?)localVAList.Find(x => x.isPosVector() && String.Compare(x.name, varName) == 0);

                if (a == null)
                    inputResults += "- ungültiger oder kein Vector r(t) ausgewählt!\r\n";


                varName = comboBox_t.Text;
                MCScalar? sc = localScalarList.Find(x => String.Compare(x.name, varName) == 0);

                if (sc == null)
                    inputResults += "- ungültige oder keine Variable für Parameter t ausgewählt!\r\n";

                // A scalar marked as a fixed value is turned into a usable variable before being
                // used as the curve parameter. This happens even if other checks in this method
                // fail.
                if (sc?.isFixValue() == true)
                    sc.setToUsableVariable();

                // The parameter text is prepared and evaluated with the local symbol lists; an
                // empty result after preparation counts as a missing value.
                String parameterStr = MCExpression.prepareForProcessing(textBox_Parameter.Text);

                if (parameterStr.Length > 0)
                {
                    MCSymTab parameterSymTab = this.mcExpressionEval.eval(parameterStr);

                    if (!(parameterSymTab.isRealScalar()))
                    {
                        inputResults += "- Parameter t ist kein reeller Skalar!\r\n";
                    }
                    else
                    {
                        // The evaluated number is stored in the chosen scalar together with the
                        // prepared text, so comboBox_t_SelectionChanged can later show both.
                        if (sc != null)
                        {
                            sc.getNumericValueFrom(parameterSymTab.mcScalar);
                            sc.str_value = parameterStr;
                        }
                    }
                }
                else
                {
                    inputResults += "- Es ist kein Wert für Parameter t angegeben!\r\n";
                }


                if (inputResults.Length > 0)
                {
                    MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n" + "Es konnten nicht alle Felder fehlerfrei eingelesen werden!\r\n\r\n" + inputResults, "Fehler");
                }
                else
                {
                    // Binds the curve to the validated vector and parameter and marks it
                    // non-draft. After that, updateComboBox_CurveName and updateComboBox_posVector
                    // list it.
                    cp.a = a;
                    cp.rt = a?.name;
                    cp.t = sc?.name;
                    cp.isDraft = false;
                }
            }
            catch (Exception ex)
            {
                // Adding the exception text makes the return value false, so the caller does not
                // start a calculation.
                inputResults += "- Exception: " + ex.Message + "\r\n";
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }

            return inputResults.Length == 0; // OK bei leerem/fehlendem Ergebnis
        }


        /// <summary>
        /// Checks every name box that is not empty with MCExpression.isValidName. Empty boxes are
        /// allowed and later leave the matching result unnamed. Failed checks add a line prefixed
        /// with the field name to errStr, and any such line makes the result false after a message.
        /// </summary>
        private Boolean validationCheck(VASpaceCurve vaCurve)
        {
            String reVal = String.Empty;
            String errStr = String.Empty;
            Boolean rb = true;

            try
            {
                if (textBox_T.Text.Length > 0 && (MCExpression.isValidName(textBox_T.Text, ref reVal) != MCOptions.MCCheckIdentifierError.NONE))
                {
                    errStr += "T: " + reVal;
                }

                if (textBox_dsdt_Name.Text.Length > 0 && (MCExpression.isValidName(textBox_dsdt_Name.Text, ref reVal) != MCOptions.MCCheckIdentifierError.NONE))
                {
                    errStr += "dsdt: " + reVal;
                }

                if (textBox_T0.Text.Length > 0 && (MCExpression.isValidName(textBox_T0.Text, ref reVal) != MCOptions.MCCheckIdentifierError.NONE))
                {
                    errStr += "T0: " + reVal;
                }

                if (textBox_kappa_Name.Text.Length > 0 && (MCExpression.isValidName(textBox_kappa_Name.Text, ref reVal) != MCOptions.MCCheckIdentifierError.NONE))
                {
                    errStr += "kappa: " + reVal;
                }

                if (textBox_N0.Text.Length > 0 && (MCExpression.isValidName(textBox_N0.Text, ref reVal) != MCOptions.MCCheckIdentifierError.NONE))
                {
                    errStr += "N0: " + reVal;
                }

                if (textBox_B0.Text.Length > 0 && (MCExpression.isValidName(textBox_B0.Text, ref reVal) != MCOptions.MCCheckIdentifierError.NONE))
                {
                    errStr += "B0: " + reVal;
                }

                if (textBox_tau_Name.Text.Length > 0 && (MCExpression.isValidName(textBox_tau_Name.Text, ref reVal) != MCOptions.MCCheckIdentifierError.NONE))
                {
                    errStr += "tau: " + reVal;
                }


                if (errStr.Length > 0)
                {
                    MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + errStr, "Fehler");
                    rb = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }

            return rb; // OK bei true
        }

        /// <summary>
        /// Shared handler of the four view buttons: the sender selects which characteristic vector
        /// of the current curve is opened in the field-vector dialog. Nothing opens when the curve
        /// has no characteristics or that vector is missing.
        /// </summary>
        private void buttonViewVector_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                    return;

                if (this.vaSpaceCurve == null)
                    return;

                VAFieldVector? vaFV = null;

                if (sender == buttonView_T)
                {
                    vaFV = this.vaSpaceCurve.vaCh?.T;
                }
                else if (sender == buttonView_T0)
                {
                    vaFV = this.vaSpaceCurve.vaCh?.T0;
                }
                else if (sender == buttonView_N0)
                {
                    vaFV = this.vaSpaceCurve.vaCh?.N0;
                }
                else if (sender == buttonView_B0)
                {
                    vaFV = this.vaSpaceCurve.vaCh?.B0;
                }

                if (vaFV != null)
                {
                    MCWindowVADefFieldVector vaField = new MCWindowVADefFieldVector(localScalarList, localMatList, localFctList, localVAList, String.Empty, vaFV);
                    vaField.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }



        /// <summary>
        /// Blocked while a calculation runs; otherwise swaps between empty and default result names
        /// as toggleClearDialogResultElements does.
        /// </summary>
        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                    return;

                toggleClearDialogResultElements();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Turns the input controls on or off around a background calculation and swaps the wait
        /// cursor. It also resets MCTask's cancellation source. buttonAction_Click calls it just
        /// before Task.Factory.StartNew, so the new task gets the fresh MCTask.cancellationToken.
        /// </summary>
        private void dialogIsEnabled(Boolean isEn)
        {
            comboBoxCurveName.IsEnabled = isEn;
            comboBoxPosVectorName.IsEnabled = isEn;
            comboBox_t.IsEnabled = isEn;

            textBox_B0.IsEnabled = isEn;
            textBox_dsdt_Name.IsEnabled = isEn;
            textBox_kappa_Name.IsEnabled = isEn;
            textBox_N0.IsEnabled = isEn;
            textBox_Parameter.IsEnabled = isEn;
            textBox_T.IsEnabled = isEn;
            textBox_T0.IsEnabled = isEn;
            textBox_tau_Name.IsEnabled = isEn;

            checkBoxTransfer.IsEnabled = isEn;
            this.Cursor = (isEn == true ? orgCursor : Cursors.Wait);
            MCTask.resetCtsAndToken();
        }

        /// <summary>
        /// Delegates to MCTask with the running task and a question text. A true result tells the
        /// caller to drop the requested action, which every button handler, Window_KeyDown's cancel
        /// path and Window_Closing obey.
        /// </summary>
        private Boolean questionForCancellation()
        {
            String str = "Angewählter Vorgang nicht möglich! Symbolische Berechnung dauert noch an!" + "\r\n\r\nSoll die Berechnung abgebrochen werden?";

            return MCTask.questionForCancellation(this.symbolicActionWorker_Task, str);
        }

        /// <summary>
        /// Starts the calculation only after getDataItem and validationCheck both succeed. The
        /// &amp;&amp; stops validationCheck from running when getDataItem failed, so vaSpaceCurve
        /// is known to be set afterwards.
        /// </summary>
        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            MCWindowVAOpSpaceCurve.MCSymbolicObjPassed mcObjPassed;
            MCOptions mcOptions = MCOptions.getMainOptionElement();
            String excStr = String.Empty;

            try
            {
                if (questionForCancellation() == true)
                    return;

                VASpaceCurve? vaSpaceCurve; 

                if (!(getDataItem(out vaSpaceCurve) && validationCheck(vaSpaceCurve)))
                    return;

                // getDataItem may have stored a new value in the parameter scalar, so the
                // parameter display is refreshed before the run starts.
                this.comboBox_t_SelectionChanged(null, null);

                mcObjPassed = new MCSymbolicObjPassed();
                mcObjPassed.vaSpaceCurve = vaSpaceCurve;
                mcObjPassed_global = mcObjPassed;

                this.comboBoxCurveName.IsEnabled = false;

                // Must come before StartNew: it resets the MCTask token that the new task is
                // given.
                dialogIsEnabled(false);
                // The handler returns at once; the worker reports back through Dispatcher.Invoke
                // to showSymbolicActionWorkerResult, which enables the dialog again.
                this.symbolicActionWorker_Task = Task.Factory.StartNew(() => symbolicActionWorker(mcObjPassed), MCTask.cancellationToken);
                return;
            }
            catch (Exception ex)
            {
                // If starting fails, the dialog is enabled again here because no worker will call
                // showSymbolicActionWorkerResult.
                dialogIsEnabled(true);
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");

                return;
            }
        }


        /// <summary>
        /// Runs on the UI thread with the worker's package. It enables the dialog, attaches the
        /// computed characteristics to the curve and names them from the text boxes. It then
        /// refreshes the display, optionally saves the results into the local lists, stores the
        /// curve and finally reports a non-OK return code.
        /// </summary>
        private void showSymbolicActionWorkerResult(MCWindowVAOpSpaceCurve.MCSymbolicObjPassed mcObjPassed)
        {
            try
            {
                dialogIsEnabled(true);

                this.comboBoxCurveName.IsEnabled = true;

                MCOptions mcOptions = MCOptions.getMainOptionElement();

                VASpaceCurve.VASpaceCurveError rc = mcObjPassed.rc;
                VASpaceCurve? vaCurve = mcObjPassed.vaSpaceCurve;
                VASpaceCurve.VACharacteristics? vaCurCh = mcObjPassed.vaCurveCh;

                // The curve receives the new characteristics even when the return code is not OK;
                // in that case vaCurveCh may be null and the old results are replaced.
                if (vaCurve != null)
                    vaCurve.vaCh = vaCurCh;

                if (vaCurCh != null)
                {
                    // The user's names from the text boxes replace the names the calculation
                    // produced. An empty box gives an empty name, and the save methods below then
                    // skip that result.
                    if (vaCurCh.T != null) vaCurCh.T.name = textBox_T.Text;
                    if (vaCurCh.dsdt != null) vaCurCh.dsdt.name = textBox_dsdt_Name.Text;
                    if (vaCurCh.T0 != null) vaCurCh.T0.name = textBox_T0.Text;
                    if (vaCurCh.kappa != null) vaCurCh.kappa.name = textBox_kappa_Name.Text;
                    if (vaCurCh.N0 != null) vaCurCh.N0.name = textBox_N0.Text;
                    if (vaCurCh.B0 != null) vaCurCh.B0.name = textBox_B0.Text;
                    if (vaCurCh.tau != null) vaCurCh.tau.name = textBox_tau_Name.Text;
                }


                // Clears the result fields and refills them from the renamed objects, so the
                // displayed names match what may be saved next.
                fillWithCurveData(vaCurve);  // nach Berechnung gefundene Namensänderungen für Ausgabe

                // Only with the transfer box checked do the results become list entries: vectors
                // go into localVAList and scalars go into the function list as named functions.
                if (this.checkBoxTransfer.IsChecked == true)
                {
                    saveFieldVectorInLocalVAList(vaCurCh?.T);
                    saveScalarInLocalFctList(vaCurCh?.dsdt);
                    saveFieldVectorInLocalVAList(vaCurCh?.T0);
                    saveScalarInLocalFctList(vaCurCh?.kappa);
                    saveFieldVectorInLocalVAList(vaCurCh?.N0);
                    saveFieldVectorInLocalVAList(vaCurCh?.B0);
                    saveScalarInLocalFctList(vaCurCh?.tau);
                }

                if (vaCurve != null && vaCurve.name.Length > 0)
                {
                    // Adds the curve when no space curve with its name is in the local list;
                    // otherwise its content is copied into the listed one.
                    VASpaceCurve?  vaSpaceCurve0 = (VASpaceCurve?)localVAList.Find(x => x.isSpaceCurve() && String.Compare(x.name, vaCurve.name) == 0);

                    if (vaSpaceCurve0 == null)
                        localVAList.Add(vaCurve);
                    else
                        vaCurve.copyTo(vaSpaceCurve0);
                }

                if (rc != VASpaceCurve.VASpaceCurveError.OK)
                {
                    // A user cancellation, or a failure without exception text, is reported by its
                    // return code; otherwise the exception message from the worker is shown.
                    if (mcObjPassed.rc == VASpaceCurve.VASpaceCurveError.CANCELLED_BY_USER || mcObjPassed.excStr.Length == 0)
                        MessageBox.Show("Symbolische Tangenten- und Dreibein-Berechnung kehrt mit Fehlercode zurück!\r\n" + "[rc=" + mcObjPassed.rc.ToString() + "]", "Fehler aufgetreten!");
                    else
                        MessageBox.Show("Exception aufgetreten!\r\n\n" + mcObjPassed.excStr, "Fehler");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\n" + ex.Message, "Fehler");
            }
        }


        /// <summary>
        /// Signature that lets the worker marshal its package to showSymbolicActionWorkerResult
        /// through Dispatcher.Invoke.
        /// </summary>
        private delegate void showSymbolicActionWorkerResultDelegate(MCWindowVAOpSpaceCurve.MCSymbolicObjPassed objPassed);


        /// <summary>
        /// Runs on a Task thread while the dialog's inputs are disabled. It refreshes the
        /// evaluator's symbols from the local lists and lets the curve compute its characteristics
        /// over the parameter named in t. Return code and characteristics go into the shared
        /// package.
        /// </summary>
        private void symbolicActionWorker(Object obj_para)
        {
            MCWindowVAOpSpaceCurve.MCSymbolicObjPassed mcObjPassed = (MCSymbolicObjPassed)obj_para;
            String excStr = String.Empty;

            try
            {
                VASpaceCurve vaCurve = mcObjPassed.vaSpaceCurve;

                mcExpressionEval.fillSymbolList(localScalarList, localMatList, localFctList);
                mcObjPassed.rc = vaCurve.calc_Characteristics(mcExpressionEval, vaCurve.t, out mcObjPassed.vaCurveCh);
            }
            catch (Exception ex)
            {
                // An OperationCanceledException as recognised by MCTask becomes CANCELLED_BY_USER;
                // any other exception becomes EXCEPTION with its message kept for display.
                mcObjPassed.rc = MCTask.isOperationCanceledException(ex) ? VASpaceCurve.VASpaceCurveError.CANCELLED_BY_USER : VASpaceCurve.VASpaceCurveError.EXCEPTION;
                mcObjPassed.excStr = ex.Message;
            }

            // Reached on success and failure alike, so the UI is always re-enabled; Invoke blocks
            // this worker until the UI-thread handler returns.
            this.Dispatcher.Invoke(new showSymbolicActionWorkerResultDelegate(showSymbolicActionWorkerResult), mcObjPassed);
        }

        /// <summary>
        /// Stores a named result vector in localVAList. A missing name means it is added; an
        /// existing field vector of that name receives the content through copyTo and stays the
        /// listed object. An element of another kind with that name is replaced. Unnamed vectors
        /// are skipped.
        /// </summary>
        private void saveFieldVectorInLocalVAList(VAFieldVector? vaFV)
        {
            if (vaFV != null && vaFV.name.Length > 0)
            {
                VAElement? va0 = localVAList.Find(x => String.Compare(x.name, vaFV.name) == 0);

                if (va0 == null)
                {
                    localVAList.Add(vaFV);
                }
                else
                {
                    if (va0.isFieldVector())
                        vaFV.copyTo((VAFieldVector)va0);
                    else
                    {
                        localVAList.Remove(va0);
                        localVAList.Add(vaFV);
                    }
                }
            }
        }

        /// <summary>
        /// Saves a named scalar result as a function built from its name and its high-precision
        /// text. The function is placed only if MCVarious.validationCheck accepts it against all
        /// local lists. Returns the placement result, or null when skipped or rejected.
        /// </summary>
        private MCVarious.MCReg saveScalarInLocalFctList(MCScalar? sc)
        {
            if (sc == null || sc.name.Length == 0)
                return null;

            MCFct namedFct = new MCFct(sc.name, sc.getStringValue(MCOptions.MCPrecision.HIGH));

            if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, namedFct))
                return MCVarious.placeMCFctInList(localScalarList, localMatList, localFctList, namedFct);

            return null;
        }


        /// <summary>
        /// Replaces the contents of the caller's lists with getCopy of every local element. The
        /// dialog keeps working on its own instances afterwards, and dialogDataChanged makes the
        /// final DialogResult true.
        /// </summary>
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                    return;

                // The caller's lists are cleared in place, not replaced, so any code holding
                // references to them sees the new contents.
                pOrgFctList.Clear();
                pOrgMatList.Clear();
                pOrgScalarList.Clear();
                pOrgVAList.Clear();

                foreach (MCFct fct in localFctList)
                    pOrgFctList.Add(fct.getCopy());

                foreach (MCMat mat in localMatList)
                    pOrgMatList.Add(mat.getCopy());

                foreach (MCScalar sc in localScalarList)
                    pOrgScalarList.Add(sc.getCopy());

                foreach (VAElement va in localVAList)
                    pOrgVAList.Add(va.getCopy());

                this.dialogDataChanged = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }


        /// <summary>
        /// Discards the working lists and closes; the caller's lists keep whatever the last Apply
        /// wrote.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                    return;

                localFctList.Clear();
                localMatList.Clear();
                localScalarList.Clear();
                localVAList.Clear();
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }


        /// <summary>
        /// Hands the local elements themselves to the caller's lists without getCopy. The local
        /// lists are then emptied so this window no longer holds them, and the dialog closes with
        /// DialogResult true.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                    return;

                pOrgFctList.Clear();
                pOrgMatList.Clear();
                pOrgScalarList.Clear();
                pOrgVAList.Clear();

                foreach (MCFct fct in localFctList)
                    pOrgFctList.Add(fct);

                foreach (MCMat mat in localMatList)
                    pOrgMatList.Add(mat);

                foreach (MCScalar sc in localScalarList)
                    pOrgScalarList.Add(sc);

                foreach (VAElement va in localVAList)
                    pOrgVAList.Add(va);

                localFctList.Clear();
                localMatList.Clear();
                localScalarList.Clear();
                localVAList.Clear();

                this.DialogResult = true;
                this.Close();
            }
            catch
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }


        /// <summary>
        /// F1 opens the help file at a keyword; Escape acts like the cancel button, including its
        /// running-task check.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {  
            if (e.Key == Key.F1)
                System.Windows.Forms.Help.ShowHelp(null, @"MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Vektorfunktionen");
            else if (e.Key == Key.Escape)
                buttonCancel_Click(sender, null);
        }


        /// <summary>
        /// Runs however the window closes. A running calculation can keep the window open, and a
        /// previous Apply still reports DialogResult true to the caller.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    e.Cancel = true;
                    return;
                }

                if (this.dialogDataChanged == true)
                    this.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" + "\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }


        /// <summary>
        /// Carries the input curve to the background worker and the return code, exception text and
        /// characteristics back to the UI thread; one instance is created per run.
        /// </summary>
        private class MCSymbolicObjPassed
        {
            public VASpaceCurve vaSpaceCurve;
            public VASpaceCurve.VASpaceCurveError rc;
            public String excStr;
            public VASpaceCurve.VACharacteristics vaCurveCh;

            public MCSymbolicObjPassed()
            {
                vaSpaceCurve = null;
                vaCurveCh = null;
                // UNDEF stays until the worker sets a real return code.
                rc = VASpaceCurve.VASpaceCurveError.UNDEF;
                excStr = String.Empty;
            }

            /// <summary>
            /// Takes the curve and characteristics of another package but starts with a fresh UNDEF
            /// code and empty exception text.
            /// </summary>
            public MCSymbolicObjPassed(MCWindowVAOpSpaceCurve.MCSymbolicObjPassed org)
            {
                vaSpaceCurve = org.vaSpaceCurve;
                vaCurveCh = org.vaCurveCh;
                rc = VASpaceCurve.VASpaceCurveError.UNDEF;
                excStr = String.Empty;
            }
        }
    }
}
