/*
 * Dialog for defining, editing and deleting field vectors. Each VAFieldVector is also handled here
 * as a VAPosVector and holds a position part r and a vector part v, in coordinate-system (uvw) and
 * Cartesian (kart) form. The dialog works on local lists built from the caller's scalar, matrix,
 * function and vector-element lists, and writes them back only on Apply or OK; when a
 * VAFieldVector is passed in, it edits only that vector and hands the result back through that
 * object. Selecting a name or a coordinate system refills the display through fillWithVectorData.
 * Setting a vector builds it in getDataItem, checks it, evaluates it on a background Task and
 * stores the result on the UI thread in showSymbolicActionWorkerResult.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SelvaVel
{
    /// <summary>
    /// Interaktionslogik für MCWindowVADefFieldVector.xaml
    /// </summary>
    public partial class MCWindowVADefFieldVector : Window
    {
        //---------------------------------------------------------------
        // Membervariables
        //
        private readonly List<MCScalar> pOrgScalarList;
        /// <summary>
        /// The pOrg lists, together with pOrgScalarList above, belong to the caller. They are read
        /// once in the constructor and overwritten only by Apply or OK in non-exclusive mode.
        /// </summary>
        private readonly List<MCMat> pOrgMatList;
        private readonly List<MCFct> pOrgFctList;
        private readonly List<VAElement> pOrgVAList;

        /// <summary>
        /// Working lists the dialog edits, evaluates against and registers coordinate-system
        /// scalars into. Until Apply or OK, changes stay here and the caller's lists are untouched.
        /// </summary>
        private readonly List<MCScalar> localScalarList;
        private readonly List<MCMat> localMatList;
        private readonly List<MCFct> localFctList;
        private readonly List<VAElement> localVAList;
        /// <summary>
        /// Kept parallel to comboBoxCoordSys.Items: index i of the combo box names the VACoordSys
        /// at index i here. The selection handlers and getDataItem rely on this to map
        /// SelectedIndex back to a coordinate system.
        /// </summary>
        private readonly List<VACoordSys> vaCoordSysComboList;
        //---------------------------------------------------------------
        private bool dialogDataChanged;
        //---------------------------------------------------------------
        private MCExpressionEval mcExpressionEval;
        //---------------------------------------------------------------
        private bool isExclusive { get; set; }
        /// <summary>
        /// The vector currently shown. In exclusive mode it is the caller's object; otherwise it is
        /// the element found in localVAList for the selected name, or null if there is none.
        /// </summary>
        private VAFieldVector vaFieldVector;
        /// <summary>
        /// Used only in exclusive mode: holds a copy of the last successfully evaluated vector. It
        /// is copied into vaFieldVector on Apply or OK, and update_ComboBoxVectorName shows it in
        /// preference to vaFieldVector.
        /// </summary>
        private VAFieldVector memFieldVector;
        /// <summary>
        /// Source of the data that getDataItem carries into a new vector, such as the position
        /// part, when the selected coordinate system matches this vector's own.
        /// </summary>
        private VAPosVector selectedPosVector;
        //---------------------------------------------------------------
        private class MCSymbolicObjPassed
        {
            /// <summary>
            /// Carries input and result between the UI thread and the background worker. The worker
            /// fills rc and excStr, and showSymbolicActionWorkerResult reads them after the
            /// dispatcher hands the object back.
            /// </summary>
            public VAFieldVector vaVector;
            public VAPosVector.VAVectorError rc;
            public string excStr;
            /// <summary>
            /// rc starts as UNDEF and excStr as empty, so an empty excStr after a failed run
            /// selects the "error code" message rather than the exception message.
            /// </summary>
            public MCSymbolicObjPassed()
            {
                vaVector = null;
                rc = VAPosVector.VAVectorError.UNDEF;
                excStr = string.Empty;
            }
        }
        //---------------------------------------------------------------
        private Task symbolicActionWorker_Task;
        /// <summary>
        /// Cursor saved at construction, so dialogIsEnabled can restore it after showing the wait
        /// cursor.
        /// </summary>
        private Cursor orgCursor;
        //---------------------------------------------------------------
        public MCWindowVADefFieldVector(
                List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, List<VAElement> pOVAL, string name, VAFieldVector vaFV = null)
        {
            // InitializeComponent must run first, because every later step uses the XAML controls.
            // Callers pass a vector in vaFV to edit only that vector; otherwise name preselects an
            // entry of the vector combo box.
            InitializeComponent();

            // The window icon is loaded as a pack URI resource from the application assembly.
            var uriSource = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(uriSource);
            //---------------------------------------------------------------
            symbolicActionWorker_Task = null;
            // No evaluation task exists yet; questionForCancellation receives this null task until
            // the first Set action.
            orgCursor = this.Cursor;
            //---------------------------------------------------------------
            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;
            pOrgVAList = pOVAL;
            //---------------------------------------------------------------
            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();
            localVAList = new List<VAElement>();
            vaCoordSysComboList = new List<VACoordSys>();
            //---------------------------------------------------------------
            dialogDataChanged = false;
            //---------------------------------------------------------------
            vaFieldVector = vaFV;
            // Exclusive mode is chosen purely by whether a vector was passed in; the rest of the
            // class branches on this flag.
            isExclusive = (vaFV != null);
            memFieldVector = null;
            selectedPosVector = null;
            //---------------------------------------------------------------
            textBox_vu.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBox_vu.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            //
            textBox_vv.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBox_vv.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            //
            textBox_vw.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBox_vw.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            //---------------------------------------------------------------
            if (pOrgFctList != null)
            {
                // The local lists receive whatever each item's getCopy returns, so editing in this
                // dialog works on those results rather than on the caller's items. A null caller
                // list leaves the matching local list empty.
                foreach (var item in pOrgFctList)
                {
                    localFctList.Add(item.getCopy());
                }
            }

            if (pOrgMatList != null)
            {
                foreach (var item in pOrgMatList)
                {
                    localMatList.Add(item.getCopy());
                }
            }

            if (pOrgScalarList != null)
            {
                foreach (var item in pOrgScalarList)
                {
                    localScalarList.Add(item.getCopy());
                }
            }

            if (pOrgVAList != null)
            {
                foreach (var item in pOrgVAList)
                {
                    localVAList.Add(item.getCopy());
                }
            }
            //---------------------------------------------------------------
            if (isExclusive == true)
            {
                // In exclusive mode the name combo box holds one fixed, non-editable entry. New
                // and Delete are disabled because only the passed vector may change.
                comboBoxVectorName.Items.Add(vaFieldVector.name);
                comboBoxVectorName.IsEditable = false;
                selectedPosVector = vaFieldVector;

                buttonDeleteVector.IsEnabled = false;
                buttonNewVector.IsEnabled = false;

                // Exclusive mode offers only Cartesian plus the vector's own system, added as a
                // second entry unless that system is itself Cartesian. For a vector in a
                // non-Cartesian system the combo box lists two entries, index 0 Cartesian and
                // index 1 the vector's system.
                vaCoordSysComboList.Add(MCVarious.vaCoordSys_Kartesian);
                comboBoxCoordSys.Items.Add(MCVarious.vaCoordSys_Kartesian.name);
                if (vaFieldVector.vaCoordSys.getVACoordSysType() != VACoordSys.VACoordSys_Type.KARTESIAN)
                {
                    vaCoordSysComboList.Add(vaFieldVector.vaCoordSys);
                    comboBoxCoordSys.Items.Add(vaFieldVector.vaCoordSys.name);
                }
                //
                comboBoxVectorName.SelectedIndex = 0;
                // Index 0 is the Cartesian entry, so the vector first appears in Cartesian form,
                // which fillWithVectorData reads from v_kart.
                comboBoxCoordSys.SelectedIndex = 0;
            }
            else
            {
                // Non-exclusive mode offers every system in MCVarious.vaCoordSys_List, in list
                // order, keeping vaCoordSysComboList parallel to the combo items.
                foreach (var item in MCVarious.vaCoordSys_List)
                {
                    vaCoordSysComboList.Add(item);
                    comboBoxCoordSys.Items.Add(item.name);
                }

                // The coordinate system is selected before the name list is built, so the name
                // selection handler can already compare the vector's system with a selected entry.
                comboBoxCoordSys.SelectedIndex = 0;

                // Fills the name combo box and selects the entry that equals name. If no field
                // vector has that name, the selection stays at -1.
                update_ComboBoxVectorName(name);
                // An empty name falls back to the first field vector, if there is one; an
                // unmatched non-empty name leaves nothing selected.
                if ((name.Length == 0) && (comboBoxVectorName.Items.Count > 0))
                    comboBoxVectorName.SelectedIndex = 0;
            }
        }
        //---------------------------------------------------------------
        private void fillWithVectorData(
                VAFieldVector cp, VACoordSys vaCoordSys)
        {
            // Fills the definition labels for vaCoordSys and, when cp is given, the three
            // component text boxes and value labels. The text boxes are left unchanged when cp is
            // null, or when vaCoordSys is neither cp's own system nor Cartesian.
            MCOptions mcOptions = MCOptions.getMainOptionElement();
            // Shown in place of a numeric value while the vector is a draft or the needed matrix
            // is null.
            string _nb = "n.b.";
            //---------------------------------------------------------------
            if (vaCoordSys != null)
            {
                // Labels are built from the coordinate names u[0..2]. A system with u = { "r",
                // "p", "z" } gives "Definition von v( r, p, z ):", and the first component label
                // reads "e__r:".
                labelDef.Content = "Definition von v( " + vaCoordSys.u[0] + ", " + vaCoordSys.u[1] + ", " + vaCoordSys.u[2] + " ):";
                labelDef_vu.Content = "e__" + vaCoordSys.u[0] + ":";
                labelDef_vv.Content = "e__" + vaCoordSys.u[1] + ":";
                labelDef_vw.Content = "e__" + vaCoordSys.u[2] + ":";
            }
            else
            {
                // Without a coordinate system the generic names u, v, w are shown.
                labelDef.Content = "Definition von v( u, v, w ):";
                labelDef_vu.Content = "e__u:";
                labelDef_vv.Content = "e__v:";
                labelDef_vw.Content = "e__w:";
            }

            // Component values are filled only when there are both a vector and a target system.
            if ((cp != null) && (vaCoordSys != null))
            {
                // The main label is relabelled with the vector's own coordinate names even when
                // the components below come from the Cartesian form.
                if (cp?.vaCoordSys != null)
                    labelDef.Content = "Definition von v( " + cp.vaCoordSys.u[0] + ", " + cp.vaCoordSys.u[1] + ", " + cp.vaCoordSys.u[2] + " ):";

                // The vector's own system shows v_uvw, the components as they were entered. A
                // missing v_uvw leaves the text boxes empty.
                if (vaCoordSys.Equals(cp.vaCoordSys))
                {
                    // Text boxes receive the stored expression strings, while the value labels
                    // below receive the evaluated values.
                    textBox_vu.Text = cp.v_uvw?.m[0, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    textBox_vv.Text = cp.v_uvw?.m[1, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    textBox_vw.Text = cp.v_uvw?.m[2, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    //
                    label_vu_Value.Content = (cp.isDraft ||
                                       (cp.v_uvw == null)) ? _nb
                                            : cp.v_uvw.m[0, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                    // Same rule for the second component: "n.b." for a draft or a missing matrix,
                    // otherwise the evaluated value.
                    label_vv_Value.Content = (cp.isDraft ||
                                       (cp.v_uvw == null)) ? _nb
                                            : cp.v_uvw.m[1, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                    label_vw_Value.Content = (cp.isDraft ||
                                       (cp.v_uvw == null)) ? _nb
                                            : cp.v_uvw.m[2, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                    
                    checkBoxDraft.IsChecked = cp.isDraft;
                }
                else if (vaCoordSys.getVACoordSysType() == VACoordSys.VACoordSys_Type.KARTESIAN)
                {
                    // A Cartesian target that differs from the vector's own system shows v_kart,
                    // the Cartesian components that getDataItem produces through
                    // transfer_vUVW_To_vKart.
                    textBox_vu.Text = cp.v_kart?.m[0, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    textBox_vv.Text = cp.v_kart?.m[1, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    textBox_vw.Text = cp.v_kart?.m[2, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    //
                    label_vu_Value.Content = (cp.isDraft ||
                                       (cp.v_kart == null)) ? _nb
                                            : cp.v_kart.m[0, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                    label_vv_Value.Content = (cp.isDraft ||
                                       (cp.v_kart == null)) ? _nb
                                            : cp.v_kart.m[1, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                    label_vw_Value.Content = (cp.isDraft ||
                                       (cp.v_kart == null)) ? _nb
                                            : cp.v_kart.m[2, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                    
                    // The draft box follows the vector only in the two filled branches.
                    checkBoxDraft.IsChecked = cp.isDraft;
                }
            }
        }
        //---------------------------------------------------------------
        private void comboBoxVectorName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception is reported in a message box, so a failed load never escapes the event
            // handler.
            try
            {
                // Ignored in exclusive mode, and while the selection is cleared (index -1), which
                // happens whenever update_ComboBoxVectorName clears the items.
                if ((isExclusive == false) &&
                    (comboBoxVectorName.SelectedIndex > -1) &&
                    (comboBoxVectorName.SelectedItem != null))
                {
                    // Only field vectors are searched, so a scalar or other element with the same
                    // name is skipped; string.Compare makes the match case-sensitive.
                    string vectorName = comboBoxVectorName.SelectedItem.ToString();
                    // When no field vector has the selected name, vaFieldVector becomes null and
                    // the display is not refreshed.
                    vaFieldVector = localVAList.Find(x => x.isFieldVector() && (string.Compare(x.name, vectorName) == 0)) as VAFieldVector;
                    if (vaFieldVector != null)
                    {
                        // The selected vector also becomes the source that getDataItem copies from
                        // when the coordinate system matches.
                        selectedPosVector = vaFieldVector;

                        // If the selected coordinate system already equals the vector's system,
                        // the display is refreshed directly, because assigning the same selection
                        // would not raise a change event.
                        if ((comboBoxCoordSys.SelectedIndex > -1) && (vaCoordSysComboList[comboBoxCoordSys.SelectedIndex].Equals(vaFieldVector.vaCoordSys)))
                        {
                            fillWithVectorData(
                                vaFieldVector,
                                vaFieldVector.vaCoordSys);
                        }
                        else
                        {
                            // Otherwise the coordinate combo box is switched to the vector's
                            // system by name, and its own selection handler then refills the
                            // display.
                            comboBoxCoordSys.SelectedItem = vaFieldVector.vaCoordSys?.name;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Unexpected errors are shown to the user rather than propagated.
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                    "Message: [" + exc.Message + "]" + "\r\n",
                                    "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);

            }
        }
        //---------------------------------------------------------------
        private void comboBoxCoordSys_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Maps the new coordinate-system selection to a VACoordSys and redraws the display for
            // it.
            try
            {
                // Index -1 occurs when the selection is cleared; nothing is redrawn then.
                if (comboBoxCoordSys.SelectedIndex < 0)
                    return;
                //
                if (comboBoxCoordSys.SelectedIndex < vaCoordSysComboList.Count)
                {
                    // The index check above keeps the lookup inside the parallel list.
                    VACoordSys crdSysTemp = vaCoordSysComboList[comboBoxCoordSys.SelectedIndex];
                    
                    // A vector can be shown in Cartesian form or in its own system. For any other
                    // system only the labels change, by passing null as the vector, and the text
                    // boxes keep their previous content.
                    if ((crdSysTemp.getVACoordSysType() == VACoordSys.VACoordSys_Type.KARTESIAN) ||
                        (crdSysTemp.Equals(vaFieldVector?.vaCoordSys) == true))
                    {
                        fillWithVectorData(
                            vaFieldVector,
                            crdSysTemp);
                    }
                    else
                    {
                        // Passing null makes fillWithVectorData update the labels for crdSysTemp
                        // only.
                        fillWithVectorData(
                            null,
                            crdSysTemp);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                    "Message: [" + exc.Message + "]" + "\r\n",
                                    "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        //---------------------------------------------------------------
        private void update_ComboBoxVectorName(string name)
        {
            // Refreshes the display after a vector is stored, created or deleted; name selects the
            // entry afterwards in non-exclusive mode.
            if (isExclusive == true)
            {
                // In exclusive mode there is no list to rebuild. The display is refreshed from the
                // pending evaluated copy if there is one, otherwise from the caller's vector.
                if (comboBoxCoordSys.SelectedIndex > -1)
                    fillWithVectorData(
                            (memFieldVector != null? memFieldVector: vaFieldVector),
                            vaCoordSysComboList[comboBoxCoordSys.SelectedIndex]);
            }
            else
            {
                // Stays -1 when no field vector carries the given name, for example right after
                // that vector was deleted.
                int selectIndex = -1;
                //
                comboBoxVectorName.Items.Clear();
                // Entries follow the order of field vectors in localVAList, and other element
                // kinds are skipped.
                foreach (var item in localVAList)
                {
                    if (item.isFieldVector())
                    {
                        comboBoxVectorName.Items.Add(item.name);
                        if (string.Compare(item.name, name) == 0)
                            selectIndex = comboBoxVectorName.Items.Count - 1;
                    }
                }

                // Clearing the items drops the selection, so assigning selectIndex here raises
                // SelectionChanged again and reloads the vector, even when its name is the same as
                // before.
                comboBoxVectorName.SelectedIndex = selectIndex;
            }
        }
        //---------------------------------------------------------------
        private bool validationCheck(VAFieldVector vaVector)
        {
            // Gathers every problem into errStr and shows them together in one message box.
            // Returns false if any text was collected.
            bool retValue = true;
            string errStr = string.Empty;

            // The name check appends its findings to errStr through the ref argument and runs for
            // drafts too.
            MCExpression.isValidName(vaVector.name, ref errStr, null, (int)MCOptions.MCForbiddenNames.KEYWORDS);

            // Drafts skip the coordinate-system and matrix checks, so an incomplete vector can be
            // saved as a draft.
            if (vaVector.isDraft == false)
            {
                if (vaVector.vaCoordSys == null)
                    errStr = errStr + "- Koordinatensystem ist nicht angegeben.\r\n";

                // Both the position part r_uvw and the field part v_uvw must be 3x1 matrices with
                // three non-null entries. Each part reports only its first failing level: missing,
                // wrong shape, or empty entries.
                if (vaVector.r_uvw == null)
                    errStr = errStr + "- Der Ortsvektor wurde nicht initialisiert!\r\n";
                else if ((vaVector.r_uvw.m == null) ||
                         (vaVector.r_uvw.rows != 3) ||
                         (vaVector.r_uvw.columns != 1))
                    errStr = errStr + "- Der Ortsvektor wurde fehlerhaft initialisiert!\r\n";
                else if ((vaVector.r_uvw.m[0, 0] == null) ||
                         (vaVector.r_uvw.m[1, 0] == null) ||
                         (vaVector.r_uvw.m[2, 0] == null))
                    errStr = errStr + "- Der Ortsvektor wurde nicht mit Daten initialisiert!\r\n";
                //
                if (vaVector.v_uvw == null)
                    errStr = errStr + "- Der Feldvektor wurde nicht initialisiert!\r\n";
                else if ((vaVector.v_uvw.m == null) ||
                         (vaVector.v_uvw.rows != 3) ||
                         (vaVector.v_uvw.columns != 1))
                    errStr = errStr + "- Der Feldvektor wurde fehlerhaft initialisiert!\r\n";
                else if ((vaVector.v_uvw.m[0, 0] == null) ||
                         (vaVector.v_uvw.m[1, 0] == null) ||
                         (vaVector.v_uvw.m[2, 0] == null))
                    errStr = errStr + "- Der Feldvektor wurde nicht mit Daten initialisiert!\r\n";
            }
            //
            if (errStr.Length > 0)
            {
                // The title and all error lines appear in a single dialog.
                MessageBox.Show(
                        "Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + errStr,
                        "Fehler");
                retValue = false;
            }
            return retValue;
        }
       //---------------------------------------------------------------
        private VAFieldVector getDataItem()
        {
            // Builds a new VAFieldVector from the current inputs, or returns null when no valid
            // coordinate system is selected. For non-drafts it also computes the Cartesian form
            // and runs a plausibility check, and any exception from these steps reaches the
            // caller.
            VACoordSys selectedVACoordSys = null;
            //
            int selectedCs = comboBoxCoordSys.SelectedIndex;
            // The range check guards the parallel list; an out-of-range index yields null, which
            // callers report as incomplete input.
            if ((selectedCs > -1) && (selectedCs < vaCoordSysComboList.Count))
                selectedVACoordSys = vaCoordSysComboList[selectedCs];
            else
                return null;
            //
            string vectorName = comboBoxVectorName.Text;

            // The name comes from the combo box Text, so in non-exclusive mode a typed name that
            // is not in the list is used as is.
            VAFieldVector retVAVector = new VAFieldVector(vectorName, selectedVACoordSys);

            // The source vector's data is carried over only when it lives in the same coordinate
            // system; otherwise the new vector holds only what its constructor and the lines below
            // supply.
            if ((selectedPosVector != null) && selectedVACoordSys.Equals(selectedPosVector.vaCoordSys))
            {
                selectedPosVector.copyTo(retVAVector);
                // copyTo may bring the source's name along, so the name from the combo box is set
                // again to win.
                retVAVector.name = vectorName;
            }

            // The three components are always replaced by the text box contents, after
            // prepareForProcessing, regardless of what copyTo brought over.
            retVAVector.v_uvw.m[0, 0] = new MCScalar("vu", MCExpression.prepareForProcessing(textBox_vu.Text));
            retVAVector.v_uvw.m[1, 0] = new MCScalar("vv", MCExpression.prepareForProcessing(textBox_vv.Text));
            retVAVector.v_uvw.m[2, 0] = new MCScalar("vw", MCExpression.prepareForProcessing(textBox_vw.Text));

            // An indeterminate draft check box counts as not a draft.
            retVAVector.isDraft = checkBoxDraft.IsChecked.GetValueOrDefault();
            //
            if (retVAVector.isDraft == false)
            {
                // The coordinate system registers its scalars into the local lists before the
                // simplifier is built on them, so expressions that use the coordinates can be
                // handled.
                selectedVACoordSys.registerScalars(
                    localScalarList,
                    localMatList,
                    localFctList);

                // The same simplifier serves both the uvw-to-Cartesian transfer and the
                // plausibility check below.
                MCExpressionSimplify mcExpressionSimplify =
                        new MCExpressionSimplify(
                                localScalarList,
                                localMatList,
                                localFctList);

                // Derives v_kart from v_uvw; the worker later evaluates both.
                retVAVector.transfer_vUVW_To_vKart(mcExpressionSimplify);

                MCExpressionPlausibility.MCPlbPurpose mcPlbPurpose =
                        MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL;
                MCExpressionPlausibility mcExpressionPlausibility =
                        new MCExpressionPlausibility(mcExpressionSimplify, mcPlbPurpose);

                // The position part is converted to Cartesian form before its plausibility is
                // checked.
                retVAVector.substituteUVWToKartesian();

                // Only r_kart is passed to the plausibility check.
                mcExpressionPlausibility.checkPlausibility(
                        retVAVector.r_kart);
            }
            // A draft is returned without any Cartesian conversion or check.
            return retVAVector;
        }
        //---------------------------------------------------------------
        private void dialogIsEnabled(bool isEn)
        {
            // Locks or unlocks the inputs while the background evaluation runs. Buttons stay
            // enabled; their handlers are held back by questionForCancellation instead.
            comboBoxVectorName.IsEnabled = isEn;
            comboBoxCoordSys.IsEnabled = isEn;
            checkBoxDraft.IsEnabled = isEn;
            textBox_vu.IsEnabled = isEn;
            textBox_vv.IsEnabled = isEn;
            textBox_vw.IsEnabled = isEn;

            // Shows the wait cursor while disabled and restores the cursor saved at construction
            // afterwards.
            this.Cursor = (isEn == true) ? orgCursor : System.Windows.Input.Cursors.Wait;
            // Also resets the shared cancellation source, so a task started after
            // dialogIsEnabled(false) gets a fresh token.
            MCTask.resetCtsAndToken();
        }
        //---------------------------------------------------------------
        #region ::Program-Logik::
        //---------------------------------------------------------------
        private void buttonNewVector_Click(object sender, RoutedEventArgs e)
        {
            // Creates a vector through the name dialog and fills it with the inputs currently on
            // screen.
            try
            {
                // When questionForCancellation returns true, this handler stops.
                if (questionForCancellation() == true)
                    return;
                //
                int lastIndex = localVAList.Where(vaElement => vaElement.isFieldVector()).Count();
                //
                VAFieldVector edittedVector = getDataItem();


                // The name dialog works directly on the local lists, so a vector it creates
                // appears in localVAList. The inputs were captured by getDataItem before it
                // opened.
                MCWindowVADefUniversalName mcWindowVADefUniversalName =
                                new MCWindowVADefUniversalName(
                                    MCWindowVADefUniversalName.MCUniversalType.FIELDVECTOR,
                                    localScalarList,
                                    localMatList,
                                    localFctList,
                                    localVAList,
                                    null);
                // Blocks until the name dialog is closed.
                mcWindowVADefUniversalName.ShowDialog();

                // A change in the field-vector count signals that a vector was created; if the
                // count is unchanged, nothing else happens.
                if (lastIndex != localVAList.Where(vaElement => vaElement.isFieldVector()).Count())
                {
                    // The newly created vector is taken to be the last field vector in the list.
                    VAFieldVector newVector = localVAList.Where(vaElement => vaElement.isFieldVector()).Last() as VAFieldVector;

                    // If the inputs could be turned into a vector, their data replaces the new
                    // vector's contents. The new vector's name is saved before copyTo and restored
                    // after it. For example, inputs captured under name a, copied into new vector
                    // b, leave b holding the data with name b.
                    if (edittedVector != null)
                    {
                        string edittedVectorName = newVector.name;
                        edittedVector.copyTo(newVector);
                        newVector.name = edittedVectorName;
                    }

                    // Rebuilding the combo box selects the new vector and reloads it through the
                    // selection handler.
                    update_ComboBoxVectorName(newVector.name);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                    "Message: [" + exc.Message + "]" + "\r\n",
                                    "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        //---------------------------------------------------------------
        private void buttonSetVector_Click(object sender, RoutedEventArgs e)
        {
            // Setting a vector is the same action as buttonAction_Click.
            buttonAction_Click(sender, e);
        }
        //---------------------------------------------------------------
        private void buttonDeleteVector_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the field vector whose name is in the combo box.
            try
            {
                if (questionForCancellation() == true)
                    return;
                //
                string item_text = comboBoxVectorName.Text;
                // An empty name does nothing.
                if (item_text.Length > 0)
                {
                    VAElement oldVar;
                    // The search covers all element kinds so that a same-named non-field element
                    // can be reported instead of being ignored.
                    oldVar = localVAList.Find(x => string.Compare(x.name, item_text) == 0) as VAElement;
                    if (oldVar != null)
                    {
                        // Only field vectors may be removed here; any other kind raises an
                        // exception that the catch below shows to the user.
                        if (oldVar.isFieldVector())
                        {
                            localVAList.Remove(oldVar);
                            // The deleted name no longer matches any entry, so the name selection
                            // becomes -1.
                            update_ComboBoxVectorName(item_text);
                        }
                        else
                            throw new Exception(
                                "Das zu löschende Element [" + item_text +
                                "] ist kein FeldVektor - und kann hier nicht gelöscht werden!");
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                    "Message: [" + exc.Message + "]" + "\r\n",
                                    "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        //---------------------------------------------------------------
        private void buttonViewPosVector_Click(object sender, RoutedEventArgs e)
        {
            // Opens the position-vector dialog for the current vector, then redraws this dialog.
            try
            {
                if (questionForCancellation() == true)
                    return;

                // Requires a coordinate system and both forms of the position part; otherwise the
                // click does nothing.
                if ((vaFieldVector?.vaCoordSys != null) && 
                    (vaFieldVector?.r_kart != null) && 
                    (vaFieldVector?.r_uvw != null))
                {
                    // Passing vaFieldVector as the last argument hands the position dialog this
                    // very object, along with the local lists.
                    MCWindowVADefPosVector mcDialogVector =
                                new MCWindowVADefPosVector(
                                    localScalarList,
                                    localMatList,
                                    localFctList,
                                    localVAList,
                                    string.Empty,
                                    vaFieldVector);
                    // Blocks until the position dialog closes.
                    mcDialogVector.ShowDialog();

                    // The display is refreshed from vaFieldVector afterwards, directly if its
                    // system is selected, otherwise by switching the coordinate combo box, whose
                    // handler redraws.
                    if ((comboBoxCoordSys.SelectedIndex > -1) && (vaCoordSysComboList[comboBoxCoordSys.SelectedIndex].Equals(vaFieldVector.vaCoordSys)))
                    {
                        fillWithVectorData(
                            vaFieldVector,
                            vaFieldVector.vaCoordSys);
                    }
                    else
                    {
                        comboBoxCoordSys.SelectedItem = vaFieldVector.vaCoordSys.name;
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                    "Message: [" + exc.Message + "]" + "\r\n",
                                    "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        //---------------------------------------------------------------
        private bool questionForCancellation()
        {
            // Every action handler calls this first and stops when it returns true; Window_Closing
            // uses the same result to cancel the close.
            string questionTextX =
                        "Angewählter Vorgang nicht möglich! " +
                        "Symbolische Berechnung dauert noch an!\r\n\r\n" +
                        "Soll die Berechnung abgebrochen werden?";
            // The current task, which may be null before the first run, and the question text are
            // passed to MCTask, whose answer decides whether the caller proceeds.
            return (MCTask.questionForCancellation(symbolicActionWorker_Task, questionTextX));
        }
        //---------------------------------------------------------------
        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            // Builds the vector from the inputs, validates it and starts its numeric evaluation on
            // a background Task; the result is handled later in showSymbolicActionWorkerResult.
            MCOptions mcOptions = MCOptions.getMainOptionElement();
            string errStr = string.Empty;
            //---------------------------------------------------------------
            try
            {
                // A running evaluation must not be replaced by a second one without the user's
                // decision.
                if (questionForCancellation() == true)
                    return;
                //
                VAFieldVector edittedVector = getDataItem();
                // A built vector that fails validation stops here, and validationCheck has already
                // shown the reasons.
                if ((edittedVector != null) && (validationCheck(edittedVector) == false))
                    return;
                // Null means no coordinate system was selected, so nothing can be set.
                if (edittedVector == null)
                {
                    MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!" + "\r\n\n" +
                            "Die Eingabedaten sind unvollständig oder nicht gültig und können nicht zugewiesen werden.", "Fehler");
                    return;
                }
                //---------------------------------------------------------------
                MCSymbolicObjPassed mcObjPassed = new MCSymbolicObjPassed();

                // The carrier holds the vector for the worker and returns its result code and
                // exception text.
                mcObjPassed.vaVector = edittedVector;
                //---------------------------------------------------------------
                dialogIsEnabled(false);
                // dialogIsEnabled(false) runs first, so the token passed here is read after the
                // reset, and the inputs are locked before the worker reads them.
                symbolicActionWorker_Task = Task.Factory.StartNew(
                    () => symbolicActionWorker(mcObjPassed), MCTask.cancellationToken);
                //---------------------------------------------------------------
               }
            catch (System.Exception exc)
            {
                // Any exception, including one from getDataItem's conversion or plausibility
                // check, unlocks the dialog again.
                dialogIsEnabled(true);
                System.Windows.MessageBox.Show("Exception aufgetreten!" + "\r\n\r\n[" + exc.Message + "]", "Fehler");
            }
        }
        //---------------------------------------------------------------
        private delegate void showSymbolicActionWorkerResultDelegate(MCSymbolicObjPassed objPassed);
        //---------------------------------------------------------------
        private void showSymbolicActionWorkerResult(MCSymbolicObjPassed mcObjPassed)
        {
            // Runs on the UI thread through the dispatcher after the worker has finished. It
            // unlocks the dialog and stores a successful result.
            try
            {
                // The worker posts this call as its last step, so the wait confirms the task
                // state; a false result leaves the stored data untouched.
                bool thrdResult = MCTask.waitForTask(symbolicActionWorker_Task, MCTask.MCCancelWaitErrorMsg.TIMING_ERROR_MSG);
                // The dialog is unlocked before the result is checked, so both success and failure
                // return it to an editable state.
                dialogIsEnabled(true);
                if (thrdResult == false)
                    return;
                //---------------------------------------------------------------
                MCOptions mcOptions = MCOptions.getMainOptionElement();
                // rc and vaVector were written by the worker thread and are read only after the
                // dispatcher handoff.
                VAPosVector.VAVectorError rc = mcObjPassed.rc;
                VAFieldVector vaVector = mcObjPassed.vaVector;

                // Only NO_ERROR leads to storing; every other code produces a message.
                if (rc == VAPosVector.VAVectorError.NO_ERROR)
                {
                    // In exclusive mode the result is held in memFieldVector and reaches the
                    // caller's vector only on Apply or OK.
                    if (isExclusive == true)
                    {
                        // A copy is kept, so a later run does not change the pending result.
                        memFieldVector = vaVector.getCopy() as VAFieldVector;
                    }
                    else
                    {
                        // The name is looked up across all element kinds.
                        VAElement oldVar;
                        // Matching is case-sensitive through string.Compare.
                        oldVar = localVAList.Find(x => string.Compare(x.name, vaVector.name) == 0) as VAElement;
                        if (oldVar != null)
                        {
                            // A same-named element of another kind is replaced by the new vector,
                            // which goes to the end of the list. An existing field vector keeps
                            // its place and receives the data through copyTo.
                            if (oldVar.isFieldVector() == false)
                            {
                                // Replacing a non-field element moves the name to the end of
                                // localVAList, which also moves its entry in the name combo box.
                                localVAList.Remove(oldVar);
                                localVAList.Add(vaVector);
                            }
                            else
                                vaVector.copyTo(oldVar as VAFieldVector);
                        }
                        else
                            localVAList.Add(vaVector);
                    }

                    // Rebuilding the combo box reselects this name and reloads the stored vector
                    // into the display.
                    update_ComboBoxVectorName(vaVector.name);
                }
                else if (mcObjPassed.excStr.Length == 0)
                {
                    // A failure without exception text shows only the result code, for example
                    // UNDEF if the worker never assigned one.
                    System.Windows.MessageBox.Show("Setzen mit Berechnung kehrt mit Fehlercode zurück!\r\n" +
                                "[ rc = " + mcObjPassed.rc.ToString() + "]",
                                "Fehler aufgetreten!");
                }
                else
                {
                    // A failure with exception text shows both the message and the code, such as
                    // PROCESSING_ABORTED after cancellation.
                    System.Windows.MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + mcObjPassed.excStr + "]\r\n" +
                                "rc=[" + mcObjPassed.rc.ToString() + "]" ,
                                "Fehler");
                }
            }
            catch (System.Exception exc)
            {
                // Errors while storing are shown here; the dialog has already been unlocked above.
                System.Windows.MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + exc.Message + "]", "Fehler");
            }
        }
        //---------------------------------------------------------------
        private void symbolicActionWorker(object obj_para)
        {
            // Background step started by buttonAction_Click: it evaluates the vector's components
            // and always posts showSymbolicActionWorkerResult to the UI dispatcher, on success and
            // on failure alike, so the dialog is unlocked in every case.
            MCSymbolicObjPassed mcObjPassed = (MCSymbolicObjPassed)obj_para;
            string errStr = string.Empty;

            // Exceptions are caught here and turned into a result code, because nothing on the UI
            // thread observes this task's exceptions directly.
            try
            {
                // This is the vector built by getDataItem, not an element of localVAList; storing
                // it happens later on the UI thread.
                VAFieldVector vaVector = mcObjPassed.vaVector;
                //---------------------------------------------------------------
                if (vaVector.isDraft == false)
                {
                    // A new evaluator is built on the local lists for each run, and the
                    // mcExpressionEval field keeps the latest one.
                    mcExpressionEval = new MCExpressionEval(localScalarList, localMatList, localFctList);

                    MCSymTab newSym;
                    
                    // The evaluated matrix supplies the numeric values for v_uvw, which
                    // fillWithVectorData later shows in the value labels.
                    newSym = mcExpressionEval.eval(vaVector.v_uvw, 0);
                    // getNumericValuesFrom takes its values from the evaluated matrix in
                    // newSym.mcMat.
                    vaVector.v_uvw.getNumericValuesFrom(newSym.mcMat);

                    // The Cartesian form is evaluated separately, because the display can show
                    // either form.
                    newSym = mcExpressionEval.eval(vaVector.v_kart, 0);
                    vaVector.v_kart.getNumericValuesFrom(newSym.mcMat);
                }

                 // Drafts are not evaluated but still report NO_ERROR, so they are stored like any
                 // other vector.
                 mcObjPassed.rc = VAPosVector.VAVectorError.NO_ERROR;
            }
            catch (Exception exc)
            {
                // A cancelled operation is reported as PROCESSING_ABORTED and every other
                // exception as UNDEF_EXC; the message text is kept for the UI.
                mcObjPassed.rc = MCTask.isOperationCanceledException(exc)
                            ? VAPosVector.VAVectorError.PROCESSING_ABORTED : VAPosVector.VAVectorError.UNDEF_EXC;
                // A non-empty excStr makes the UI show the exception message rather than the bare
                // code.
                mcObjPassed.excStr = exc.Message;
            }

            //---------------------------------------------------------------
            this.Dispatcher.BeginInvoke(
                new showSymbolicActionWorkerResultDelegate(showSymbolicActionWorkerResult), mcObjPassed);
        }
        //---------------------------------------------------------------
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            // Writes the dialog state back to the caller without closing the window.
            try
            {
                // Applying while an evaluation runs would write back an incomplete state.
                if (questionForCancellation() == true)
                    return;
                //
                if (isExclusive == false)
                {
                    // Non-exclusive mode replaces the caller's lists with getCopy results of the
                    // local items, so the dialog keeps editing its own items afterwards.
                    pOrgFctList.Clear();
                    pOrgMatList.Clear();
                    pOrgScalarList.Clear();
                    pOrgVAList.Clear();
                    //
                    foreach (var item in localFctList)
                    {
                        pOrgFctList.Add(item.getCopy());
                    }

                    foreach (var item in localMatList)
                    {
                        pOrgMatList.Add(item.getCopy());
                    }

                    foreach (var item in localScalarList)
                    {
                        pOrgScalarList.Add(item.getCopy());
                    }

                    foreach (var item in localVAList)
                    {
                        pOrgVAList.Add(item.getCopy());
                    }

                    // Marks that the caller's data changed, so Window_Closing sets DialogResult to
                    // true even if the window is later closed with Cancel.
                    dialogDataChanged = true;
                }
                else if (memFieldVector != null)
                {
                    // In exclusive mode only a successfully evaluated vector is written into the
                    // caller's object; without one, Apply does nothing.
                    memFieldVector.copyTo(vaFieldVector);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                    "Message: [" + exc.Message + "]" + "\r\n",
                                    "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        //---------------------------------------------------------------
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Discards the local state and closes. Anything already written by Apply stays with
            // the caller.
            try
            {
                if (questionForCancellation() == true)
                    return;
                //
                localFctList.Clear();
                // Clearing the local lists drops the dialog's working data before Close runs
                // Window_Closing.
                localMatList.Clear();
                localScalarList.Clear();
                localVAList.Clear();

                // Close raises Window_Closing, which may still set DialogResult if Apply was used.
                Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                    "Message: [" + exc.Message + "]" + "\r\n",
                                    "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        //---------------------------------------------------------------
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Writes the dialog state back to the caller and closes the window.
            try
            {
                if (questionForCancellation() == true)
                    return;
                //
                if (isExclusive == false)
                {
                    // Unlike Apply, OK moves the local items themselves into the caller's lists,
                    // then clears the local lists, because the dialog ends here.
                    pOrgFctList.Clear();
                    pOrgMatList.Clear();
                    pOrgScalarList.Clear();
                    pOrgVAList.Clear();
                    //
                    foreach (var item in localFctList)
                    {
                        // The caller's lists now hold the very items the dialog edited.
                        pOrgFctList.Add(item);
                    }

                    foreach (var item in localMatList)
                    {
                        pOrgMatList.Add(item);
                    }

                    foreach (var item in localScalarList)
                    {
                        pOrgScalarList.Add(item);
                    }

                    foreach (var item in localVAList)
                    {
                        pOrgVAList.Add(item);
                    }

                    // After the hand-over the dialog keeps no reference to the items through its
                    // local lists.
                    localFctList.Clear();
                    localMatList.Clear();
                    localScalarList.Clear();
                    localVAList.Clear();

                    // DialogResult true tells the caller that the lists were replaced.
                    DialogResult = true;
                }
                else if (memFieldVector != null)
                {
                    // Exclusive mode does not set DialogResult, so the caller sees the change only
                    // through its own vaFieldVector object; without an evaluated result that
                    // object stays unchanged.
                    memFieldVector.copyTo(vaFieldVector);
                }

                // Close raises Window_Closing, which checks again for a running evaluation.
                Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                    "Message: [" + exc.Message + "]" + "\r\n",
                                    "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        //---------------------------------------------------------------
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens the help file at the keyword index entry for field vectors.
            if (e.Key == System.Windows.Input.Key.F1)
            {
                // The Windows Forms help API is used with a null parent.
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm",
                        System.Windows.Forms.HelpNavigator.KeywordIndex, "Feldvektoren");
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Escape takes the Cancel path, including its check for a running evaluation; the
                // event arguments are not used there.
                buttonCancel_Click(sender, null);
            }
        }
        //---------------------------------------------------------------
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Runs for every close path: the Cancel and OK buttons, Escape and the window frame.
            try
            {
                // Setting Cancel keeps the window open while an evaluation continues and the user
                // chooses not to stop it.
                if (questionForCancellation() == true)
                {
                    // The return skips the DialogResult update for a close that does not happen.
                    e.Cancel = true;
                    return;
                }
                //
                if (dialogDataChanged == true)
                    DialogResult = true;
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!" + "\r\n\n" +
                                    "Message: [" + exc.Message + "]" + "\r\n",
                                    "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
    }
}
#endregion ::Program-Logik::
