/*
 * A WPF dialog that edits scalar fields, each a symbolic expression bound to a coordinate system.
 * It runs in one of two modes: exclusive editing of a single field passed in by the caller, or
 * editing of working copies of the caller's scalar, matrix, function and vector-analysis lists.
 * Pressing Set reads the dialog into a new field and evaluates its expression on a background
 * task. The worker hands its result back to the UI thread through the Dispatcher, which stores it
 * in the local list or in memScalarField. Apply and OK write the outcome back to the caller, and
 * every action first checks whether an evaluation is still running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelvaVel;

namespace SelvaVel
{
    public partial class MCWindowVADefScalarField : Window
    {
        /// <summary>
        /// Carries one evaluation request into the worker task and its outcome back. A new instance
        /// is made per Set click. The worker writes rc and excStr, and the UI thread reads them
        /// only after waiting for the task.
        /// </summary>
        private class MCSymbolicObjPassed
        {
            /// <summary>
            /// The field built by getDataItem; the worker overwrites the d_value of its mcScalar
            /// with the evaluated number.
            /// </summary>
            public VAScalarField vaField;
            /// <summary>
            /// Stays UNDEF until the worker sets NO_ERROR or an error code.
            /// </summary>
            public VAScalarField.VAScalarFieldError rc;                 // Rückgabe aus Setzen(...);

            /// <summary>
            /// Stays empty unless the worker caught an exception; showSymbolicActionWorkerResult
            /// uses its emptiness to choose between the return-code message and the exception
            /// message.
            /// </summary>
            public string excStr;                                       // exc.Message

            public MCSymbolicObjPassed()
            {
                this.vaField = null;                                    // An pOrgScalar zu übergebendes Element des Typs VAScalarField
                this.rc = VAScalarField.VAScalarFieldError.UNDEF;

                this.excStr = string.Empty;
            }
        }

        /// <summary>
        /// The caller's lists. They are written only by Apply and OK, and only in non-exclusive
        /// mode.
        /// </summary>
        private List<MCScalar> pOrgScalarList;                          // Liste aller Skalare
        private List<MCMat> pOrgMatList;                                // Liste aller Matrizen
        private List<MCFct> pOrgFctList;                                // Liste aller Funktionen
        private List<VAElement> pOrgVAList;                             // Liste aller vektorielle Analysis - Skalar, Vektorfelder und CoordSys - Systeme

        /// <summary>
        /// Working copies made in the constructor. New, Delete and Set change only these lists, so
        /// Cancel can discard every edit by clearing them.
        /// </summary>
        private List<MCScalar> localScalarList;                         // Lokale Liste aller Skalare
        private List<MCMat> localMatList;                               // Lokale Liste aller Matrizen
        private List<MCFct> localFctList;                               // Lokale Liste aller Funktionen
        private List<VAElement> localVAList;                            // Lokale Liste aller vektorielle Analysis - Skalar, Vektorfelder und CoordSys - Systeme

        /// <summary>
        /// Parallel to comboBoxCoordSys.Items: entry i is the coordinate system shown as item i.
        /// Both are filled together in the same order because handlers index this list with the
        /// combo box's SelectedIndex.
        /// </summary>
        private List<VACoordSys> vaCoordSysComboList;                   // Referenzen der CoordSys-Felder der Auswahlbox

        /// <summary>
        /// Fixed in the constructor: true exactly when a field object was passed in.
        /// </summary>
        private bool isExclusive { get; set; }                          // so true, if editing is called from another dialog
        /// <summary>
        /// Set by Apply. Window_Closing turns it into DialogResult true, so a later Cancel or
        /// window close still reports the applied change.
        /// </summary>
        private bool dialogDataChanged;

        private MCOptions mcOpt;
        private MCExpressionEval mcExpressionEval;

        /// <summary>
        /// In exclusive mode this is the caller's object, changed only by copyTo in Apply or OK. In
        /// normal mode it points at the element of localVAList chosen in the name box.
        /// </summary>
        private VAScalarField vaScalarField;                            // will be edited - so equal memScalarField
        /// <summary>
        /// A copy of the last successful Set result in exclusive mode. While it is null, Apply and
        /// OK leave the caller's field untouched.
        /// </summary>
        private VAScalarField memScalarField;                           // internal VAScalarField - is necessary for exclusive editing

        /// <summary>
        /// The most recent evaluation task, null before the first Set; it is checked by
        /// questionForCancellation and awaited in showSymbolicActionWorkerResult.
        /// </summary>
        private Task symbolicActionWorker_Task;

        /// <summary>
        /// Restored by dialogIsEnabled(true) after the wait cursor.
        /// </summary>
        private Cursor orgCursor;

        /// <summary>
        /// The optional name preselects a field in normal mode; a non-null vaSF switches the dialog
        /// to exclusive mode for that one field.
        /// </summary>
        public MCWindowVADefScalarField(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, List<VAElement> pOVAL, string name = "", VAScalarField vaSF = null)
        {
            InitializeComponent();

            System.Uri iconUri = new System.Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);

            this.symbolicActionWorker_Task = null;
            this.orgCursor = this.Cursor;

            this.mcOpt = MCOptions.getMainOptionElement();

            // init
            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;
            pOrgVAList = pOVAL;

            localScalarList = new List<MCScalar>( );
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();
            localVAList = new List<VAElement>();

            vaCoordSysComboList = new List<VACoordSys>();

            dialogDataChanged = false;
            vaScalarField = vaSF;                                   // if called from Dialog Vektor -> isExclusive == true
            // Derived only from vaSF; the name argument plays no part in this choice.
            isExclusive = vaSF != null;

            memScalarField = null;                                  // will be done just when user have pressed "Setzen" Button.

            // load Greek Letters
            textBox_fct.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBox_fct.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            // Built over the caller's lists here; each non-draft evaluation in
            // symbolicActionWorker replaces it with one built over the local lists.
            mcExpressionEval = new MCExpressionEval(pOrgScalarList, pOrgMatList, pOrgFctList);

            // A null source list leaves its local copy empty.
            if ( pOrgFctList != null)
            {
                foreach (MCFct mcFct in pOrgFctList)
                {
                    // Copies, so edits in the dialog reach the caller's objects only through Apply
                    // or OK.
                    localFctList.Add(mcFct.getCopy());
                }
            }

            if ( pOrgMatList != null)
            {
                foreach (MCMat mcMat in pOrgMatList)
                {
                    localMatList.Add(mcMat.getCopy());
                }
            }

            if ( pOrgScalarList != null)
            {
                foreach (MCScalar mcScalar in pOrgScalarList)
                {
                    localScalarList.Add(mcScalar.getCopy());
                }
            }

            if ( pOrgVAList != null)
            {
                foreach (VAElement vaElem in pOrgVAList)
                {
                    localVAList.Add(vaElem.getCopy());
                }
            }

            // In exclusive mode the name box holds just this one name and is locked, and New and
            // Delete are disabled, so the field can be neither renamed nor replaced.
            if (isExclusive)
            {
                // load vaScalarField
                comboBoxScalarFieldName.Items.Add(vaScalarField.name);
                comboBoxScalarFieldName.IsEditable = false;
                buttonDeleteScalarField.IsEnabled = false;
                buttonNewScalarField.IsEnabled = false;

                // load all coordinate systems
                comboBoxCoordSys.Items.Add(MCVarious.vaCoordSys_Kartesian.name);
                // Cartesian is always entry 0. The field's own system is appended only when it is
                // not Cartesian, so the list has one or two entries.
                vaCoordSysComboList.Add((VACoordSys)MCVarious.vaCoordSys_Kartesian);

                if (vaScalarField.vaCoordSys.getVACoordSysType() != VACoordSys.VACoordSys_Type.KARTESIAN)
                {
                    vaCoordSysComboList.Add(vaScalarField.vaCoordSys);
                    comboBoxCoordSys.Items.Add(vaScalarField.vaCoordSys.name);
                }

                // set current index
                comboBoxScalarFieldName.SelectedIndex = 0;
                // Count - 1 selects the field's own system: index 1 when its system was appended,
                // or index 0 (Cartesian) when the field is Cartesian.
                comboBoxCoordSys.SelectedIndex = comboBoxCoordSys.Items.Count - 1;
            }
            else
            {
                // change labels of frame Definition from Skalar - to Skalarfield - editing
                labelDef.Content = "Definition von Ω( u, v, w ):";
                labelDef_fct.Content = "Ω :";

                // load all coordinate systems
                foreach (VACoordSys vaCS in MCVarious.vaCoordSys_List)
                {
                    // Filled and selected before the name box is loaded below, because the
                    // name-selection handler indexes this list with the coordinate box's current
                    // index.
                    vaCoordSysComboList.Add(vaCS);
                    comboBoxCoordSys.Items.Add(vaCS.name);
                }

                // set current index
                comboBoxCoordSys.SelectedIndex = 0;

                // load all skalar fieldnames
                update_ComboBoxScalarFieldName(name);

                // update_ComboBoxScalarFieldName leaves the selection at -1 when no field has the
                // requested name. With name "" and fields "phi", "psi", this picks "phi". A
                // non-empty name that is not found leaves nothing selected.
                if (name.Length == 0 && comboBoxScalarFieldName.Items.Count > 0)
                {
                    comboBoxScalarFieldName.SelectedIndex = 0;
                }
            }
        }

        // copy cp -> to Dialog Data
        private void fillWithFieldData(VAScalarField cp, VACoordSys vaCoordSys)
        {
            MCOptions mcOptions = MCOptions.getMainOptionElement();
            string notAvailable = "n.b.";

            // change labels of frame Definition from Skalar - to Skalarfield - editing
            if (vaCoordSys != null)
            {
                // The label shows the chosen system's three variable names; without a system it
                // falls back to the generic u, v, w.
                labelDef.Content = "Definition von Ω( " + vaCoordSys.u[0] + ", " + vaCoordSys.u[1] + ", " + vaCoordSys.u[2] + " ):";
                labelDef_fct.Content = "Ω :";
            }
            else
            {
                labelDef.Content = "Definition von Ω( u, v, w ):";
                labelDef_fct.Content = "Ω :";
            }

            // The definition is loaded only when the field belongs to exactly this coordinate
            // system. Otherwise the text box, value label and draft box keep whatever they showed
            // before; only the labels change.
            if (cp != null && vaCoordSys != null && vaCoordSys.Equals(cp.vaCoordSys))
            {
                textBox_fct.Text = cp.mcScalar?.getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                // Draft fields are not evaluated, so "n.b." is shown instead of a value.
                label_fct_Value.Content = cp.isDraft ? notAvailable : (cp.mcScalar?.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false) ?? string.Empty);
                checkBoxDraft.IsChecked = cp.isDraft;
            }
        }

        private void comboBoxScalarFieldName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only normal mode reacts here, since the exclusive name box holds a single fixed
                // name.
                if (!isExclusive && comboBoxScalarFieldName.SelectedIndex > -1 && comboBoxScalarFieldName.SelectedItem != null)
                {
                    string fieldName = comboBoxScalarFieldName.SelectedItem.ToString();

                    // Finds the first scalar field whose name matches by string.Compare, which is
                    // case-sensitive.
                    vaScalarField = (VAScalarField)localVAList.Find(x => x.isScalarField() && (string.Compare(x.name, fieldName) == 0));

                    if (vaScalarField != null)
                    {
                        // chk if VACoordSys are equal else - select equal VACoordSys
                        if (comboBoxCoordSys.SelectedIndex > -1 && vaCoordSysComboList[comboBoxCoordSys.SelectedIndex].Equals(vaScalarField.vaCoordSys))
                        {
                            fillWithFieldData(vaScalarField, vaScalarField.vaCoordSys);
                        }
                        else
                        {
                            comboBoxCoordSys.SelectedItem = vaScalarField.vaCoordSys?.name;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The OK/Cancel choice is not read; the dialog simply carries on.
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\n" + "Message: [" + ex.Message + "]" + "\r\n",
                                "Exception!",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        private void comboBoxCoordSys_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex is -1 while the box is empty or has been cleared.
                if (comboBoxCoordSys.SelectedIndex < 0)
                {
                    return;
                }

                // Guards the index into the parallel list vaCoordSysComboList.
                if (comboBoxCoordSys.SelectedIndex < vaCoordSysComboList.Count)
                {
                    VACoordSys cp_cs = vaCoordSysComboList[comboBoxCoordSys.SelectedIndex];

                    // chk if VACoordSys are equal
                    if ((cp_cs.getVACoordSysType() == VACoordSys.VACoordSys_Type.KARTESIAN) || cp_cs.Equals(vaScalarField?.vaCoordSys))
                    {
                        fillWithFieldData(vaScalarField, cp_cs);
                    }
                    else
                    {
                        // With null only the labels are switched to this system's variable names.
                        fillWithFieldData(null, cp_cs);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\n" + "Message: [" + ex.Message + "]" + "\r\n",
                                "Exception!",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        //! \brief update_scalarFieldName: all names in ComboBox are updated
        //! in case of exclusive editing: actual Definition is replaced
        //! The new name is selected, if contained in the list.
        private void update_ComboBoxScalarFieldName(string name)
        {
            // In exclusive mode the name list stays as it is. The shown definition comes from the
            // last successful Set if there is one, otherwise from the caller's field.
            if (isExclusive)
            {
                if (comboBoxCoordSys.SelectedIndex > -1)
                {
                    fillWithFieldData(memScalarField ?? vaScalarField, vaCoordSysComboList[comboBoxCoordSys.SelectedIndex]);
                }
            }
            else
            {
                int nameIndex = -1;

                // Clearing drops the current selection, so the box is always rebuilt from
                // localVAList.
                comboBoxScalarFieldName.Items.Clear();

                // fill active scalarField in dialog
                foreach (VAElement s in localVAList)
                {
                    if ( s.isScalarField())
                    {
                        comboBoxScalarFieldName.Items.Add(s.name);
                        if (string.Compare(s.name, name) == 0)
                        {
                            nameIndex = comboBoxScalarFieldName.Items.Count - 1;
                        }
                    }
                }

                // Stays -1 when the name is absent. After a delete, the removed name is passed in,
                // so nothing ends up selected.
                comboBoxScalarFieldName.SelectedIndex = nameIndex;                                  // update new scalarFieldName
            }
        }

        private bool validationCheck(VAScalarField vaField)
        {
            bool result = true;
            string chk = string.Empty;

            // chk is passed by reference; any text left in it afterwards counts as an input error.
            MCExpression.isValidName(vaField.name, ref chk, null, (int)MCOptions.MCForbiddenNames.KEYWORDS);

            // A draft may omit the coordinate system; a field meant for evaluation may not.
            if (!vaField.isDraft && vaField.vaCoordSys == null)
            {
                chk += "- Koordinatensystem ist nicht angegeben.\r\n";
            }

            // All collected problems are shown in one message, and the caller aborts the Set.
            if (chk.Length > 0)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + chk, "Fehler");
                result = false;
            }

            return result;
        }

        // fill dialog data into vaScalarField and register all name in lokal mc-field-vars
        private VAScalarField getDataItem()
        {
            VACoordSys cp_cs;

            // load coordinate system from Dialog
            int selectedComboBoxCoordSysIndex = comboBoxCoordSys.SelectedIndex;

            // Without a selected coordinate system the result is null, which buttonAction_Click
            // reports as incomplete input. buttonNewScalarField_Click then skips the copy into the
            // new field.
            if (selectedComboBoxCoordSysIndex > -1 && selectedComboBoxCoordSysIndex < vaCoordSysComboList.Count)
            {
                cp_cs = vaCoordSysComboList[selectedComboBoxCoordSysIndex];
            }
            else
            {
                return null;
            }

            // get the name
            string s_name = comboBoxScalarFieldName.Text;

            // get definition
            string s_def = MCExpression.prepareForProcessing(textBox_fct.Text);

            // get values from dialog
            VAScalarField cp_field = new VAScalarField(s_name, new MCScalar("ScalarField", s_def), cp_cs)
            {
                isDraft = checkBoxDraft.IsChecked.GetValueOrDefault(),
            };

            // Registers the system's scalars in the local lists, which symbolicActionWorker builds
            // its evaluator from. Drafts are never evaluated, so they skip this.
            if (!cp_field.isDraft)
            {
                cp_cs.registerScalars(localScalarList, localMatList, localFctList);
            }

            // Always a fresh object, never the list element itself; showSymbolicActionWorkerResult
            // later copies it into any existing field of the same name.
            return cp_field;
        }

        private void dialogIsEnabled(bool isEn)
        {
            this.comboBoxScalarFieldName.IsEnabled = isEn;
            this.comboBoxCoordSys.IsEnabled = isEn;
            this.checkBoxDraft.IsEnabled = isEn;
            this.textBox_fct.IsEnabled = isEn;

            // The wait cursor marks the time the evaluation task is running.
            this.Cursor = isEn ? this.orgCursor : Cursors.Wait;

            // Also called when disabling, before buttonAction_Click starts the task with
            // MCTask.cancellationToken, so the task uses the token state this call leaves.
            MCTask.resetCtsAndToken();
        }

        // create a new universal MC Name - after this - update scalarFieldName
        private void buttonNewScalarField_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return;
                }

                // The other window receives localVAList itself, so the field count before and
                // after it shows whether a scalar field was added.
                int scalarFieldCount = localVAList.Count(vaElement => vaElement.isScalarField());
                VAScalarField cp_mem = getDataItem();

                // define a new skalarFieldName in universe
                MCWindowVADefUniversalName mcWindow = new MCWindowVADefUniversalName(MCWindowVADefUniversalName.MCUniversalType.SCALARFIELD, localScalarList, localMatList, localFctList, localVAList, null);
                mcWindow.ShowDialog();

                if (scalarFieldCount != localVAList.Count(vaElement => (vaElement.isScalarField())))
                {
                    //! copy mem back to new VASkalarfield
                    VAScalarField newVASkal = (VAScalarField)localVAList.Last(vaElement => vaElement.isScalarField());

                    // The current dialog input is carried into the new field when a coordinate
                    // system is selected, so typed definitions are not lost.
                    if (cp_mem != null)
                    {
                        string orgName = newVASkal.name;

                        // copyTo also transfers the name, which is why the generated name is saved
                        // and put back afterwards.
                        cp_mem.copyTo(newVASkal);
                        newVASkal.name = orgName;
                    }

                    update_ComboBoxScalarFieldName(newVASkal.name);                                 // update scalarFieldName
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\n" + "Message: [" + ex.Message + "]" + "\r\n",
                                "Exception!",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        // set dialog data to vaScalarField, SKalarfield data will be calculated and copied to
        // permanent variables
        private void buttonSetScalarField_Click(object sender, RoutedEventArgs e)
        {
            buttonAction_Click(sender, e);
        }

        // delete the actual exiting scalarFieldName and reload all exiting actual names
        private void buttonDeleteScalarField_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation())
                {
                    return;
                }

                string name = comboBoxScalarFieldName.Text;

                if (name.Length > 0)
                {
                    // Searches all element kinds by name. A matching element that is not a scalar
                    // field raises an exception, which the catch below shows.
                    VAElement vaElement = localVAList.Find(x => (string.Compare(x.name, name) == 0));

                    if (vaElement != null)
                    {
                        if (vaElement.isScalarField())
                        {
                            localVAList.Remove(vaElement);
                            // Passing the deleted name finds no match, so the rebuilt list has no
                            // selection.
                            update_ComboBoxScalarFieldName(name);
                        }
                        else
                        {
                            throw new Exception("Das zu löschende Element [" + name + "] ist kein Skalarfeld - und kann hier nicht gelöscht werden!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\n" + "Message: [" + ex.Message + "]" + "\r\n",
                                "Exception!",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        // if any operation is active - question for cancelation
        private bool questionForCancellation()
        {
            string cancelMsgStr = "Angewählter Vorgang nicht möglich! Symbolische Berechnung dauert noch an!\r\n\r\nSoll die Berechnung abgebrochen werden?";

            return MCTask.questionForCancellation(this.symbolicActionWorker_Task, cancelMsgStr);
        }

        // set scalarField Value - because all vars are in global pOrgList or in case of exclusive: in vaField - only
        // status is managed - no copy is necessary
        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            MCSymbolicObjPassed symbolicObjPassed;

            MCOptions.getMainOptionElement();

            try
            {
                // question for existing threads?
                if (questionForCancellation())
                {
                    return;
                }

                // validation check to dialog element
                VAScalarField cp_vaScFld = getDataItem();

                // Only a non-null field is validated; null is reported as incomplete input just
                // below.
                if (cp_vaScFld != null && !validationCheck(cp_vaScFld))
                {
                    return;
                }

                // error if nothing selected
                if (cp_vaScFld == null)
                {
                    MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!\r\n" +
                                    "\n" +
                                    "Die Eingabedaten sind unvollständig oder nicht gültig und können nicht zugewiesen werden." +
                                    "",
                                    "Fehler");
                    return;
                }

                // A new carrier per run, so a result from an earlier task can never be confused
                // with this one.
                symbolicObjPassed = new MCSymbolicObjPassed();
                symbolicObjPassed.vaField = cp_vaScFld;

                // save state and prohibit operation actions
                dialogIsEnabled(false);

                // start symbolic action
                this.symbolicActionWorker_Task = Task.Factory.StartNew(() => symbolicActionWorker(symbolicObjPassed), MCTask.cancellationToken);
            }
            catch (Exception ex)
            {
                // Re-enables the controls if anything fails before the task starts, since no
                // result callback would arrive to do it.
                dialogIsEnabled(true);                                                                  // state restauration

                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\n" + "Message: [" + ex.Message + "]" + "\r\n",
                                "Exception!",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        // show result of symbolicAction Worker
        private delegate void showSymbolicActionWorkerResultDelegate(MCSymbolicObjPassed objPassed);

        //! \brief showSymbolicActionWorkerResult
        //! Show result and messages after symbolicAction Worker is finished
        private void showSymbolicActionWorkerResult(MCSymbolicObjPassed mcObjPassed)
        {
            try
            {
                // check if task is proper finished
                bool isTaskFinished = MCTask.waitForTask(symbolicActionWorker_Task, MCTask.MCCancelWaitErrorMsg.TIMING_ERROR_MSG);

                // Controls are re-enabled whatever the outcome, including when the wait failed.
                dialogIsEnabled(true);                                                                  // state restauration

                // If the task did not finish properly, its result is discarded.
                if (!isTaskFinished)
                {
                    return;
                }

                MCOptions mcOptions = MCOptions.getMainOptionElement();
                VAScalarField.VAScalarFieldError rc = mcObjPassed.rc;

                VAScalarField vaField = mcObjPassed.vaField;

                if (rc == VAScalarField.VAScalarFieldError.NO_ERROR)
                {
                    // memorize scalarField data - just when editing as exlusive variable
                    if (isExclusive)
                    {
                        // Kept as a copy. It is shown by update_ComboBoxScalarFieldName and
                        // written to the caller only on Apply or OK.
                        memScalarField = (VAScalarField)vaField.getCopy();
                    }
                    else
                    {
                        // register result in permanent variable list
                        VAElement vaElement = localVAList.Find(x => (string.Compare(x.name, vaField.name) == 0));

                        if (vaElement != null)
                        {
                            if (!vaElement.isScalarField())
                            {
                                localVAList.Remove(vaElement);
                                localVAList.Add(vaField);
                            }
                            else
                            {
                                // An existing scalar field is updated in place, so references to
                                // that element stay valid.
                                vaField.copyTo((VAScalarField)vaElement);
                            }
                        }
                        else
                        {
                            localVAList.Add(vaField);
                        }
                    }

                    // Normal mode rebuilds the name list and selects this field; exclusive mode
                    // refreshes the shown definition.
                    update_ComboBoxScalarFieldName(vaField.name);                                       // update scalarFieldName
                }
                else if (mcObjPassed.excStr.Length == 0)
                {
                    // Reached for non-error-free codes without an exception, such as
                    // NO_REAL_SCALAR or FIELD_IS_MATRIX_OR_VEKTOR.
                    MessageBox.Show("Setzen mit Berechnung kehrt mit Fehlercode zurück!\r\n[ rc = " + mcObjPassed.rc.ToString() + "]", "Fehler aufgetreten!");
                }
                else
                {
                    MessageBox.Show(
                        "Exception aufgetreten!\r\n" +
                        "\r\n" +
                        "[" + mcObjPassed.excStr + "]" +
                        "\r\nrc=[" + mcObjPassed.rc.ToString() + "]",
                        "Fehler");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Exception aufgetreten!\r\n" +
                    "\r\n" +
                    "[" + ex.Message + "]",
                    "Fehler");
            }
        }

        // symbolic action worker
        private void symbolicActionWorker(object obj_para)
        {
            // Runs on a thread-pool task. The catch does not rethrow, so every run, even a failed
            // or cancelled one, ends by posting the carrier to the UI thread through
            // Dispatcher.BeginInvoke.
            MCSymbolicObjPassed mcObjPassed = (MCSymbolicObjPassed)obj_para;

            try
            {
                VAScalarField cp_vaScFld = mcObjPassed.vaField;

                // calculate
                if (!cp_vaScFld.isDraft)
                {
                    // Built over the local lists, so evaluation sees unapplied edits and the
                    // coordinate scalars that getDataItem registered.
                    mcExpressionEval = new MCExpressionEval(localScalarList, localMatList, localFctList);

                    // The definition is read back as text at display precision and evaluated from
                    // that string.
                    MCSymTab mcResult = mcExpressionEval.eval(cp_vaScFld.mcScalar.getStringValue(MCOptions.MCPrecision.DISPLAY), 0);

                    if (mcResult.isRealScalar())
                    {
                        // Only a real scalar result is stored and counts as success.
                        cp_vaScFld.mcScalar.d_value = mcResult.mcScalar.d_value;
                        mcObjPassed.rc = VAScalarField.VAScalarFieldError.NO_ERROR;
                    }
                    else if (mcResult.isScalar())
                    {
                        // A complex or other non-real scalar zeroes the value and reports an
                        // error, so it is not stored.
                        cp_vaScFld.mcScalar.d_value = 0.0;
                        mcObjPassed.rc = VAScalarField.VAScalarFieldError.NO_REAL_SCALAR;
                    }
                    else if (mcResult.isMatrix())
                    {
                        cp_vaScFld.mcScalar.d_value = 0.0;
                        mcObjPassed.rc = VAScalarField.VAScalarFieldError.FIELD_IS_MATRIX_OR_VEKTOR;
                    }
                    else
                    {
                        // In this case d_value is left unchanged; the error code alone prevents
                        // storing.
                        mcObjPassed.rc = VAScalarField.VAScalarFieldError.FIELD_NO_SCALAR_NOR_MATRIX_NOR_VECTOR;
                    }
                }
                else
                {
                    // Drafts skip evaluation and count as success, so they are stored without a
                    // value.
                    mcObjPassed.rc = VAScalarField.VAScalarFieldError.NO_ERROR;
                }
            }
            catch (Exception ex)
            {
                // Cancellation gets its own code, CANCELLED_BY_USER; every other exception becomes
                // EXCAUGHT.
                mcObjPassed.rc = MCTask.isOperationCanceledException(ex) ? VAScalarField.VAScalarFieldError.CANCELLED_BY_USER : VAScalarField.VAScalarFieldError.EXCAUGHT;
                mcObjPassed.excStr = ex.Message;
            }

            // inform Main Thread
            this.Dispatcher.BeginInvoke(new showSymbolicActionWorkerResultDelegate(showSymbolicActionWorkerResult), mcObjPassed);
        }

        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // question for existing threads?
                if (questionForCancellation())
                {
                    return;
                }

                // init
                if (!isExclusive)
                {
                    // The caller's lists are replaced by copies, so the local lists stay
                    // independent and editing can continue after Apply.
                    pOrgFctList.Clear();
                    pOrgMatList.Clear();
                    pOrgScalarList.Clear();
                    pOrgVAList.Clear();

                    foreach (MCFct mcFct in localFctList)
                    {
                        pOrgFctList.Add(mcFct.getCopy());
                    }

                    foreach (MCMat mcMat in localMatList)
                    {
                        pOrgMatList.Add(mcMat.getCopy());
                    }

                    foreach (MCScalar mcScalar in localScalarList)
                    {
                        pOrgScalarList.Add(mcScalar.getCopy());
                    }

                    foreach (VAElement vaElem in localVAList)
                    {
                        pOrgVAList.Add(vaElem.getCopy());
                    }

                    // Makes Window_Closing report DialogResult true, however the window is closed
                    // later.
                    dialogDataChanged = true;
                }
                else
                {
                    //  just exclusive editing
                    if ( memScalarField != null)
                    {
                        // Exclusive mode writes the last Set result into the caller's field and
                        // keeps the dialog open.
                        memScalarField.copyTo(vaScalarField);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\n" + "Message: [" + ex.Message + "]" + "\r\n",
                                "Exception!",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // question for existing threads?
                if (questionForCancellation())
                {
                    return;
                }

                // clear memory and return
                localFctList.Clear();
                localMatList.Clear();
                localScalarList.Clear();
                localVAList.Clear();

                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\n" + "Message: [" + ex.Message + "]" + "\r\n",
                                "Exception!",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // question for existing threads?
                if (questionForCancellation())
                {
                    return;
                }

                // init
                if (!isExclusive)
                {
                    pOrgFctList.Clear();
                    pOrgMatList.Clear();
                    pOrgScalarList.Clear();
                    pOrgVAList.Clear();

                    foreach (MCFct mcFct in localFctList)
                    {
                        // Unlike Apply, the local objects themselves are handed over. This is only
                        // safe because the local lists are cleared and the dialog closes right
                        // after.
                        pOrgFctList.Add(mcFct);
                    }

                    foreach (MCMat mcMat in localMatList)
                    {
                        pOrgMatList.Add(mcMat);
                    }

                    foreach (MCScalar mcScalar in localScalarList)
                    {
                        pOrgScalarList.Add(mcScalar);
                    }

                    foreach (VAElement vaElem in localVAList)
                    {
                        pOrgVAList.Add(vaElem);
                    }

                    // clear memory and return
                    localFctList.Clear();
                    localMatList.Clear();
                    localScalarList.Clear();
                    localVAList.Clear();

                    // Only normal mode sets DialogResult here; in exclusive mode the caller sees
                    // the change through its own field object.
                    DialogResult = true;
                }
                else
                {
                    //  just exclusive editing - memScalarField was made ready in the "Setzen" Routine
                    if (memScalarField != null)
                    { 
                        // Without a successful Set, memScalarField is null and the caller's field
                        // is left as it was.
                        memScalarField.copyTo(vaScalarField); 
                    }
                }

                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\n" + "Message: [" + ex.Message + "]" + "\r\n",
                                "Exception!",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 opens the help file at the keyword index entry "Skalarfelder".
                System.Windows.Forms.Help.ShowHelp((System.Windows.Forms.Control)null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Skalarfelder");
            }
            else if (e.Key == Key.Escape)
            {
                // Escape behaves like Cancel, with the same check for a running evaluation.
                buttonCancel_Click(sender, null);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // question for existing threads?
                if (questionForCancellation())
                {
                    // Vetoes closing while an evaluation still runs, whenever
                    // questionForCancellation says the action must not go ahead.
                    e.Cancel = true;
                    return;
                }

                if (dialogDataChanged)
                {
                    // After an Apply, the dialog reports success even when it is closed by Cancel,
                    // Escape or the window's close button.
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n" + "\n" + "Message: [" + ex.Message + "]" + "\r\n",
                                "Exception!",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning);
            }
        }
    }
}
