/*
 * Lets the user edit position vectors r(u,v,w) whose three components are expressions in a chosen
 * coordinate system, and evaluates them symbolically on a background task. The constructor fills
 * working lists from the getCopy results of the caller's scalars, matrices, functions and vector
 * elements. Edits, deletions and computed vectors go only into these lists until Apply or OK
 * writes them back into the caller's lists. When a single vector is passed in (exclusive mode),
 * the name and new/delete controls are locked. A successful result is then held in memPosVector
 * and copied onto the caller's vector only by Apply or OK. Every action that starts or ends work
 * first asks whether a running computation may be cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;

namespace SelvaVel
{
    public partial class MCWindowVADefPosVector : Window
    {
        private bool isExclusive { get; set; }  // isExclusive beruecksichtigt, ob Ortsvektor editiert wird

        /// <summary>
        /// Caller-owned lists; they are only read here until Apply or OK clears and refills them.
        /// </summary>
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;
        private List<VAElement> pOrgVAList;

        /// <summary>
        /// Working lists that all edits go into; the evaluator built in getDataItem resolves names
        /// against these.
        /// </summary>
        private List<MCScalar> localScalarList;
        private List<MCMat> localMatList;
        private List<MCFct> localFctList;
        private List<VAElement> localVAList;

        /// <summary>
        /// Kept parallel to comboBoxCoordSys.Items, so the same index selects the name and its
        /// coordinate system object.
        /// </summary>
        private List<VACoordSys> vaCoordSysComboList;

        /// <summary>
        /// Set only by Apply in non-exclusive mode; Window_Closing turns it into DialogResult true,
        /// so the caller sees the change even if the window is then cancelled.
        /// </summary>
        private bool dialogDataChanged;

        private MCOptions mcOpt;
        private MCExpressionEval mcExpressionEval;

        /// <summary>
        /// In exclusive mode this is the caller's vector; otherwise it is the local vector
        /// currently selected by name, or null.
        /// </summary>
        private VAPosVector vaPosVector;
        private VAPosVector memPosVector;     // aktuell editierter Ortsvektor aus isExclusive-Mode

        /// <summary>
        /// Background task of the last symbolic evaluation; questionForCancellation and
        /// showSymbolicActionWorkerResult check and wait on it.
        /// </summary>
        private Task symbolicActionWorker_Task;

        /// <summary>
        /// Saved so dialogIsEnabled can restore the cursor after showing the wait cursor.
        /// </summary>
        private Cursor orgCursor;

        /// <summary>
        /// name preselects a vector in non-exclusive mode; passing vaPV switches to exclusive mode
        /// for that one vector.
        /// </summary>
        public MCWindowVADefPosVector(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, List<VAElement> pOVAL, string name = "", VAPosVector vaPV = null)
        {
            InitializeComponent();

            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);

            symbolicActionWorker_Task = null;
            orgCursor = Cursor;

            mcOpt = MCOptions.getMainOptionElement();

            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;
            pOrgVAList = pOVAL;

            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();
            localVAList = new List<VAElement>();

            vaCoordSysComboList = new List<VACoordSys>();

            dialogDataChanged = false;

            vaPosVector = vaPV;
            isExclusive = vaPV != null;
            memPosVector = null;

            textBox_ru.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBox_ru.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBox_rv.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBox_rv.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBox_rw.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBox_rw.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            // This first evaluator works on the caller's lists; getDataItem replaces it with one
            // built over the local lists before any evaluation runs.
            mcExpressionEval = new MCExpressionEval(pOrgScalarList, pOrgMatList, pOrgFctList);

            // Null caller lists are skipped here, leaving the matching local list empty.
            if (pOrgFctList != null)
                foreach (MCFct fct in pOrgFctList) localFctList.Add(fct.getCopy());
            if (pOrgMatList != null)
                foreach (MCMat mat in pOrgMatList) localMatList.Add(mat.getCopy());
            if (pOrgScalarList != null)
                foreach (MCScalar s in pOrgScalarList) localScalarList.Add(s.getCopy());
            if (pOrgVAList != null)
                foreach (VAElement vaElement in pOrgVAList) localVAList.Add(vaElement.getCopy());

            // In exclusive mode the coordinate list holds Cartesian first and, if the vector uses
            // another system, that system second. Selecting the last entry then picks the vector's
            // own system, e.g. [Cartesian, cylindrical] gives index 1, while a Cartesian vector
            // gives the single entry at index 0.
            if (isExclusive)
            {
                comboBoxVectorName.Items.Add(vaPosVector.name);
                comboBoxVectorName.IsEditable = false;
                buttonDeleteVector.IsEnabled = false;
                buttonNewVector.IsEnabled = false;

                // Beginn, Kartesisch anbieten (wenn nicht ohnehin vorhanden)
                comboBoxCoordSys.Items.Add(MCVarious.vaCoordSys_Kartesian.name);
                vaCoordSysComboList.Add(MCVarious.vaCoordSys_Kartesian);

                if (vaPosVector.vaCoordSys.getVACoordSysType() != VACoordSys.VACoordSys_Type.KARTESIAN)
                {
                    vaCoordSysComboList.Add(vaPosVector.vaCoordSys);
                    comboBoxCoordSys.Items.Add(vaPosVector.vaCoordSys.name);
                }
                // Ende, Kartesisch anbieten (wenn nicht ohnehin vorhanden)
                comboBoxVectorName.SelectedIndex = 0;
                comboBoxCoordSys.SelectedIndex = comboBoxCoordSys.Items.Count - 1;
            }
            else
            {
                // Non-exclusive mode offers every known coordinate system, preselects the first,
                // then lists the local position vectors and selects the one named by name.
                foreach(VACoordSys vaCoordSys in MCVarious.vaCoordSys_List)
                {
                    vaCoordSysComboList.Add(vaCoordSys);
                    comboBoxCoordSys.Items.Add(vaCoordSys.name);
                }
                comboBoxCoordSys.SelectedIndex = 0;

                update_ComboBoxVectorName(name);
                // With no name given, the first vector in the list is selected; with a name that
                // is not found, nothing is selected.
                if (name.Length == 0 && comboBoxVectorName.Items.Count > 0)
                    comboBoxVectorName.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Shows cp in the coordinate system vaCoordSys. The axis labels always follow vaCoordSys,
        /// or fall back to u, v, w when it is null. Text boxes and value labels are only rewritten
        /// when cp is given and vaCoordSys is either its own system (show r_uvw) or Cartesian (show
        /// r_kart). For any other pairing, or for cp null, the previous text stays in the boxes.
        /// </summary>
        private void fillWithVectorData(VAPosVector cp, VACoordSys vaCoordSys)
        {
            MCOptions mcOpt = MCOptions.getMainOptionElement();
            // Shown as the value when the vector is a draft or has no component matrix yet, since
            // then no computed value exists.
            string notSetString = "n.b.";

            if (vaCoordSys != null)
            {
                labelDef.Content = "Definition von r( " + vaCoordSys.u[0] + "(), " + vaCoordSys.u[1] + "(), " + vaCoordSys.u[2] + "() ):";
                labelDef_ru.Content = vaCoordSys.u[0] + "():";
                labelDef_rv.Content = vaCoordSys.u[1] + "():";
                labelDef_rw.Content = vaCoordSys.u[2] + "():";
            }
            else
            {
                labelDef.Content = "Definition von r( u, v, w ):";
                labelDef_ru.Content = "u:";
                labelDef_rv.Content = "v:";
                labelDef_rw.Content = "w:";
            }

            if (cp != null && vaCoordSys != null)
            {
                // Equals decides whether the stored components r_uvw already belong to the
                // selected system; otherwise only the Cartesian form r_kart can be shown.
                if (vaCoordSys.Equals(cp.vaCoordSys))
                {
                    textBox_ru.Text = cp.r_uvw?.m[0, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    textBox_rv.Text = cp.r_uvw?.m[1, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    textBox_rw.Text = cp.r_uvw?.m[2, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;

                    label_ru_Value.Content = (cp.isDraft || cp.r_uvw == null) ? notSetString : cp.r_uvw?.m[0, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                    label_rv_Value.Content = (cp.isDraft || cp.r_uvw == null) ? notSetString : cp.r_uvw?.m[1, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                    label_rw_Value.Content = (cp.isDraft || cp.r_uvw == null) ? notSetString : cp.r_uvw?.m[2, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                    checkBoxDraft.IsChecked = cp.isDraft;
                }
                else if (vaCoordSys.getVACoordSysType() == VACoordSys.VACoordSys_Type.KARTESIAN)
                { // diesen Ortsvektor in ein kartesisches Koordinatensystem umrechnen und die Daten anzeigen
                    textBox_ru.Text = cp.r_kart?.m[0, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    textBox_rv.Text = cp.r_kart?.m[1, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;
                    textBox_rw.Text = cp.r_kart?.m[2, 0].getStringValue(MCOptions.MCPrecision.DISPLAY) ?? string.Empty;

                    label_ru_Value.Content = (cp.isDraft || cp.r_kart == null) ? notSetString : cp.r_kart?.m[0, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                    label_rv_Value.Content = (cp.isDraft || cp.r_kart == null) ? notSetString : cp.r_kart?.m[1, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                    label_rw_Value.Content = (cp.isDraft || cp.r_kart == null) ? notSetString : cp.r_kart?.m[2, 0].getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY);
                    checkBoxDraft.IsChecked = cp.isDraft;
                }
            }
        }

        /// <summary>
        /// Only acts outside exclusive mode, where the name list can change. It looks up the
        /// selected name among the local position vectors with a case-sensitive string.Compare. If
        /// the coordinate combo already shows the vector's system, it fills the fields directly.
        /// Otherwise it selects that system by name and leaves the filling to
        /// comboBoxCoordSys_SelectionChanged.
        /// </summary>
        private void comboBoxVectorName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!isExclusive && comboBoxVectorName.SelectedIndex > -1 && comboBoxVectorName.SelectedItem != null)
                {
                    string vectorName = comboBoxVectorName.SelectedItem.ToString();
                    vaPosVector = (VAPosVector)localVAList.Find(x => x.isPosVector() && string.Compare(x.name, vectorName) == 0);
                    if (vaPosVector != null)
                    {
                        if (comboBoxCoordSys.SelectedIndex > -1 && vaCoordSysComboList[comboBoxCoordSys.SelectedIndex].Equals(vaPosVector.vaCoordSys))
                        {
                            fillWithVectorData(vaPosVector, vaPosVector.vaCoordSys);
                        }
                        else
                        {
                            comboBoxCoordSys.SelectedItem = vaPosVector.vaCoordSys?.name;
                        }
                    }
                }
            }
            catch (Exception expt)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + expt.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Shows the current vector in the newly selected system, but only where fillWithVectorData
        /// can show it: Cartesian, or the vector's own system. For example, a vector defined in
        /// spherical coordinates viewed under cylindrical only changes the axis labels.
        /// </summary>
        private void comboBoxCoordSys_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBoxCoordSys.SelectedIndex < 0) return;

                // Guards against the combo and vaCoordSysComboList having different lengths.
                if (comboBoxCoordSys.SelectedIndex < vaCoordSysComboList.Count)
                {
                    VACoordSys vaCoordSys = vaCoordSysComboList[comboBoxCoordSys.SelectedIndex];

                    if ((vaCoordSys.getVACoordSysType() == VACoordSys.VACoordSys_Type.KARTESIAN) || vaCoordSys.Equals(vaPosVector?.vaCoordSys))
                        fillWithVectorData(vaPosVector, vaCoordSys);
                    else
                        fillWithVectorData(null, vaCoordSys);
                }
            }
            catch (Exception expt)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + expt.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// In exclusive mode the name list is fixed, so this only redraws the fields, preferring
        /// the last computed result memPosVector over the caller's vector. Otherwise it rebuilds
        /// the name list from the local position vectors and selects name. If name is absent, for
        /// example right after deleting it, the selection becomes -1.
        /// </summary>
        private void update_ComboBoxVectorName(string name)
        {
            if( isExclusive )
            {
                VACoordSys vaCoordSys;
                if (comboBoxCoordSys.SelectedIndex > -1)
                {
                    vaCoordSys = vaCoordSysComboList[comboBoxCoordSys.SelectedIndex];
                    fillWithVectorData(memPosVector ?? vaPosVector, vaCoordSys);
                }
            }
            else
            {
                int selectedIndex = -1;
                comboBoxVectorName.Items.Clear();
                foreach (VAElement vaElement in localVAList)
                    if (vaElement.isPosVector())
                    {
                        comboBoxVectorName.Items.Add(vaElement.name);
                        if (string.Compare(vaElement.name, name) == 0)
                            selectedIndex = comboBoxVectorName.Items.Count - 1;
                    }

                comboBoxVectorName.SelectedIndex = selectedIndex;

            }
        }

        /// <summary>
        /// Collects all problems into msgEr and shows them in one message box. The name check runs
        /// even for drafts, and the component checks run only for non-drafts. A draft with a valid
        /// name therefore passes with no coordinate system or data. It returns false when any
        /// message was added.
        /// </summary>
        private bool validationCheck( VAPosVector vaVector)
        {
            bool itsOk = true;
            string msgEr = string.Empty;

            // msgEr is passed by ref, so problems with the name land in the same message as the
            // checks below.
            MCExpression.isValidName(vaVector.name, ref msgEr);
            if( ! vaVector.isDraft ) { 
                if( vaVector.vaCoordSys == null ) msgEr += "- Koordinatensystem ist nicht angegeben.\r\n";
                if ( vaVector.r_uvw == null ) msgEr += "- Der Vektor wurde nicht initialisiert!\r\n";
                else if ( vaVector.r_uvw.m == null || vaVector.r_uvw.rows != 3 || vaVector.r_uvw.columns != 1 ) msgEr += "- Der Vektor wurde fehlerhaft initialisiert!\r\n";
                else if ( vaVector.r_uvw.m[0, 0] == null || vaVector.r_uvw.m[1, 0] == null || vaVector.r_uvw.m[2, 0] == null ) msgEr += "- Der Vektor wurde nicht mit Daten initialisiert!\r\n";
            }

            if( msgEr.Length > 0) 
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + msgEr, "Fehler");
                itsOk = false;
            }

            return itsOk;
        }

        /// <summary>
        /// Builds a new vector from the current inputs, named by the name combo's text. It returns
        /// null when no coordinate system is selected, and that null is what buttonAction_Click
        /// reports as incomplete input. Exceptions from parsing or the plausibility check propagate
        /// to the caller's catch.
        /// </summary>
        private VAPosVector getDataItem()
        {
            VACoordSys vaCoordSys = null;
            int coordSysIndex = comboBoxCoordSys.SelectedIndex;
            if (coordSysIndex > -1 && coordSysIndex < vaCoordSysComboList.Count)
                vaCoordSys = vaCoordSysComboList[coordSysIndex];
            else
                return null;

            VAPosVector vaVector = new VAPosVector(comboBoxVectorName.Text, vaCoordSys);

            // The text boxes are run through prepareForProcessing before being stored as the
            // scalars ru, rv and rw.
            vaVector.r_uvw.m[0, 0] = new MCScalar("ru", MCExpression.prepareForProcessing(textBox_ru.Text));
            vaVector.r_uvw.m[1, 0] = new MCScalar("rv", MCExpression.prepareForProcessing(textBox_rv.Text));
            vaVector.r_uvw.m[2, 0] = new MCScalar("rw", MCExpression.prepareForProcessing(textBox_rw.Text));
            vaVector.isDraft = checkBoxDraft.IsChecked.GetValueOrDefault();
            // Drafts skip substitution and checking, so invalid expressions can be stored as
            // drafts.
            if (!vaVector.isDraft)
            {
                // The coordinate system registers its scalars into the local lists before the
                // evaluator is rebuilt over them. The new evaluator is also the one
                // symbolicActionWorker later uses.
                vaCoordSys.registerScalars(localScalarList, localMatList, localFctList );
                mcExpressionEval = new MCExpressionEval(localScalarList, localMatList, localFctList );
                MCExpressionPlausibility plausibility = new MCExpressionPlausibility(mcExpressionEval, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);
                // r_kart must be produced before the plausibility check, which inspects the
                // Cartesian form.
                vaVector.substituteUVWToKartesian();
                plausibility.checkPlausibility(vaVector.r_kart);
            }
            
            return vaVector;
        }

        /// <summary>
        /// Locks the inputs while a computation runs and unlocks them afterwards. The cancellation
        /// token is reset on both transitions. buttonAction_Click calls this before StartNew, so
        /// the task receives the freshly reset token.
        /// </summary>
        private void dialogIsEnabled(bool isEn)
        {
            comboBoxVectorName.IsEnabled = isEn;
            comboBoxCoordSys.IsEnabled = isEn;
            checkBoxDraft.IsEnabled = isEn;
            textBox_ru.IsEnabled = isEn;
            textBox_rv.IsEnabled = isEn;
            textBox_rw.IsEnabled = isEn;
            Cursor = isEn ? orgCursor : Cursors.Wait;
            MCTask.resetCtsAndToken();
        }

        /// <summary>
        /// Saves the current inputs, then lets a second dialog create a position vector inside the
        /// same local lists. If the count of position vectors changed, the last one is taken as the
        /// new vector. It receives the current inputs but keeps its own name, and is then selected.
        /// </summary>
        private void buttonNewVector_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;

                int vaElementCountBefore = localVAList.Count(vaElement => vaElement.isPosVector());
                // Read before the child dialog runs, because that dialog may change the combo
                // contents; null when no coordinate system is selected.
                VAPosVector currentVector = getDataItem(); // gerade aktuelle Eingaben in neuen Ort/Vektor uebernehmen ...
                
                MCWindowVADefUniversalName mWin = new MCWindowVADefUniversalName(MCWindowVADefUniversalName.MCUniversalType.POSITIONVECTOR, localScalarList, localMatList, localFctList, localVAList, null);
                mWin.ShowDialog();  // nun "universal" - Ortsvektor anlegen lassen ...

                int vaElementCountAfter = localVAList.Count(vaElement => vaElement.isPosVector());
                if ( vaElementCountBefore != vaElementCountAfter )
                { // vaElementCount hat sich erhoeht, also wurde (u.U.) ein neuer Ortsvektor angelegt ...
                    VAPosVector newPosVector = (VAPosVector)localVAList.Last(vaElement => vaElement.isPosVector());
                    if( currentVector != null)
                    {
                        string name = newPosVector.name;
                        // copyTo also overwrites the name, so it is saved before and restored
                        // after.
                        currentVector.copyTo(newPosVector); // aktuelle Dialogdaten raus ...
                        newPosVector.name = name;           // wieder richtiggestellt ...
                    }
                    update_ComboBoxVectorName(newPosVector.name);
                }
            }
            catch (Exception expt)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + expt.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Setting a vector uses the same validate-and-compute path as buttonAction_Click.
        /// </summary>
        private void buttonSetVector_Click(object sender, RoutedEventArgs e)
        {
            buttonAction_Click(sender, e);
        }

        /// <summary>
        /// Deletes the local element named by the combo text. A same-named element that is not a
        /// position vector raises an exception, which this handler's own catch shows to the user.
        /// An empty name or no match does nothing.
        /// </summary>
        private void buttonDeleteVector_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;

                string name = comboBoxVectorName.Text;
                if (name.Length > 0)
                {
                    VAElement vaElement = localVAList.Find(x => string.Compare(x.name, name) == 0);
                    if (vaElement != null)
                    {
                        if (vaElement.isPosVector())
                        {
                            localVAList.Remove(vaElement);
                            // Passing the deleted name leaves the name combo with no selection,
                            // because that name is no longer listed.
                            update_ComboBoxVectorName(name);
                        }
                        else
                        {
                            throw new Exception("Das zu löschende Element [" + name + "] ist kein OrtsVektor - und kann hier nicht gelöscht werden!");
                        }
                    }
                }
            }
            catch (Exception expt)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + expt.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }


        #region WorkerArea

        /// <summary>
        /// Returns true when the caller must stop, which is how every handler here uses it to block
        /// actions during a running evaluation.
        /// </summary>
        private bool questionForCancellation()
        {
            string warningMsg = "Angewählter Vorgang nicht möglich! Symbolische Berechnung dauert noch an!" + "\r\n" + "\r\n"
                      + "Soll die Berechnung abgebrochen werden?";
            return MCTask.questionForCancellation(symbolicActionWorker_Task, warningMsg);
        }

        // <Symbolik anstossen>
        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            MCOptions     mcOpt;
            string msgString = string.Empty;

            mcOpt = MCOptions.getMainOptionElement();

            try
            {
                // Order matters: validation shows its own messages and returns, so the null
                // message below is only shown when no coordinate system was selected.
                if (questionForCancellation()) return;

                VAPosVector vaVector = getDataItem();
                if (vaVector != null && !validationCheck(vaVector))
                    return;

                if (vaVector == null)
                {
                    MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!\r\n\nDie Eingabedaten sind unvollständig oder nicht gültig und können nicht zugewiesen werden.", "Fehler");
                }
                else
                {
                    // The vector travels to the worker inside this object, which also carries back
                    // the result code and any exception text.
                    MCSymbolicObjPassed mcObjPassed = new MCSymbolicObjPassed(); mcObjPassed.vaVector = vaVector;

                    dialogIsEnabled(false);
                    symbolicActionWorker_Task = Task.Factory.StartNew(() => symbolicActionWorker(mcObjPassed), MCTask.cancellationToken);
                }
            }
            catch (Exception expt)
            {
                // Re-enables the inputs in case dialogIsEnabled(false) already ran before the
                // failure.
                dialogIsEnabled(true);

                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + expt.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// Hand-off record between the worker thread and the UI thread. rc starts as UNDEF and
        /// excStr as empty, so an empty excStr later means no exception occurred.
        /// </summary>
        private class MCSymbolicObjPassed
        {
            public VAPosVector vaVector;
            public VAPosVector.VAVectorError rc;
            public string excStr;

            public MCSymbolicObjPassed() { vaVector = null; rc = VAPosVector.VAVectorError.UNDEF; excStr = string.Empty; }
        }

        private delegate void showSymbolicActionWorkerResultDelegate(MCSymbolicObjPassed objPassed);

        /// <summary>
        /// Runs on the UI thread through the dispatcher once the worker has finished. It waits for
        /// the task to end and then re-enables the dialog. On success it stores the vector and
        /// reselects it by name. It shows a plain error-code message when no exception text exists,
        /// and otherwise the exception text with the code.
        /// </summary>
        private void showSymbolicActionWorkerResult(MCSymbolicObjPassed objPassed)
        {
            try
            {
                var taskEr = MCTask.waitForTask(symbolicActionWorker_Task, MCTask.MCCancelWaitErrorMsg.TIMING_ERROR_MSG);
                dialogIsEnabled(true);

                if (taskEr)
                {
                    MCOptions mcOpt = MCOptions.getMainOptionElement();

                    VAPosVector.VAVectorError rc = objPassed.rc;
                    VAPosVector vaVector = objPassed.vaVector;
                    if (rc == VAPosVector.VAVectorError.NO_ERROR)
                    {
                        if (isExclusive)
                        {   // der eine und eigentlich zu aendernde Ortsvektor ...
                            // Exclusive results are kept aside; only Apply or OK push memPosVector
                            // into the caller's vector.
                            memPosVector = (VAPosVector)vaVector.getCopy();
                        }
                        else
                        {
                            VAElement vaElement = localVAList.Find(x => string.Compare(x.name, vaVector.name) == 0);
                            if (vaElement != null)
                            {
                                // A same-named element of another kind is replaced by the new
                                // vector. A same-named position vector is instead updated in
                                // place, so the instance already in the list stays the same
                                // object.
                                if (!vaElement.isPosVector())
                                {
                                    localVAList.Remove(vaElement);
                                    localVAList.Add(vaVector);
                                }
                                else
                                {
                                    vaVector.copyTo((VAPosVector)vaElement);
                                }
                            }
                            else
                            {
                                localVAList.Add(vaVector);
                            }
                        }

                        update_ComboBoxVectorName(vaVector.name);
                    }
                    else if (objPassed.excStr.Length == 0)
                        MessageBox.Show("Setzen mit Berechnung kehrt mit Fehlercode zurück!\r\n[ rc = " + objPassed.rc.ToString() + "]", "Fehler aufgetreten!");
                    else
                        MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + objPassed.excStr + "]\r\nrc=[" + objPassed.rc.ToString() + "]", "Fehler");
                }
            }
            catch (Exception expt)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + expt.Message + "]", "Fehler");
            }
        }

        // <Symbolik ausfuehren>
        private void symbolicActionWorker(object obj_para)
        {
            MCSymbolicObjPassed objPassed = (MCSymbolicObjPassed)obj_para;
            string msgString = string.Empty;

            try
            {
                VAPosVector vaVector = objPassed.vaVector;

                if (!vaVector.isDraft)
                {
                    MCSymTab symTab = mcExpressionEval.eval(vaVector.r_uvw);
                    vaVector.r_uvw.getNumericValuesFrom(symTab.mcMat);            // ggf. evt. gerechnete Werte aus r_uvw uebernehmen ... (ganz allgemein ohne den Rueckgabecode von eval abzufragen)

                    symTab = mcExpressionEval.eval(vaVector.r_kart);
                    vaVector.r_kart.getNumericValuesFrom(symTab.mcMat);            // ggf. evt. gerechnete Werte aus r_kart uebernehmen ... (ganz allgemein ohne den Rueckgabecode von eval abzufragen)
                }

                objPassed.rc = VAPosVector.VAVectorError.NO_ERROR;
            }
            catch (Exception expt)
            {
                // A cancellation is reported as OPERATION_CANCELED; every other exception is
                // reported as EXCEPTION.
                objPassed.rc = MCTask.isOperationCanceledException(expt) 
                               ? VAPosVector.VAVectorError.OPERATION_CANCELED 
                               : VAPosVector.VAVectorError.EXCEPTION;
                objPassed.excStr = expt.Message;
            }

            // Posted in every case, after both success and failure, so the UI is always re-enabled
            // and informed.
            Dispatcher.BeginInvoke(new showSymbolicActionWorkerResultDelegate(showSymbolicActionWorkerResult), new object[] { objPassed});
        }
        #endregion

        /// <summary>
        /// Non-exclusive mode replaces the caller's lists with getCopy results of the local lists
        /// and keeps the dialog open for more edits. Exclusive mode copies the last computed result
        /// into the caller's vector, if there is one.
        /// </summary>
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;

                if ( ! isExclusive)
                {
                    pOrgFctList.Clear();
                    pOrgMatList.Clear();
                    pOrgScalarList.Clear();
                    pOrgVAList.Clear();
                    foreach (MCFct fct in localFctList) pOrgFctList.Add(fct.getCopy());
                    foreach (MCMat mat in localMatList) pOrgMatList.Add(mat.getCopy());
                    foreach (MCScalar s in localScalarList) pOrgScalarList.Add(s.getCopy());
                    foreach (VAElement vaElement in localVAList) pOrgVAList.Add(vaElement.getCopy());

                    dialogDataChanged = true;
                }
                else if (memPosVector != null)
                {
                    memPosVector.copyTo(vaPosVector);
                }
            }
            catch (Exception expt)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + expt.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Discards the working lists and closes. Anything Apply already wrote to the caller's
        /// lists stays, and Window_Closing still reports it through DialogResult.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;

                localFctList.Clear();
                localMatList.Clear();
                localScalarList.Clear();
                localVAList.Clear();

                Close();
            }
            catch (Exception expt)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + expt.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Unlike Apply, this moves the local element objects themselves into the caller's lists
        /// instead of getCopy results. It then empties the local lists so no references stay with
        /// the dialog. Exclusive mode copies the last computed result, if any, into the caller's
        /// vector before closing.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;

                if (!isExclusive)
                {
                    pOrgFctList.Clear();
                    pOrgMatList.Clear();
                    pOrgScalarList.Clear();
                    pOrgVAList.Clear();

                    foreach (MCFct fct in localFctList) pOrgFctList.Add(fct);
                    foreach (MCMat mat in localMatList) pOrgMatList.Add(mat);
                    foreach (MCScalar s in localScalarList) pOrgScalarList.Add(s);
                    foreach (VAElement vaElement in localVAList) pOrgVAList.Add(vaElement);

                    localFctList.Clear();
                    localMatList.Clear();
                    localScalarList.Clear();
                    localVAList.Clear();

                    this.DialogResult = true;
                }
                else if (memPosVector != null)
                {
                    memPosVector.copyTo(vaPosVector);
                }

                Close();
            }
            catch (Exception expt)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + expt.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// F1 opens the help file at the keyword index; Escape runs Cancel with null event
        /// arguments, which that handler does not read.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Ortsvektoren");
            }
            else if( e.Key == System.Windows.Input.Key.Escape )
            {
                buttonCancel_Click(sender, null);
            }
        }

        /// <summary>
        /// A close is refused while a computation runs and the user declines to cancel it.
        /// Otherwise an earlier Apply is reported to the caller as DialogResult true.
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

                if (dialogDataChanged) DialogResult = true; // speichern ...
            }
            catch (Exception expt)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + expt.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
    }
}
