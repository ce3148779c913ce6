/*
 * This WPF dialog defines and edits vector fields while working on private copies of the caller's
 * scalar, matrix, function and VA element lists. The constructor copies those lists and sets one
 * of two modes: exclusive, where a single field is passed in and its name and coordinate system
 * are fixed, or general, where any vector field in the local list can be chosen, created or
 * deleted. The selection handlers fill the three component text boxes for the chosen field and
 * coordinate system. Set builds a field from the inputs, validates it, and evaluates it on a
 * background Task; the result returns to the UI thread through the Dispatcher and updates the
 * local list or memVectorField. Apply and OK write the results back to the caller, and Cancel
 * discards them; each button first checks for a running computation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Drawing;
using System.Linq;


namespace SelvaVel {
    /// <summary>
    /// Interaction logic for MCWindowVADefVectorField.xaml
    /// </summary>
    public partial class MCWindowVADefVectorField : Window {

        // Values for the Dialog
        private List<MCScalar> pOrgScalarList;
        /// <summary>
        /// These fields and the scalar list above hold the caller's own lists; in general mode only
        /// Apply and OK write to them.
        /// </summary>
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;
        private List<VAElement> pOrgVAList;

        /// <summary>
        /// Working copies that every edit goes to; the simplifier and the background evaluation
        /// read these, not the caller's lists.
        /// </summary>
        private List<MCScalar> localScalarList;
        private List<MCMat> localMatList;
        private List<MCFct> localFctList;
        private List<VAElement> localVAList;

        /// <summary>
        /// Runs in parallel to comboBoxCoordSys.Items, so combo index i refers to element i here;
        /// entries must always be added to both together.
        /// </summary>
        private List<VACoordSys> vaCoordSysComboList;
        /// <summary>
        /// Set by Apply; Window_Closing turns it into DialogResult true, so the caller sees the
        /// change even if the window is later closed by Cancel or Escape.
        /// </summary>
        private bool dialogDataChanged;

        private MCOptions mcOpt;
        
        /// <summary>
        /// Built over the caller's lists in the constructor and replaced in the worker by one built
        /// over the local lists.
        /// </summary>
        private MCExpressionEval mcExpressionEval;

        /// <summary>
        /// The field being edited: in exclusive mode the field passed in, otherwise the field last
        /// selected by name, or null if no name matched.
        /// </summary>
        private VAVectorField vaVectorField;
        /// <summary>
        /// Exclusive mode only: a copy of the last successfully evaluated field; Apply and OK copy
        /// it into vaVectorField, and it stays null until a Set succeeds.
        /// </summary>
        private VAVectorField memVectorField;
        /// <summary>
        /// True when a field is passed to the constructor; then the name, New and Delete controls
        /// are disabled.
        /// </summary>
        private bool isExclusive { get; set; }

        // Threads
        private Task symbolicActionWorker_Task;

        // Dialog
        private Cursor orgCursor;

        /// <summary>
        /// Carries the field to the worker task and the outcome back to the UI thread; the worker
        /// fills rc and excStr.
        /// </summary>
        private class MCSymbolicObjPassed {
            public VAVectorField vaVector;
            
            public VAVectorField.VAVectorFieldError rc;
            public string excStr;
            public MCSymbolicObjPassed() {
                vaVector = null;
                // UNDEF stays until the worker records NO_ERROR, USER_CANCEL or
                // EXCEPTION_OCCURRED.
                rc = VAVectorField.VAVectorFieldError.UNDEF;
                excStr = String.Empty;
            }
        }

        /// <summary>
        /// In general mode name preselects a field by name; a non-null vaVF switches to exclusive
        /// mode.
        /// </summary>
        public MCWindowVADefVectorField(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, List<VAElement> pOVAL, string name = "", VAVectorField vaVF = null) {
            InitializeComponent();

            // set icon
            Uri uri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(uri);

            // Passed to MCTask.questionForCancellation by every button, so it starts as null
            // before any computation.
            symbolicActionWorker_Task = null;

            // Stored so dialogIsEnabled can restore it after the wait cursor.
            orgCursor = this.Cursor;

            mcOpt = MCOptions.getMainOptionElement();
            this.pOrgScalarList = pOSL;
            this.pOrgMatList = pOML;
            this.pOrgFctList = pOFL;
            this.pOrgVAList = pOVAL;

            this.localScalarList = new List<MCScalar>();
            this.localMatList = new List<MCMat>();
            this.localFctList = new List<MCFct>();
            this.localVAList = new List<VAElement>();

            vaCoordSysComboList = new List<VACoordSys>();

            dialogDataChanged = false;

            // Attribute
            vaVectorField = vaVF;
            isExclusive = vaVF != null;
            memVectorField = null;            

            // fill labelMatN
            this.textBox_vu.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            this.textBox_vu.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            this.textBox_vv.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            this.textBox_vv.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            this.textBox_vw.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            this.textBox_vw.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            // Each list may be null, and then its local copy just stays empty.
            mcExpressionEval = new MCExpressionEval(pOrgScalarList, pOrgMatList, pOrgFctList);
            if (pOrgFctList != null) {
                foreach (var fct in pOrgFctList) {
                    // Copies are taken so edits never reach the caller's objects before Apply or
                    // OK.
                    this.localFctList.Add(fct.getCopy());
                }
            }
            if (pOrgMatList != null) {
                foreach (var m in pOrgMatList) {
                    this.localMatList.Add(m.getCopy());
                }
            }
            if (pOrgScalarList != null) {
                foreach (var s in pOrgScalarList) {
                    this.localScalarList.Add(s.getCopy());
                }
            }
            if (pOrgVAList != null) {
                foreach (var va in pOrgVAList) {
                    this.localVAList.Add(va.getCopy());
                }
            }

            if (isExclusive) {
                this.comboBoxFieldName.Items.Add(vaVectorField.name);
                this.comboBoxFieldName.IsEditable = false;
                this.buttonDeleteVector.IsEnabled = false;
                this.buttonNewVector.IsEnabled = false;

                // Cartesian is always entry 0; the field's own system is added as entry 1 only
                // when it is not Cartesian, so selecting the last entry shows the field in its own
                // system. For a spherical field the combo holds [Kartesian, spherical] and index 1
                // is chosen.
                vaCoordSysComboList.Add(MCVarious.vaCoordSys_Kartesian);
                this.comboBoxCoordSys.Items.Add(MCVarious.vaCoordSys_Kartesian.name);

                if (vaVectorField.vaCoordSys.getVACoordSysType() != VACoordSys.VACoordSys_Type.KARTESIAN) {
                    vaCoordSysComboList.Add(vaVectorField.vaCoordSys);
                    this.comboBoxCoordSys.Items.Add(vaVectorField.vaCoordSys.name);
                }
                this.comboBoxFieldName.SelectedIndex = 0;
                this.comboBoxCoordSys.SelectedIndex = this.comboBoxCoordSys.Items.Count - 1;

            } else {
                // Any coordinate system can be chosen here; index 0 is the first entry of
                // MCVarious.vaCoordSys_List.
                foreach (var cs in MCVarious.vaCoordSys_List) {
                    vaCoordSysComboList.Add(cs);
                    this.comboBoxCoordSys.Items.Add(cs.name);
                }
                this.comboBoxCoordSys.SelectedIndex = 0;

                // If name is not among the vector fields, the selection stays at -1, and the
                // fallback below picks the first field only when no name was given.
                update_ComboBoxFieldName(name);
                if (name.Length == 0 && this.comboBoxFieldName.Items.Count > 0) {
                    this.comboBoxFieldName.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Updates the labels to the coordinate names of vaCoordSys and fills the inputs only when
        /// the field's data fits that system. If the system equals the field's own, the entered
        /// v_uvw components are shown; if it is Cartesian, the transformed v_kart components are
        /// shown. In any other case, or when cp is null, only the labels change and the text boxes
        /// keep their previous content.
        /// </summary>
        private void fillWithFieldData(VAVectorField cp, VACoordSys vaCoordSys) {

            MCOptions mcOpt = MCOptions.getMainOptionElement();

            // Shown in the value labels in place of a computed value when the field is a draft or
            // the vector is missing.
            string strDraft = "n.b.";

            if (vaCoordSys != null) {
                labelDef.Content = "Definition von F( " + vaCoordSys.u[0] + ", " + vaCoordSys.u[1] + ", " + vaCoordSys.u[2] + " ):";
                labelDef_vu.Content = "e__" + vaCoordSys.u[0] + ":";
                labelDef_vv.Content = "e__" + vaCoordSys.u[1] + ":";
                labelDef_vw.Content = "e__" + vaCoordSys.u[2] + ":";
            } else {
                labelDef.Content = "Definition von F( u, v, w ):";
                labelDef_vu.Content = "e__u:";
                labelDef_vv.Content = "e__v:";
                labelDef_vw.Content = "e__w:";
            }

            if (cp != null && vaCoordSys != null) {
                // The header label keeps the field's own variable names, even when the Cartesian
                // view of a non-Cartesian field is displayed.
                if (cp?.vaCoordSys != null) {
                    labelDef.Content = "Definition von F( " + cp.vaCoordSys.u[0] + ", " + cp.vaCoordSys.u[1] + ", " + cp.vaCoordSys.u[2] + " ):";
                }

                if (vaCoordSys.Equals(cp.vaCoordSys)) {
                    // Text boxes receive the editable component strings, and the labels below
                    // receive the shown value at display precision.
                    textBox_vu.Text = cp.v_uvw?.m[0, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    textBox_vv.Text = cp.v_uvw?.m[1, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    textBox_vw.Text = cp.v_uvw?.m[2, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;

                    label_vu_Value.Content = (cp.isDraft || cp.v_uvw == null) ? strDraft : cp.v_uvw.m[0, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                    label_vv_Value.Content = (cp.isDraft || cp.v_uvw == null) ? strDraft : cp.v_uvw.m[1, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                    label_vw_Value.Content = (cp.isDraft || cp.v_uvw == null) ? strDraft : cp.v_uvw.m[2, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);

                    checkBoxDraft.IsChecked = cp.isDraft;

                } else if (vaCoordSys.getVACoordSysType() == VACoordSys.VACoordSys_Type.KARTESIAN) {
                    // Reached for a non-Cartesian field viewed in Cartesian coordinates, which
                    // shows the transform produced by transfer_vUVW_To_vKart.
                    textBox_vu.Text = cp.v_kart?.m[0, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    textBox_vv.Text = cp.v_kart?.m[1, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    textBox_vw.Text = cp.v_kart?.m[2, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;

                    label_vu_Value.Content = (cp.isDraft || cp.v_kart == null) ? strDraft : cp.v_kart.m[0, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                    label_vv_Value.Content = (cp.isDraft || cp.v_kart == null) ? strDraft : cp.v_kart.m[1, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                    label_vw_Value.Content = (cp.isDraft || cp.v_kart == null) ? strDraft : cp.v_kart.m[2, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);

                    checkBoxDraft.IsChecked = cp.isDraft;
                }
            }
        }

        /// <summary>
        /// Only used in general mode. It looks up the vector field by a case-sensitive name
        /// comparison; if the coordinate combo already shows the field's system it fills directly,
        /// otherwise it changes the combo selection by name and the coordinate handler fills the
        /// inputs.
        /// </summary>
        private void comboBoxFieldName_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            try {
                if (!isExclusive) {
                    if (this.comboBoxFieldName.SelectedIndex > -1 && this.comboBoxFieldName.SelectedItem != null) {
                        string vectorName = this.comboBoxFieldName.SelectedItem.ToString();
                        vaVectorField = (VAVectorField)this.localVAList.Find(x => x.isVectorField() && (String.Compare(x.name, vectorName) == 0));

                        if (vaVectorField != null) {
                            if (this.comboBoxCoordSys.SelectedIndex > -1 && vaCoordSysComboList[this.comboBoxCoordSys.SelectedIndex].Equals(vaVectorField.vaCoordSys)) {
                                this.fillWithFieldData(vaVectorField, vaVectorField.vaCoordSys);
                            } else {
                                // This works because the combo items are exactly the coordinate
                                // system names added beside vaCoordSysComboList.
                                this.comboBoxCoordSys.SelectedItem = vaVectorField.vaCoordSys?.name;
                            }
                        }
                    }
                }
            }
            catch (Exception exc) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" + "Message: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// A field only carries components in its own system and in Cartesian form, so any other
        /// system passes null and only the labels are updated.
        /// </summary>
        private void comboBoxCoordSys_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            try {
                if (comboBoxCoordSys.SelectedIndex < 0) {
                    return; 
                }
                else if (comboBoxCoordSys.SelectedIndex < vaCoordSysComboList.Count) {

                    VACoordSys selVaCoordSys = vaCoordSysComboList[this.comboBoxCoordSys.SelectedIndex];

                    // For a Cartesian selection the field is always passed; fillWithFieldData then
                    // chooses between v_uvw and v_kart.
                    if (selVaCoordSys.getVACoordSysType() == VACoordSys.VACoordSys_Type.KARTESIAN || selVaCoordSys.Equals(vaVectorField?.vaCoordSys)) {
                        fillWithFieldData(vaVectorField, selVaCoordSys);
                    } else {
                        fillWithFieldData(null, selVaCoordSys);
                    }
                }
            }
            catch (Exception exc) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" + "Message: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Exclusive mode refreshes the inputs, preferring memVectorField (the last evaluated
        /// result) over the original field. General mode rebuilds the name list and selects the
        /// last entry whose name matches exactly; after a delete no entry matches, so the selection
        /// becomes -1.
        /// </summary>
        private void update_ComboBoxFieldName(string name) {
            if (isExclusive) {
                if (this.comboBoxCoordSys.SelectedIndex > -1) {
                    this.fillWithFieldData(memVectorField == null ? vaVectorField : memVectorField, vaCoordSysComboList[this.comboBoxCoordSys.SelectedIndex]);
                }
            } else {
                int index = -1;
                this.comboBoxFieldName.Items.Clear();

                foreach (VAElement va in this.localVAList) {
                    if (va.isVectorField()) {
                        this.comboBoxFieldName.Items.Add(va.name);

                        if (string.Compare(va.name, name) == 0) {
                            index = this.comboBoxFieldName.Items.Count - 1;
                        }
                    }
                }

                this.comboBoxFieldName.SelectedIndex = index;
            }
        }

        /// <summary>
        /// MCExpression.isValidName appends any name problem to mcMessageStr through the ref
        /// parameter. For non-drafts, v_uvw must also be a 3×1 matrix with all three entries set. A
        /// non-empty message is shown, and false is returned.
        /// </summary>
        private bool validationCheck(VAVectorField vaField) {

            bool rtc = true;
            string mcMessageStr = string.Empty;

            MCExpression.isValidName(vaField.name, ref mcMessageStr);

            if (vaField.isDraft == false) {

                if (vaField.vaCoordSys == null) {
                    mcMessageStr = mcMessageStr + "- Koordinatensystem ist nicht angegeben.\r\n";
                }

                if (vaField.v_uvw == null) {
                    mcMessageStr = mcMessageStr + "- Das Vektorfeld wurde nicht initialisiert!\r\n";
                } else if ((vaField.v_uvw.m == null) || (vaField.v_uvw.rows != 3) || (vaField.v_uvw.columns != 1)) {
                    mcMessageStr = mcMessageStr + "- Das Vektorfeld wurde fehlerhaft initialisiert!\r\n";
                } else if ((vaField.v_uvw.m[0,0] == null) || (vaField.v_uvw.m[1, 0] == null) || (vaField.v_uvw.m[2, 0] == null)) {
                    mcMessageStr = mcMessageStr + "- Das Vektorfeld wurde nicht mit Daten initialisiert!\r\n";
                }
            }

            if (mcMessageStr.Length > 0) {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + mcMessageStr, "Fehler");
                rtc = false;
            }

            return rtc;
        }

        /// <summary>
        /// Returns null when no coordinate system is selected. The name comes from the combo's
        /// Text, so a name typed into the editable combo is used as well.
        /// </summary>
        private VAVectorField getDataItem() {

            VACoordSys usedCoordSys = null;

            int index = this.comboBoxCoordSys.SelectedIndex;
            if (index > -1 && index < vaCoordSysComboList.Count) {
                usedCoordSys = vaCoordSysComboList[index];
            }
            else {
                return null;
            }

            VAVectorField vaField = new VAVectorField(this.comboBoxFieldName.Text, usedCoordSys);

            // Writes straight into v_uvw.m, so the VAVectorField constructor has to have allocated
            // the 3×1 matrix.
            vaField.v_uvw.m[0, 0] = new MCScalar("vu", MCExpression.prepareForProcessing(this.textBox_vu.Text));
            vaField.v_uvw.m[1, 0] = new MCScalar("vv", MCExpression.prepareForProcessing(this.textBox_vv.Text));
            vaField.v_uvw.m[2, 0] = new MCScalar("vw", MCExpression.prepareForProcessing(this.textBox_vw.Text));
            vaField.isDraft = this.checkBoxDraft.IsChecked.GetValueOrDefault();

            if (vaField.isDraft == false) {

                // The coordinate system's scalars must be registered in the local lists before the
                // simplifier is built over them, or the transform to Cartesian form could not
                // resolve the coordinate variables; this runs on the UI thread.
                usedCoordSys.registerScalars(this.localScalarList, this.localMatList, this.localFctList);

                MCExpressionSimplify mcSimplifi = new MCExpressionSimplify(localScalarList, localMatList, localFctList);

                vaField.transfer_vUVW_To_vKart(mcSimplifi);
            }
            
            return vaField;
        }

        /// <summary>
        /// Besides enabling or disabling the inputs and switching the wait cursor, this resets
        /// MCTask's cancellation source and token on every call.
        /// </summary>
        private void dialogIsEnabled(bool isEn) {
            this.comboBoxFieldName.IsEnabled = isEn;
            this.comboBoxCoordSys.IsEnabled = isEn;

            this.checkBoxDraft.IsEnabled = isEn;

            this.textBox_vu.IsEnabled = isEn;
            this.textBox_vv.IsEnabled = isEn;
            this.textBox_vw.IsEnabled = isEn;

            this.Cursor = (isEn) ? this.orgCursor : Cursors.Wait;

            MCTask.resetCtsAndToken();
        }

        /// <summary>
        /// The count of vector fields before and after the child dialog shows whether it added one.
        /// If it did, the last vector field in the list is taken as the new one, and the current
        /// inputs are copied into it under its own name: with 2 fields before and 3 after, the
        /// third gets the inputs.
        /// </summary>
        void buttonNewVector_Click(object sender, RoutedEventArgs e) {

            try {
                if (questionForCancellation() == true) { return; }
                else {

                    int num = this.localVAList.Count(vaElement => vaElement.isVectorField());
                    VAVectorField cp = getDataItem();

                    MCWindowVADefUniversalName dlg2 = new MCWindowVADefUniversalName(MCWindowVADefUniversalName.MCUniversalType.VECTORFIELD, 
                                                                                     this.localScalarList, this.localMatList, this.localFctList, this.localVAList);
                    dlg2.ShowDialog();

                    if (num != this.localVAList.Count(vaElement => vaElement.isVectorField())) {
                        VAVectorField newVF = (VAVectorField)this.localVAList.Last(vaElement => vaElement.isVectorField());

                        // cp is null when no coordinate system was selected, and then the new
                        // field keeps the child dialog's data.
                        if (cp != null) {
                            string prevName = newVF.name;

                            cp.copyTo(newVF);
                            newVF.name = prevName;
                        }

                        update_ComboBoxFieldName(newVF.name);
                    }
                }
            } catch (Exception exc) {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben!" + "\r\n" + "Es ist ein Fehler aufgetreten!:\r\n\r\n" + exc.Message, "Fehler");
            }
        }

        void buttonSetVector_Click(object sender, RoutedEventArgs e) {
            buttonAction_Click(sender, e);
        }

        /// <summary>
        /// Looks up any element with the typed name; a non-vector element raises an exception whose
        /// message is shown by the catch below, and a missing name does nothing.
        /// </summary>
        void buttonDeleteVector_Click(object sender, RoutedEventArgs e) {
            try {
                if (questionForCancellation() == true) { return; }
                else {

                    string name = this.comboBoxFieldName.Text;

                    if (name.Length > 0) {
                        VAElement va = this.localVAList.Find(x => String.Compare(x.name, name) == 0);
                        if (va != null) {
                            if (va.isVectorField()) {
                                this.localVAList.Remove(va);
                                update_ComboBoxFieldName(name);
                            } else {
                                throw new Exception("Das zu löschende Element [" + name + "] ist kein Vektorfeld - und kann hier nicht gelöscht werden!");
                            }
                        }
                    }
                }
            } catch (Exception exc) {
                MessageBox.Show(exc.Message + "\r\n\n" + "Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }

        /// <summary>
        /// Callers abort their action when this returns true.
        /// </summary>
        private bool questionForCancellation() {
            string msgStr = "Angewählter Vorgang nicht möglich! Symbolische Berechnung dauert noch an!\r\n\r\nSoll die Berechnung abgebrochen werden?";
            return MCTask.questionForCancellation(symbolicActionWorker_Task, msgStr);
        }

        /// <summary>
        /// Validation is only run on a non-null data item; a null item, which means no coordinate
        /// system, gets its own message.
        /// </summary>
        void buttonAction_Click(object sender, RoutedEventArgs e) {
            
            MCSymbolicObjPassed mcObjPassed;

            MCOptions mcOpt = MCOptions.getMainOptionElement();

            try {
                if (questionForCancellation() == true) { return; }
                else {
                    
                    VAVectorField dataItem = getDataItem();

                    if (dataItem != null && validationCheck(dataItem) == false) {
                        return;
                    }

                    if (dataItem == null) {
                        MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!\r\n\n" + "Die Eingabedaten sind unvollständig oder nicht gültig und können nicht zugewiesen werden.", "Fehler");
                        return;
                    }

                    mcObjPassed = new MCSymbolicObjPassed();
                    mcObjPassed.vaVector = dataItem;

                    // This call must come before StartNew, because it resets MCTask's token and
                    // the task must be started with the new one.
                    dialogIsEnabled(false);

                    this.symbolicActionWorker_Task = Task.Factory.StartNew(() => symbolicActionWorker(mcObjPassed), MCTask.cancellationToken);
                }
            } catch (Exception exc) {
                dialogIsEnabled(true);
                MessageBox.Show("Exception aufgetreten!\r\n\r\n" + "[" + exc.Message + "]", "Fehler");
            }
        }

        //Worker thread  
        // --> Needed for updating UI from another thread
        delegate void showSymbolicActionWorkerResultDelegate(MCSymbolicObjPassed objPassed);
        
        /// <summary>
        /// Runs on the UI thread through Dispatcher.BeginInvoke. The worker posts this call from
        /// inside its own task, so the task can still be running, and waitForTask is awaited first;
        /// the dialog is re-enabled before the wait result is checked.
        /// </summary>
        private void showSymbolicActionWorkerResult(MCSymbolicObjPassed mcObjPassed) {

            try {
                bool waitOk = MCTask.waitForTask(symbolicActionWorker_Task, MCTask.MCCancelWaitErrorMsg.TIMING_ERROR_MSG);

                this.dialogIsEnabled(true);

                if (waitOk == false) {
                    return;
                }

                MCOptions mcOpt = MCOptions.getMainOptionElement();

                VAVectorField.VAVectorFieldError rc = mcObjPassed.rc;
                VAVectorField vaVector = mcObjPassed.vaVector;

                if (rc == VAVectorField.VAVectorFieldError.NO_ERROR) {

                    if (isExclusive) {
                        // A copy is stored so later edits cannot change the evaluated result
                        // before Apply or OK.
                        this.memVectorField = (VAVectorField)vaVector.getCopy();
                    }
                    else {
                        VAElement orgVA = this.localVAList.Find(x => String.Compare(x.name, vaVector.name) == 0);

                        if (orgVA != null) {

                            // A non-vector element with the same name is replaced; an existing
                            // vector field gets the data copied into it, so the existing object is
                            // kept.
                            if (orgVA.isVectorField() == false) {
                                this.localVAList.Remove(orgVA);
                                this.localVAList.Add(vaVector);
                            }
                            else {
                                vaVector.copyTo((VAVectorField)orgVA);
                            }
                        }
                        else {
                            this.localVAList.Add(vaVector);
                        }
                    }

                    update_ComboBoxFieldName(vaVector.name);
                }
                // define Error
                else if (mcObjPassed.excStr.Length == 0) {
                    MessageBox.Show("Setzen mit Berechnung kehrt mit Fehlercode zurück!\r\n[ rc = " + mcObjPassed.rc.ToString() + "]", "Fehler aufgetreten!");
                }
                else {
                    MessageBox.Show("Exception aufgetreten!\r\n\r\n" + "[" + mcObjPassed.excStr + "]\r\n" + "rc=[" + mcObjPassed.rc.ToString() + "]", "Fehler");
                }
            } catch (Exception exc) {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n" + "[" + exc.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// For non-drafts it builds a fresh evaluator over the local lists, which now hold the
        /// registered coordinate scalars, and evaluates both the v_uvw and v_kart components into
        /// numeric values. Drafts skip evaluation and still report NO_ERROR. A cancellation
        /// exception maps to USER_CANCEL, and any other to EXCEPTION_OCCURRED.
        /// </summary>
        private void symbolicActionWorker(object obj_para) {

            MCSymbolicObjPassed mcObjPassed = (MCSymbolicObjPassed)obj_para;

            try {
                VAVectorField dataItem = mcObjPassed.vaVector;

                if (dataItem.isDraft == false) {

                    this.mcExpressionEval = new MCExpressionEval(this.localScalarList, this.localMatList, this.localFctList);

                    MCSymTab valTab = this.mcExpressionEval.eval(dataItem.v_uvw);
                    dataItem.v_uvw.getNumericValuesFrom(valTab.mcMat);

                    valTab = this.mcExpressionEval.eval(dataItem.v_kart);
                    dataItem.v_kart.getNumericValuesFrom(valTab.mcMat);
                }

                mcObjPassed.rc = VAVectorField.VAVectorFieldError.NO_ERROR;
            }
            catch (Exception exc) {
                mcObjPassed.rc = MCTask.isOperationCanceledException(exc) ? VAVectorField.VAVectorFieldError.USER_CANCEL : VAVectorField.VAVectorFieldError.EXCEPTION_OCCURRED;
                mcObjPassed.excStr = exc.Message;
            }

            // BeginInvoke returns at once, so the task can end while the UI thread is still
            // waiting on it in the result handler.
            this.Dispatcher.BeginInvoke(new showSymbolicActionWorkerResultDelegate(showSymbolicActionWorkerResult), mcObjPassed);
        }

        /// <summary>
        /// General mode replaces the contents of the caller's lists with copies, so the local lists
        /// can still be edited afterwards, and marks the data as changed. Exclusive mode copies the
        /// last evaluated field into the caller's field object, and does nothing if no Set
        /// succeeded.
        /// </summary>
        void buttonApply_Click(object sender, RoutedEventArgs e) {
            try {
                if (questionForCancellation() == true) { return; }
                else {

                    if (isExclusive == false) {

                        this.pOrgFctList.Clear();
                        this.pOrgMatList.Clear();
                        this.pOrgScalarList.Clear();
                        this.pOrgVAList.Clear();

                        foreach (var fct in this.localFctList) {
                            this.pOrgFctList.Add(fct.getCopy());
                        }
                        foreach (var m in this.localMatList) {
                            this.pOrgMatList.Add(m.getCopy());
                        }
                        foreach (var s in this.localScalarList) {
                            this.pOrgScalarList.Add(s.getCopy());
                        }
                        foreach (var vaElm in this.localVAList) {
                            this.pOrgVAList.Add(vaElm.getCopy());
                        }

                        dialogDataChanged = true;

                    } else if (this.memVectorField != null) {
                        this.memVectorField.copyTo(this.vaVectorField);
                    }
                }
            }
            catch (Exception exc) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" + "Message: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Local changes are dropped; anything already written by Apply stays with the caller, and
        /// Window_Closing still reports it.
        /// </summary>
        void buttonCancel_Click(object sender, RoutedEventArgs e) {
            try {
                if (questionForCancellation() == true) { return; }
                else {

                    this.localFctList.Clear();
                    this.localMatList.Clear();
                    this.localScalarList.Clear();
                    this.localVAList.Clear();

                    this.Close();
                }
            } catch (Exception exc) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" + "Message: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Unlike Apply, general mode moves the local objects themselves into the caller's lists
        /// and then empties the local lists. Exclusive mode writes the evaluated field into the
        /// caller's object without setting DialogResult.
        /// </summary>
        void buttonOk_Click(object sender, RoutedEventArgs e) {
            try {
                if (questionForCancellation() == true) { return; }
                else {

                    if (isExclusive == false) {

                        this.pOrgFctList.Clear();
                        this.pOrgMatList.Clear();
                        this.pOrgScalarList.Clear();
                        this.pOrgVAList.Clear();

                        foreach (var fct in this.localFctList) {
                            this.pOrgFctList.Add(fct);
                        }
                        foreach (var m in this.localMatList) {
                            this.pOrgMatList.Add(m);
                        }
                        foreach (var s in this.localScalarList) {
                            this.pOrgScalarList.Add(s);
                        }
                        foreach (var vaElm in this.localVAList) {
                            this.pOrgVAList.Add(vaElm);
                        }

                        this.localFctList.Clear();
                        this.localMatList.Clear();
                        this.localScalarList.Clear();
                        this.localVAList.Clear();

                        this.DialogResult = true;
                    } else if (this.memVectorField != null) {
                        this.memVectorField.copyTo(this.vaVectorField);
                    }

                    this.Close();
                }
            }
            catch (Exception exc) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" + "Message: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// F1 opens the help file at the keyword shown; Escape runs the same path as the Cancel
        /// button, with null event arguments.
        /// </summary>
        void Window_KeyDown(object sender, KeyEventArgs e) {

            if (e.Key == Key.F1) {
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Vektorfelder");
            }
            else if (e.Key == Key.Escape) {
                this.buttonCancel_Click(sender, null);
            }
        }

        /// <summary>
        /// Closing is blocked when the check on a running computation returns true; otherwise a
        /// prior Apply makes the dialog return true.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            try {
                if (questionForCancellation() == true) {
                    e.Cancel = true;
                }
                else if (this.dialogDataChanged) {
                    this.DialogResult = true;
                }
            }
            catch (Exception exc) {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" + "Message: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
    }
}
