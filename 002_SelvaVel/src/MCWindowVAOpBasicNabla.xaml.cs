/*
 * Lets the user apply one of five differential operators (gradient or Laplacian of a scalar field,
 * divergence, curl or Laplacian of a vector field) to a field chosen from a list, either
 * numerically or symbolically. The constructor copies the caller's four lists (scalars, matrices,
 * functions, field elements), and every later edit, sub-dialog and stored result works only on
 * those local copies. A click on the action button builds an MCSymbolicObjPassed from the controls
 * through getDataItem and checks it with validationCheck. The object then goes to
 * symbolicActionWorker on a Task, and the worker hands it back through the Dispatcher to
 * showSymbolicActionWorkerResult, which shows the result and may store it under the target name.
 * Apply and OK write the local lists back to the caller's lists, and each user action first asks
 * questionForCancellation about the running task.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;

using System.Numerics;
using MCNumerics;
using MCPhysics;
using static SelvaVel.MCExpression;

namespace SelvaVel
{
    /// <summary>
    /// MCWindowVAOpBasicNabla.xaml 
    /// </summary>
    public partial class MCWindowVAOpBasicNabla : Window
    {
        /// <summary>
        /// Carries one calculation from the UI thread to the worker and back: the inputs (the
        /// field, the operator type, the numeric flag and the target name) and the outputs (the
        /// result field, the status code and the exception text).
        /// </summary>
        private class MCSymbolicObjPassed
        {
            /// <summary>
            /// Operand for GRAD_OM and LAP_OM; getDataItem fills either Om or F, never both.
            /// </summary>
            public VAScalarField Om;
            /// <summary>
            /// Operand for DIV_F, ROT_F and LAP_F.
            /// </summary>
            public VAVectorField F;
            /// <summary>
            /// UNDEF until getDataItem picks an operator; validationCheck rejects UNDEF.
            /// </summary>
            public VANabla.VANabla_Type vaNablaType;
            /// <summary>
            /// Status written by the worker: NO_ERROR before the operator runs, and
            /// CANCELLED_BY_USER, EXCEPTION or ERROR_UNDEFINED_METHOD when it fails.
            /// </summary>
            public VANabla.VANablaError rc;
            /// <summary>
            /// Message of a caught exception. When it is empty, showSymbolicActionWorkerResult
            /// shows only the status code.
            /// </summary>
            public string excStr;
            /// <summary>
            /// True means no simplifier is built, so VANabla receives a null simplifier object.
            /// </summary>
            public bool numeric;
            /// <summary>
            /// Set by div and by the scalar Laplacian.
            /// </summary>
            public VAScalarField resultOm;
            /// <summary>
            /// Set by grad, by rot and by the vector Laplacian.
            /// </summary>
            public VAVectorField resultF;
            /// <summary>
            /// Text of the target box. When it is not empty, a successful result is renamed to it
            /// and stored in the local field list.
            /// </summary>
            public string targetName;
            /// <summary>
            /// Starts every field at UNDEF, null or empty, so validationCheck can tell which inputs
            /// getDataItem failed to fill.
            /// </summary>
            public MCSymbolicObjPassed() 
            { 
                Om = null; 
                F = null;
                vaNablaType=VANabla.VANabla_Type.UNDEF;
                rc = VANabla.VANablaError.UNDEF;
                excStr = string.Empty;
                numeric = false;
                resultOm = null;
                resultF = null;
                targetName = string.Empty;
            }
            /// <summary>
            /// Copy kept in mcObjForView for the view button: it shares the operand and result
            /// objects with org, but resets rc and excStr.
            /// </summary>
            public MCSymbolicObjPassed(MCSymbolicObjPassed org)
            {
                Om      = org.Om;
                F       = org.F;
                vaNablaType = org.vaNablaType;
                rc = VANabla.VANablaError.UNDEF;
                excStr = string.Empty;
                numeric = org.numeric;
                resultOm = org.resultOm;
                resultF = org.resultF;
                targetName = org.targetName;
            }
        }

        /// <summary>
        /// Signature used with Dispatcher.Invoke to run showSymbolicActionWorkerResult on the UI
        /// thread.
        /// </summary>
        private delegate void showSymbolicActionWorkerResultDelegate(MCSymbolicObjPassed objPassed);

        /// <summary>
        /// The caller's lists. They are changed only by buttonApply_Click and buttonOk_Click, which
        /// clear and refill them.
        /// </summary>
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;
        private List<VAElement> pOrgVAList;

        /// <summary>
        /// Working copies. Sub-dialogs, coordinate-system registration and stored results change
        /// only these until Apply or OK.
        /// </summary>
        private List<MCScalar> localScalarList;
        private List<MCMat> localMatList;
        private List<MCFct> localFctList;
        private List<VAElement> localVAList;
        /// <summary>
        /// Set by Apply so that Window_Closing reports DialogResult true even when the window is
        /// then closed through Cancel or Escape.
        /// </summary>
        private bool dialogDataChanged;

        private MCOptions mcOpt;

        /// <summary>
        /// The most recent calculation, or null before the first one. Every handler passes it to
        /// questionForCancellation before acting.
        /// </summary>
        private Task symbolicActionWorker_Task;
        /// <summary>
        /// Last successful calculation, opened by buttonViewResult_Click. It is cleared on failure
        /// and on typing in the target box.
        /// </summary>
        private MCSymbolicObjPassed mcObjForView;
        /// <summary>
        /// Cursor to restore when dialogIsEnabled(true) ends the wait cursor.
        /// </summary>
        private Cursor orgCursor;

        // ----------------------------------------------------------
        // ----------------------------------------------------------
        public MCWindowVAOpBasicNabla(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, List<VAElement> pOVAL)
        {
            // Icon loaded from a pack URI resource of the application.
            InitializeComponent();
            Uri icon_ico_uri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(icon_ico_uri);

            // No task yet, so questionForCancellation has nothing running to ask about.
            symbolicActionWorker_Task = null;
            orgCursor = this.Cursor;

            mcOpt = MCOptions.getMainOptionElement();

            // The references are kept so Apply and OK can later clear and refill these very list
            // objects.
            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;
            pOrgVAList = pOVAL;

            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();
            localVAList = new List<VAElement>();

            dialogDataChanged = false;
            mcObjForView = null;

            textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            // Default target name. Because it is not empty, a successful result is stored under
            // "D_Nabla" unless the user clears or changes the box.
            textBoxTarget.Text = "D_Nabla";

            // Wir benötigen lokale Object-Kopien !!
            if (pOrgScalarList != null)
            {
                // getCopy per element keeps the caller's objects untouched until Apply or OK. A
                // null original list is skipped and leaves its local list empty.
                foreach (MCScalar mcScalarLoop in pOrgScalarList)
                {
                    localScalarList.Add(mcScalarLoop.getCopy());
                }
            }
            if (pOrgFctList != null)
            {
                foreach (MCFct mcFctLoop in pOrgFctList)
                {
                    localFctList.Add(mcFctLoop.getCopy());
                }
            }
            if (pOrgMatList != null)
            {
                foreach (MCMat mcMatLoop in pOrgMatList)
                {
                    localMatList.Add(mcMatLoop.getCopy());
                }
            }
            if (pOrgVAList != null)
            {
                foreach (VAElement vaLoop in pOrgVAList)
                {
                    localVAList.Add(vaLoop.getCopy());
                }
            }

            // Alle Buttons mit Operatoren nabla_Om, div|rot_F und lap_Om
            radioButton_grad_Om.Content = "grad Ω";
            // Operator captions are set in code, Ω for a scalar field and F for a vector field.
            radioButton_lap_Om.Content = "Δ Ω";
            radioButton_div_F.Content = "div F";
            radioButton_rot_F.Content = "rot F";
            radioButton_lap_F.Content = "Δ F";

            // ComboBoxen füllen, zunächst mit Omegas
            updateComboBoxen_Om();

            // ... bzw. mit F'en
            updateComboBoxen_F();

            // Erste Elemente in allen ComboBoxen anklicken
            if (comboBox_grad_Om.Items.Count>0)
                comboBox_grad_Om.SelectedIndex = 0;

            // Selecting index 0 raises the SelectionChanged handler, which fills the
            // coordinate-system label next to the box; an empty box keeps no selection and a blank
            // label.
            if (comboBox_lap_Om.Items.Count > 0)
                comboBox_lap_Om.SelectedIndex = 0;

            if (comboBox_div_F.Items.Count > 0)
                comboBox_div_F.SelectedIndex = 0;

            if (comboBox_rot_F.Items.Count > 0)
                comboBox_rot_F.SelectedIndex = 0;

            if (comboBox_lap_F.Items.Count > 0)
                comboBox_lap_F.SelectedIndex = 0;

            // Vorbelegung des Radiobuttoms:
            if (comboBox_grad_Om.Items.Count > 0)
                radioButton_grad_Om.IsChecked = true;
            else if (comboBox_div_F.Items.Count > 0)
                radioButton_div_F.IsChecked = true;
            else
                radioButton_grad_Om.IsChecked = true;

            // Anzeige Ergebnis
            labelEqualResult.Visibility = Visibility.Hidden;
            // Result indicators stay hidden until showSymbolicActionWorkerResult reports a
            // successful run.
            buttonViewResult.Visibility = Visibility.Hidden;
            labelViewResult.Visibility = Visibility.Hidden;
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void updateComboBoxen_Om()
        {
            // vorhandene Auswahlen merken        
            string t_grad        = comboBox_grad_Om.SelectedItem?.ToString();
            // Clear drops the selection, so the selected names are kept as strings and restored
            // after the refill.
            string t_lap         = comboBox_lap_Om.SelectedItem?.ToString();

            // Alle Fcts raus
            comboBox_grad_Om.Items.Clear();
            comboBox_lap_Om.Items.Clear();

            // Only scalar fields not marked isDraft are offered, and both scalar boxes get the
            // same list in localVAList order.
            foreach (VAElement vaElemLoop in localVAList)
            {
                if (vaElemLoop.isScalarField() && !vaElemLoop.isDraft )
                {
                    comboBox_grad_Om.Items.Add(vaElemLoop.name);
                    comboBox_lap_Om.Items.Add(vaElemLoop.name);
                }
            }

            // The selection is restored by name. A name that no longer appears leaves that box
            // without a selection.
            comboBox_grad_Om.SelectedItem = t_grad;
            comboBox_lap_Om.SelectedItem = t_lap;
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void updateComboBoxen_F()
        {
            // vorhandene Auswahlen merken        
            string t_div    = comboBox_div_F.SelectedItem?.ToString();
            // Same pattern as updateComboBoxen_Om, for the three vector-field boxes.
            string t_rot    = comboBox_rot_F.SelectedItem?.ToString();
            string t_lap    = comboBox_lap_F.SelectedItem?.ToString();

            // Alle Fcts raus
            comboBox_div_F.Items.Clear();
            comboBox_rot_F.Items.Clear();
            comboBox_lap_F.Items.Clear();

            foreach (VAElement vaElemLoop in localVAList)
            {
                // Only vector fields not marked isDraft are listed, in the same order in all three
                // boxes.
                if (vaElemLoop.isVectorField() && !vaElemLoop.isDraft)
                {
                    comboBox_div_F.Items.Add(vaElemLoop.name);
                    comboBox_rot_F.Items.Add(vaElemLoop.name);
                    comboBox_lap_F.Items.Add(vaElemLoop.name);
                }
            }

            // Restores each box's previous selection by name.
            comboBox_div_F.SelectedItem = t_div;
            comboBox_rot_F.SelectedItem = t_rot;
            comboBox_lap_F.SelectedItem = t_lap;
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void ComboBox_grad_Om_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // No selection gives an empty string, so the lookup below still runs and the label
                // falls back to empty when no scalar field matches.
                string var_for_op = comboBox_grad_Om.SelectedItem?.ToString() ?? string.Empty;
                // Looks up the scalar field by exact, case-sensitive name. sender and e are not
                // used, which lets ComboBox_AllOps_MouseDoubleClick call this with nulls.
                VAScalarField vaElem = (VAScalarField) localVAList.Find(x => ( (x.isScalarField()) && (string.Compare(x.name, var_for_op) == 0) ));
                // Shows the name of the field's coordinate system next to the box. Any exception
                // here ends in the warning box below.
                label_grad_Om_CoordSys.Content = (vaElem != null ? vaElem.vaCoordSys.name : string.Empty);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void ComboBox_div_F_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string var_for_op = comboBox_div_F.SelectedItem?.ToString() ?? string.Empty;
                // Vector-field counterpart of the scalar lookup, for the divergence box.
                VAVectorField vaElem = (VAVectorField)localVAList.Find(x => ((x.isVectorField()) && (string.Compare(x.name, var_for_op) == 0)));
                label_div_F_CoordSys.Content = (vaElem != null ? vaElem.vaCoordSys.name : string.Empty);                
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void ComboBox_rot_F_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string var_for_op = comboBox_rot_F.SelectedItem?.ToString() ?? string.Empty;
                // Same lookup for the curl box.
                VAVectorField vaElem = (VAVectorField)localVAList.Find(x => ((x.isVectorField()) && (string.Compare(x.name, var_for_op) == 0)));
                label_rot_F_CoordSys.Content = (vaElem != null ? vaElem.vaCoordSys.name : string.Empty);                
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void ComboBox_lap_Om_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string var_for_op = comboBox_lap_Om.SelectedItem?.ToString() ?? string.Empty;
                // Same lookup for the scalar Laplacian box.
                VAScalarField vaElem = (VAScalarField)localVAList.Find(x => ((x.isScalarField()) && (string.Compare(x.name, var_for_op) == 0)));
                label_lap_Om_CoordSys.Content = (vaElem != null ? vaElem.vaCoordSys.name : string.Empty);                
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void ComboBox_lap_F_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string var_for_op = comboBox_lap_F.SelectedItem?.ToString() ?? string.Empty;
                // Same lookup for the vector Laplacian box.
                VAVectorField vaElem = (VAVectorField)localVAList.Find(x => ((x.isVectorField()) && (string.Compare(x.name, var_for_op) == 0)));
                label_lap_F_CoordSys.Content = (vaElem != null ? vaElem.vaCoordSys.name : string.Empty);                
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void ComboBox_AllOps_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The double-click is ignored while questionForCancellation returns true for a
                // running calculation.
                if (this.questionForCancellation())
                    return;

                // The displayed name is handed to the definition dialog, which edits that field
                // inside the local lists.
                string elem_str = ((ComboBox)sender).Text;
                // The scalar boxes open the scalar-field dialog, and the three vector boxes open
                // the vector-field dialog.
                if (( sender == comboBox_grad_Om ) || ( sender == comboBox_lap_Om ))
                {
                    MCWindowVADefScalarField dlg = new MCWindowVADefScalarField(localScalarList, localMatList, localFctList, localVAList, elem_str, null);
                    if (dlg.ShowDialog()==true)
                    {
                        // After a confirmed edit the list is rebuilt, and the label handlers are
                        // called directly so coordinate-system names reflect the edited field even
                        // when the selected text is unchanged.
                        updateComboBoxen_Om();
                        ComboBox_grad_Om_SelectionChanged(null, null);
                        ComboBox_lap_Om_SelectionChanged(null, null);
                    }
                }
                else if (( sender == comboBox_div_F ) || ( sender == comboBox_rot_F ) || ( sender == comboBox_lap_F ))
                {
                    MCWindowVADefVectorField dlg = new MCWindowVADefVectorField(localScalarList, localMatList, localFctList, localVAList, elem_str, null);
                    if (dlg.ShowDialog() == true)
                    {
                        // Same refresh for all three vector-field boxes.
                        updateComboBoxen_F();
                        ComboBox_div_F_SelectionChanged(null, null);
                        ComboBox_rot_F_SelectionChanged(null, null);
                        ComboBox_lap_F_SelectionChanged(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }

        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void TextBoxTarget_TextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing a new target name drops the last result, so buttonViewResult_Click does
            // nothing until the next successful run.
            mcObjForView = null;
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private bool validationCheck(MCSymbolicObjPassed mcObj)
        {
            // Collects every problem into strForExc and shows them in one message. The result is
            // false exactly when any text was collected.
            bool valid = true;
            string strForExc = string.Empty;

            // Wenn Feldname eingegeben wurde, ist der Name zu prüfen!
            if (mcObj.targetName.Length > 0)
            {
                // Checked only for a non-empty name, because an empty target simply means the
                // result is not stored. isValidName gets strForExc by ref, and text it leaves
                // there counts as a failure; its return value is not used.
                MCExpression.isValidName(mcObj.targetName, ref strForExc, null, (int)MCOptions.MCForbiddenNames.KEYWORDS);
            }

            // Es muss eine NablaOp ausgewählt sein
            if (mcObj.vaNablaType == VANabla.VANabla_Type.UNDEF)
                strForExc += "- Es ist keine Differentialoperation ausgewählt.\r\n";

            // Ein Omega aus der Liste muss belegt sein
            if ((mcObj.Om == null) && (mcObj.F == null))
                strForExc += "- Es ist weder ein Skalarfeld noch ein Vektorfeld zur Differentialoperation ausgewählt.\r\n";

            // wenn Omega available, dann wenigstens Function vorhanden
            if ((mcObj.Om != null) && (mcObj.Om.mcScalar == null))
                strForExc += "- Das Skalarfeld enthält keine Daten (keine Funktion).\r\n";
            
            // vielleicht fehlt das passende Hilfskoordinatensystem:
            if ((mcObj.Om != null) && (mcObj.Om.vaCoordSys == null))
                strForExc += "- Das Skalarfeld enthält keine Daten eines Koordinatensystems.\r\n";

            // Wenn Op, dann auch F vorhanden
            if ((mcObj.F != null) && (mcObj.F.v_uvw == null))
                strForExc += "- Das Vektorfeld enthält keine Daten (keinen Vektor).\r\n";

            // vielleicht fehlt das passende Hilfskoordinatensystem:
            if ((mcObj.F != null) && (mcObj.F.vaCoordSys == null))
                strForExc += "- Das Vektorfeld enthält keine Daten zum Koordinatensystems.\r\n";

            // Fehlerstring beschreiben
            if (strForExc.Length > 0)
            {
                // One box lists all collected problems, each line starting with "- ".
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + strForExc, "Fehler");
                valid = false;
            }
            // True lets buttonAction_Click start the worker.
            return (valid);
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private MCSymbolicObjPassed getDataItem()
        {
            // Used only inside the operator branches below.
            string elem_str;
            // Starts from UNDEF and null values, so a field name that matches nothing leaves Om or
            // F null for validationCheck to report.
            MCSymbolicObjPassed mcObj = new MCSymbolicObjPassed();

            // Objekt vaOp erzeuge
            if (radioButton_grad_Om.IsChecked==true)
            {
                // The radio buttons are tested in the fixed order grad, div, rot, scalar
                // Laplacian, vector Laplacian, and the first checked one decides the operator and
                // the source box.
                mcObj.vaNablaType = VANabla.VANabla_Type.GRAD_OM;
                // The box's Text, not SelectedItem, names the operand.
                elem_str = comboBox_grad_Om.Text;
                // Same exact-name lookup as the SelectionChanged handlers; no match gives null.
                mcObj.Om = (VAScalarField)localVAList.Find(x => ((x.isScalarField()) && (string.Compare(x.name, elem_str) == 0)));
            }
            else if (radioButton_div_F.IsChecked == true)
            {
                mcObj.vaNablaType = VANabla.VANabla_Type.DIV_F;
                elem_str = comboBox_div_F.Text;
                mcObj.F = (VAVectorField)localVAList.Find(x => ((x.isVectorField()) && (string.Compare(x.name, elem_str) == 0)));
            }
            else if (radioButton_rot_F.IsChecked == true)
            {
                mcObj.vaNablaType = VANabla.VANabla_Type.ROT_F;
                elem_str = comboBox_rot_F.Text;
                mcObj.F = (VAVectorField)localVAList.Find(x => ((x.isVectorField()) && (string.Compare(x.name, elem_str) == 0)));
            }
            else if (radioButton_lap_Om.IsChecked == true)
            {
                mcObj.vaNablaType = VANabla.VANabla_Type.LAP_OM;
                elem_str = comboBox_lap_Om.Text;
                mcObj.Om = (VAScalarField)localVAList.Find(x => ((x.isScalarField()) && (string.Compare(x.name, elem_str) == 0)));
            }
            else if (radioButton_lap_F.IsChecked == true)
            {
                mcObj.vaNablaType = VANabla.VANabla_Type.LAP_F;
                elem_str = comboBox_lap_F.Text;
                mcObj.F = (VAVectorField)localVAList.Find(x => ((x.isVectorField()) && (string.Compare(x.name, elem_str) == 0)));
            }
            else
                return (null);

            // beteiligten   Koordinatensystem registrieren !
            mcObj.Om?.vaCoordSys?.registerScalars(localScalarList, localMatList, localFctList);
            // The operand's coordinate system is given the local lists before the worker builds
            // its evaluators from those same lists. The null-conditional calls skip a missing
            // field or coordinate system, which validationCheck then reports.
            mcObj.F?.vaCoordSys?.registerScalars(localScalarList, localMatList, localFctList);

            // Ziel oder Test ?
            mcObj.targetName = textBoxTarget.Text;

            // numerische oder symbolische Berechnung?
            mcObj.numeric = (checkBoxNumeric.IsChecked == true) ? true : false;

            // Returned when an operator is checked. With no radio button checked the method
            // returns null and the action stops silently.
            return (mcObj);
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void buttonViewResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation())
                    return;

                // Nothing to show before a successful run or after the target text changed.
                if (mcObjForView == null)
                    return;

                // A scalar result is preferred, and at most one of resultOm and resultF is set per
                // run.
                if (mcObjForView.resultOm != null)
                {
                    MCWindowVADefScalarField dlg;
                    // A named result was stored in localVAList, so the dialog opens it by name. An
                    // unnamed result is passed as an object instead. For example, target "D_Nabla"
                    // with grad gives a resultF named D_Nabla, which is opened by that name.
                    if (mcObjForView.resultOm.name.Length > 0) 
                        dlg = new MCWindowVADefScalarField(localScalarList, localMatList, localFctList, localVAList, mcObjForView.resultOm.name, null);
                    else
                        dlg = new MCWindowVADefScalarField(localScalarList, localMatList, localFctList, localVAList, string.Empty, mcObjForView.resultOm);

                    // The dialog's return value is ignored; it edits only the local lists.
                    dlg.ShowDialog();
                }
                else if (mcObjForView.resultF != null)
                {
                    MCWindowVADefVectorField dlg;
                    // mcObjForView shares its resultF with the stored run, so the name assigned
                    // after the copy was taken is visible here.
                    if (mcObjForView.resultF.name.Length > 0)
                        dlg = new MCWindowVADefVectorField(localScalarList, localMatList, localFctList, localVAList, mcObjForView.resultF.name, null);
                    else 
                        dlg = new MCWindowVADefVectorField(localScalarList, localMatList, localFctList, localVAList, string.Empty, mcObjForView.resultF);

                    // Modal, like the scalar branch.
                    dlg.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        //---------------------------------------------------------- 
        //---------------------------------------------------------- 
        private void dialogIsEnabled(Boolean isEn)
        {
            // Locks or unlocks the input controls while a calculation runs. The action, Apply, OK
            // and Cancel buttons are not touched here; their handlers ask questionForCancellation
            // instead.
            this.groupBoxOperation.IsEnabled = isEn;
            this.textBoxTarget.IsEnabled = isEn;
            this.checkBoxNumeric.IsEnabled = isEn;
            this.comboBox_div_F.IsEnabled = isEn;
            this.comboBox_grad_Om.IsEnabled = isEn;
            this.comboBox_lap_F.IsEnabled = isEn;
            this.comboBox_lap_Om.IsEnabled = isEn;
            this.comboBox_rot_F.IsEnabled = isEn;
            // Wait cursor while disabled, and the cursor saved by the constructor afterwards.
            this.Cursor = (isEn == true) ? (orgCursor) : (Cursors.Wait);

            // Runs on each toggle, so it also runs just before buttonAction_Click starts the
            // worker with MCTask.cancellationToken.
            MCTask.resetCtsAndToken();
        }
        //---------------------------------------------------------- 
        //---------------------------------------------------------- 
        private Boolean questionForCancellation()
        {
            // Prompt shown when a user action meets a running calculation.
            string strWhy = "Angewählter Vorgang nicht möglich! Symbolische Berechnung dauert noch an!\r\n\r\n" +
                "Soll die Berechnung abgebrochen werden?";
            // A true result tells the caller to stop what it was about to do.
            return (MCTask.questionForCancellation(symbolicActionWorker_Task, strWhy));
        }


        //---------------------------------------------------------- 
        //---------------------------------------------------------- 
        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            // Captured by the task lambda below. Each click builds a new object, so the worker has
            // its own object for that run.
            MCSymbolicObjPassed mcObjPassed;

            try
            {
                // No second calculation starts while one is running and not cancelled.
                if (this.questionForCancellation())
                    return;

                // A null return means no operator is checked.
                mcObjPassed = getDataItem();
                if (mcObjPassed == null)
                    return;

                // validationCheck has already shown its message when this returns.
                if (!validationCheck(mcObjPassed))
                    return;

                // Eventuelles Ergebnis wird gelöscht
                labelEqualResult.Visibility = Visibility.Hidden;
                // The previous result display is hidden before the new run.
                buttonViewResult.Visibility = Visibility.Hidden;
                labelViewResult.Visibility = Visibility.Hidden;

                // Disabling comes before StartNew, so the UI is locked before the worker can
                // finish and re-enable it.
                dialogIsEnabled(false); // Aktionsbuttons "disabled" schalten
                // The worker runs on a pool thread with the shared cancellation token, and the
                // task is kept for questionForCancellation.
                symbolicActionWorker_Task = Task.Factory.StartNew(() => { symbolicActionWorker(mcObjPassed); }, MCTask.cancellationToken);
            }
            catch (Exception ex)
            {
                // If starting fails, the dialog is unlocked again because no worker will call
                // back.
                dialogIsEnabled(true);
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void showSymbolicActionWorkerResult(MCSymbolicObjPassed objPassed)
        {
            try
            {
                // Runs on the UI thread through Dispatcher.Invoke after every worker run, so the
                // dialog is unlocked whether the run succeeded or not.
                dialogIsEnabled(true); // Aktions-Button "disabled" aufheben

                if (objPassed.rc == VANabla.VANablaError.NO_ERROR)
                {
                    // rc and excStr are reset in the copy; it keeps the results for
                    // buttonViewResult_Click.
                    mcObjForView = new MCSymbolicObjPassed(objPassed); // Für einen leichteren Work After View

                    // Only a numeric scalar result fits in the label as a value. Vector results
                    // and all symbolic results are reached through the view button.
                    if (objPassed.numeric == true)
                    {
                        if (objPassed.resultOm != null)
                        {
                            labelEqualResult.Visibility = Visibility.Visible;
                            // The scalar field's mcScalar is formatted with display precision.
                            labelViewResult.Content = objPassed.resultOm.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                            labelViewResult.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            labelEqualResult.Visibility = Visibility.Visible;
                            buttonViewResult.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Ergebnis wird über Button-Visualisierung ermöglicht (Dialog DefFieldOp...)                        
                        labelEqualResult.Visibility = Visibility.Visible;
                        buttonViewResult.Visibility = Visibility.Visible;
                    }

                    // Wenn ein ZielName angegeben wurde, dann Ergebnisobjekt ablegen
                    if (objPassed.targetName.Length > 0)
                    {
                        if (objPassed.resultOm != null)
                        {
                            objPassed.resultOm.name = objPassed.targetName;
                            // Replaces an existing same-named scalar field's content, or adds the
                            // result to the list.
                            saveScalarFieldInLocalVAList(objPassed.resultOm);
                            updateComboBoxen_Om();
                        }
                        else if (objPassed.resultF != null)
                        {
                            objPassed.resultF.name = objPassed.targetName;
                            // Same storing rule for a vector result.
                            saveVectorFieldInLocalVAList(objPassed.resultF);
                            updateComboBoxen_F();
                        }
                    }

                }
                else
                {
                    // A failed run leaves nothing to view.
                    mcObjForView = null;
                    // A cancellation or an empty message shows only the operator and the status
                    // code. An EXCEPTION with a message shows the message, and any other code with
                    // a message shows both.
                    if ((objPassed.rc == VANabla.VANablaError.CANCELLED_BY_USER) || (objPassed.excStr.Length == 0))
                    {
                        MessageBox.Show("Berechnung [" + objPassed.vaNablaType.ToString() + "] kehrt mit Fehlercode zurück!\r\n[rc=" + objPassed.rc.ToString() + "]",
                            "Fehler aufgetreten!");
                    }
                    else if (objPassed.rc == VANabla.VANablaError.EXCEPTION)
                    {
                        MessageBox.Show("Exception aufgetreten!\r\n\n" + objPassed.excStr, "Fehler");
                    }
                    else
                    {
                        MessageBox.Show("Exception mit Fehler [rc=" + objPassed.rc.ToString() + "] aufgetreten!\r\n\n" + objPassed.excStr, "Fehler");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\n" + ex.Message, "Fehler");
            }
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void symbolicActionWorker(object obj_para)
        {
            // Runs on a pool thread and touches only the lists and the passed object, not the
            // controls, until the final Dispatcher.Invoke.
            MCSymbolicObjPassed objPassed = (MCSymbolicObjPassed)obj_para;
            try
            {
                // Evaluation ist immer nötig
                // (wird auch benötigt, wenn Skalarfeld effizient über das KS ausgewertet wird)
                MCExpressionEval evalObj = new MCExpressionEval(localScalarList, localMatList, localFctList);

                // Simplify wird nur bei symbolischer Berechnung verwendet
                MCExpressionSimplify simpObj = (objPassed.numeric == true) ? (null) : (new MCExpressionSimplify(localScalarList, localMatList, localFctList));

                // Für alle Fälle vorab auf KEIN Error setzen ( Differential-Aktionen pflegen objPassed.rc)
                objPassed.rc = VANabla.VANablaError.NO_ERROR;

                // Symbolisches oder Numerisches Nabla...
                switch (objPassed.vaNablaType)
                {
                    // grad of a scalar field gives a vector field, div gives a scalar field, rot
                    // gives a vector field, and the Laplacian keeps the operand's kind. Only the
                    // matching result field is set.
                    case VANabla.VANabla_Type.GRAD_OM:
                        objPassed.resultF = VANabla.grad(objPassed.Om, simpObj, evalObj);
                        break;
                    case VANabla.VANabla_Type.DIV_F:
                        objPassed.resultOm = VANabla.div(objPassed.F, simpObj, evalObj);
                        break;
                    case VANabla.VANabla_Type.ROT_F:
                        objPassed.resultF = VANabla.rot(objPassed.F, simpObj, evalObj);
                        break;
                    case VANabla.VANabla_Type.LAP_OM:
                        objPassed.resultOm = VANabla.laplace(objPassed.Om, simpObj, evalObj);
                        break;
                    case VANabla.VANabla_Type.LAP_F:
                        objPassed.resultF = VANabla.laplace(objPassed.F, simpObj, evalObj);
                        break;
                    default:
                        // Not reached by objects from getDataItem, which sets one of the five
                        // handled types on each non-null return.
                        objPassed.rc = VANabla.VANablaError.ERROR_UNDEFINED_METHOD;
                        break;
                }
            }
            catch (Exception exc)
            {
                // A cancellation is reported as CANCELLED_BY_USER and any other exception as
                // EXCEPTION; the message is kept in both cases.
                objPassed.rc = (MCTask.isOperationCanceledException(exc)) ? (VANabla.VANablaError.CANCELLED_BY_USER) : (VANabla.VANablaError.EXCEPTION);
                objPassed.excStr = exc.Message;
            }

            // Reached after success and after failure alike. Invoke blocks this thread until the
            // UI handler has shown the result.
            Dispatcher.Invoke(new showSymbolicActionWorkerResultDelegate(showSymbolicActionWorkerResult), objPassed);

            return;
        }

        /// <summary>
        /// Stores F in localVAList by name and does nothing for a null or unnamed field.
        /// </summary>
        private void saveVectorFieldInLocalVAList(VAVectorField F)
        {
            if ((F != null) && (F.name.Length > 0 ))
            {
                // The name is matched against elements of every kind, so the name can refer to at
                // most one element afterwards.
                VAElement listElem = localVAList.Find(x => (string.Compare(x.name, F.name) == 0));
                if (listElem == null)
                {
                    // New name: the result object itself joins the list.
                    localVAList.Add(F);
                }
                else if (listElem.isVectorField() == true)
                {
                    // vorhandenes Element wird ersetzt
                    F.copyTo((VAVectorField)listElem);
                }
                else
                {
                    // falsche Element-Art mit gleichem Namen --> raus
                    localVAList.Remove(listElem);
                    // A same-named element of another kind is removed first, so a scalar field
                    // named D_Nabla is replaced by the new vector field.
                    localVAList.Add(F);
                }
            }
        }
        /// <summary>
        /// Scalar-field counterpart of saveVectorFieldInLocalVAList with the same three cases.
        /// </summary>
        private void saveScalarFieldInLocalVAList(VAScalarField Om)
        {
            if ((Om != null)&&(Om.name.Length>0))
            {
                VAElement listElem = localVAList.Find(x => (string.Compare(x.name, Om.name) == 0));
                if (listElem == null)
                {
                    // New name: the object itself is added.
                    localVAList.Add(Om);
                }
                else if (listElem.isScalarField() == true)
                {
                    // vorhandenes Element wird ersetzt
                    Om.copyTo((VAScalarField)listElem);
                }
                else
                {
                    // falsche Element-Art mit gleichem Namen --> raus
                    localVAList.Remove(listElem);
                    // A same-named element of another kind is replaced by this scalar field.
                    localVAList.Add(Om);
                }
            }
        }
        /// <summary>
        /// Publishes the current local state to the caller while the dialog stays open.
        /// </summary>
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation())
                    return;

                // The caller's lists are emptied and refilled rather than replaced, so references
                // the caller holds to these list objects stay valid.
                pOrgFctList.Clear();
                pOrgMatList.Clear();
                pOrgScalarList.Clear();
                pOrgVAList.Clear();

                foreach (MCFct mcFctLoop in localFctList)
                {
                    // Copies are handed over, so later edits in the dialog do not reach the caller
                    // until the next Apply or OK.
                    pOrgFctList.Add(mcFctLoop.getCopy());
                }
                foreach (MCMat mcMatLoop in localMatList)
                {
                    pOrgMatList.Add(mcMatLoop.getCopy());
                }
                foreach (MCScalar mcScalarLoop in localScalarList)
                {
                    pOrgScalarList.Add(mcScalarLoop.getCopy());
                }
                foreach (VAElement vaLoop in localVAList)
                {
                    pOrgVAList.Add(vaLoop.getCopy());
                }

                // Makes Window_Closing return DialogResult true even if the window is later closed
                // through Cancel.
                dialogDataChanged = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Throws away the local work; the caller's lists keep what they had at the start or at the
        /// last Apply.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation())
                    return;

                // Clearing the local lists drops the dialog's references before closing.
                localFctList.Clear();
                localMatList.Clear();
                localScalarList.Clear();
                localVAList.Clear();

                // Closing runs Window_Closing, which sets DialogResult true when Apply was used
                // earlier.
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Hands the local state to the caller and closes with DialogResult true.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation())
                    return;

                // The caller's list objects are refilled in place, as in Apply.
                pOrgFctList.Clear();
                pOrgMatList.Clear();
                pOrgScalarList.Clear();
                pOrgVAList.Clear();

                foreach (MCFct mcFctLoop in localFctList)
                {
                    // Unlike Apply, the local objects themselves are handed over without copying,
                    // since the dialog is closing.
                    pOrgFctList.Add(mcFctLoop);
                }
                foreach (MCMat mcMatLoop in localMatList)
                {
                    pOrgMatList.Add(mcMatLoop);
                }
                foreach (MCScalar mcScalarLoop in localScalarList)
                {
                    pOrgScalarList.Add(mcScalarLoop);
                }
                foreach (VAElement vaLoop in localVAList)
                {
                    pOrgVAList.Add(vaLoop);
                }

                // Only the local list objects are emptied; the elements now belong to the caller's
                // lists.
                localFctList.Clear();
                localMatList.Clear();
                localScalarList.Clear();
                localVAList.Clear();

                // Reports success to the caller of ShowDialog.
                DialogResult = true;
                Close();
            }
            catch
            {
                // Any exception is reported as a generic request to check the input.
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens the help file's keyword index at the differential operators entry.
            if (e.Key == Key.F1 /*Help*/)
            {
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Differentialoperatoren");
            }
            else if (e.Key == Key.Escape)
            {
                // Escape takes the same path as the Cancel button, including the
                // running-calculation question.
                buttonCancel_Click(sender, null);
            }
        }
        // ----------------------------------------------------------
        // ----------------------------------------------------------
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // The window stays open while a calculation runs and questionForCancellation
                // returns true.
                if (this.questionForCancellation())
                {
                    e.Cancel = true;
                    return;
                }
                // Apply was used, so the caller sees DialogResult true even after a Cancel or
                // Escape close.
                if (dialogDataChanged == true)
                    this.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        } 
    }
}
