/*
 * Collects a field, a curve and a curve parameter from lists of named objects and runs the curve
 * integral on a background task, so the window stays responsive. The constructor copies the
 * caller's four lists. The combo boxes, the element editors and the calculation all work on these
 * copies, and only Apply (copies of the copies) or OK (the objects themselves) write them back.
 * Names chosen in the boxes are resolved to objects in Om, F, rt and t. getDataItem then snapshots
 * them, with the parsed bounds, into an MCSymbolicObjPassed, which symbolicActionWorker fills with
 * the result and passes to showSymbolicActionWorkerResult on the UI thread through the Dispatcher.
 * While that task runs, the inputs are locked and every other action first goes through
 * questionForCancellation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SelvaVel
{
    /// <summary>
    /// Curve integrals ∫ Ω ds and ∫ F·dr along a curve r(t): a position vector in the parameter
    /// t, or a space curve with its vector and parameter. Works like the volume integral: on
    /// copies of the caller's lists, symbolic or numeric, the result stored under the target name.
    /// </summary>
    public partial class MCWindowVAOpBasicCurveIntegral : Window
    {
        /// <summary>
        /// The caller's lists. Only handOver writes them, clearing and refilling them, so the
        /// caller sees changes only after Apply or OK.
        /// </summary>
        private readonly List<MCScalar> pOrgScalarList;
        private readonly List<MCMat> pOrgMatList;
        private readonly List<MCFct> pOrgFctList;
        private readonly List<VAElement> pOrgVAList;
        /// <summary>
        /// Working copies made in the constructor. The editors opened by double click, the
        /// expression evaluator, the worker and the storing of results all change these, never the
        /// caller's lists directly.
        /// </summary>
        private readonly List<MCScalar> localScalarList;
        private readonly List<MCMat> localMatList;
        private readonly List<MCFct> localFctList;
        private readonly List<VAElement> localVAList;
        /// <summary>
        /// Set by Apply. Window_Closing then reports DialogResult true, so the caller takes over
        /// applied data even when the window is closed with Cancel or Escape.
        /// </summary>
        private bool dialogDataChanged;
        /// <summary>
        /// Current selections, resolved by name from the local lists in the SelectionChanged
        /// handlers. Only one of Om and F is used, depending on vaIntegralType, and the other keeps
        /// its last value.
        /// </summary>
        private VAScalarField Om;
        private VAVectorField F;
        private VAPosVector rt;
        private MCScalar t;
        /// <summary>
        /// Set by the radio button handler. isScalarFunctionIntegral reads it, so the field box,
        /// its label and the validation all follow the checked button.
        /// </summary>
        private VACurveSurfaceIntegration.VAIntegral_Type vaIntegralType;
        /// <summary>
        /// Numeric options read from the main options at start and editable with the numeric
        /// parameters button. getDataItem copies them into fresh parameters for each run, so any
        /// change reaches the next calculation.
        /// </summary>
        private MCIntegrationParameters mcIntParaForMethod;
        /// <summary>
        /// Null until the first calculation; questionForCancellation looks at it to decide whether
        /// a calculation is still running.
        /// </summary>
        private Task symbolicActionWorker_Task;
        /// <summary>
        /// The last successful result, shown by View.
        /// </summary>
        private MCSymbolicObjPassed mcObjForView;
        /// <summary>
        /// Restored when the dialog is enabled again; the wait cursor is shown while the worker
        /// runs.
        /// </summary>
        private Cursor orgCursor;

        /// <summary>
        /// Carries one calculation from the UI thread to the worker and back: the inputs fixed when
        /// the calculation is started, and the return codes and results the worker fills in.
        /// </summary>
        private class MCSymbolicObjPassed
        {
            public VAScalarField Om;
            public VAVectorField F;
            public VAPosVector r;
            public MCIntegrationParameters[] mcIntPara;
            public VACurveSurfaceIntegration.VAIntegral_Type vaIntegralType;
            /// <summary>
            /// Stays UNDEF until the worker sets it; the volume integral's error codes are reused
            /// here.
            /// </summary>
            public VAVolumeIntegration.VAVolumeIntError rc = VAVolumeIntegration.VAVolumeIntError.UNDEF;
            /// <summary>
            /// One code per integration parameter set; with the single set used here, only entry 0
            /// is read.
            /// </summary>
            public MCIntegration.MCIntegrationReturnCode[] rcIntegration;
            public string excStr = string.Empty;
            /// <summary>
            /// Set only when the result is symbolic; otherwise resultScalar holds a number.
            /// </summary>
            public MCFct resultFct;
            public MCScalar resultScalar;
            /// <summary>
            /// An empty name means the result is shown but not stored.
            /// </summary>
            public string targetName = string.Empty;
        }

        public MCWindowVAOpBasicCurveIntegral(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, List<VAElement> pOVAL)
        {
            InitializeComponent();
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute));
            symbolicActionWorker_Task = null;
            orgCursor = this.Cursor;
            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;
            pOrgVAList = pOVAL;
            // A null list becomes an empty local list, so the boxes and searches below work on an
            // empty list instead.
            localScalarList = pOSL?.Select(x => x.getCopy()).ToList() ?? new List<MCScalar>();
            localMatList = pOML?.Select(x => x.getCopy()).ToList() ?? new List<MCMat>();
            localFctList = pOFL?.Select(x => x.getCopy()).ToList() ?? new List<MCFct>();
            localVAList = pOVAL?.Select(x => x.getCopy()).ToList() ?? new List<VAElement>();
            dialogDataChanged = false;
            mcObjForView = null;
            mcIntParaForMethod = new MCIntegrationParameters();
            mcIntParaForMethod.getNumericsFromOptions(MCOptions.getMainOptionElement());

            // Only the target box and the two bound boxes get Greek letters, small ones first,
            // then capital ones.
            foreach (MCControlTextBoxGreek box in new[] { textBoxTarget, textBoxLowerBound_t, textBoxUpperBound_t })
            {
                box.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
                box.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            }
            textBoxTarget.Text = "I_Kurve";

            // t is filled first, so a space curve selected below can pick its parameter from an
            // already filled box.
            updateComboBox_t();
            updateComboBox_rt();
            // Checking a radio button fills the field box for its type.
            if (localVAList.Any(x => x.isScalarField()) || !localVAList.Any(x => x.isVectorField()))
                radioButton_Omds.IsChecked = true;
            else
                radioButton_Fdr.IsChecked = true;
            // Selecting the first curve runs ComboBox_rt_SelectionChanged, which sets rt and, for
            // a space curve, also selects the curve's parameter in the t box.
            if (comboBox_rt.Items.Count > 0) comboBox_rt.SelectedIndex = 0;
            // without a space curve t is the first scalar
            if (comboBox_t.SelectedItem == null && comboBox_t.Items.Count > 0) comboBox_t.SelectedIndex = 0;

            // Until a calculation succeeds, no result is shown.
            labelEqualResult.Visibility = Visibility.Hidden;
            buttonViewResult.Visibility = Visibility.Hidden;
            labelViewResult.Visibility = Visibility.Hidden;
        }

        private bool isScalarFunctionIntegral() { return vaIntegralType == VACurveSurfaceIntegration.VAIntegral_Type.OM_DS; }

        /// <summary>
        /// Refills the field box with the non-draft scalar or vector fields, depending on the
        /// checked type, and selects again the field already chosen for that type by its name. With
        /// nothing chosen yet, the first entry is taken: for example, switching to F·dr with F
        /// still null selects the first vector field.
        /// </summary>
        private void updateComboBox_OmF()
        {
            // Clearing raises SelectionChanged with no item. The handler returns at an empty name,
            // so Om and F survive the refill.
            comboBox_OmF.Items.Clear();
            label_OmF.Content = isScalarFunctionIntegral() ? "Ω:" : "F:";
            foreach (VAElement ele0 in localVAList.Where(x => !x.isDraft && (isScalarFunctionIntegral() ? x.isScalarField() : x.isVectorField())))
            {
                comboBox_OmF.Items.Add(ele0.name);
            }
            VAElement sel = isScalarFunctionIntegral() ? (VAElement)Om : F;
            if (sel == null && comboBox_OmF.Items.Count > 0) comboBox_OmF.SelectedIndex = 0;
            else comboBox_OmF.SelectedItem = sel?.name;
        }
        /// <summary>
        /// Position vectors and space curves that are no drafts.
        /// </summary>
        private void updateComboBox_rt()
        {
            // The choice is remembered by name and set again after the refill, so a curve stays
            // selected while it is still in the list.
            string selItem = comboBox_rt.SelectedItem?.ToString();
            comboBox_rt.Items.Clear();
            foreach (VAElement ele0 in localVAList.Where(x => !x.isDraft && (x.isPosVector() || x.isSpaceCurve())))
            {
                comboBox_rt.Items.Add(ele0.name);
            }
            comboBox_rt.SelectedItem = selItem;
        }
        private void updateComboBox_t()
        {
            // All local scalars are offered as parameter, without a filter; the choice is kept by
            // name across the refill.
            string selItem = comboBox_t.SelectedItem?.ToString();
            comboBox_t.Items.Clear();
            foreach (MCScalar scalar0 in localScalarList)
            {
                comboBox_t.Items.Add(scalar0.name);
            }
            comboBox_t.SelectedItem = selItem;
        }

        private void RadioButton_AllOps_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both radio buttons share this handler; any sender other than radioButton_Omds
                // means F·dr.
                vaIntegralType = sender == radioButton_Omds ? VACurveSurfaceIntegration.VAIntegral_Type.OM_DS : VACurveSurfaceIntegration.VAIntegral_Type.F_DR;
                updateComboBox_OmF();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        private void ComboBox_OmF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string name = comboBox_OmF.SelectedItem?.ToString() ?? string.Empty;
                // An empty name comes from clearing the box in updateComboBox_OmF; returning here
                // keeps the last chosen field.
                if (name.Length == 0) return;
                // The kind is checked as well as the name, so a scalar field and a vector field
                // with the same name can't be mixed up.
                if (isScalarFunctionIntegral())
                    Om = (VAScalarField)localVAList.Find(x => x.isScalarField() && string.Compare(x.name, name) == 0);
                else
                    F = (VAVectorField)localVAList.Find(x => x.isVectorField() && string.Compare(x.name, name) == 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// A space curve brings its position vector and selects its parameter.
        /// </summary>
        private void ComboBox_rt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string name = comboBox_rt.SelectedItem?.ToString() ?? string.Empty;
                // For an empty or unknown name the search finds nothing and rt becomes null, which
                // validationCheck later reports.
                VAElement ele0 = localVAList.Find(x => (x.isPosVector() || x.isSpaceCurve()) && string.Compare(x.name, name) == 0);
                // A plain position vector is used as it is. For a space curve the cast gives null,
                // and the next step replaces it with the curve's vector.
                rt = ele0 as VAPosVector;
                if (ele0 is VASpaceCurve curve)
                {
                    rt = curve.a;
                    // Selecting in the t box runs ComboBox_t_SelectionChanged, which sets t from
                    // the text of the selected item.
                    comboBox_t.SelectedItem = curve.t;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        private void ComboBox_t_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string str0 = comboBox_t.SelectedItem?.ToString() ?? string.Empty;
            // t becomes null when no scalar has that name; getDataItem stops on that before
            // anything else.
            t = localScalarList.Find(x => string.Compare(x.name, str0) == 0);
        }

        /// <summary>
        /// Opens the editor of the clicked box on the local lists and refills the boxes.
        /// </summary>
        private void ComboBox_AllOps_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // No editor may change the local lists while a calculation is still running on
                // them.
                if (questionForCancellation()) return;
                // The text of the clicked box names the element to edit.
                string str0 = ((ComboBox)sender).Text;
                Window win = null;
                if (sender == comboBox_OmF && isScalarFunctionIntegral())
                    win = new MCWindowVADefScalarField(localScalarList, localMatList, localFctList, localVAList, str0, null);
                else if (sender == comboBox_OmF)
                    win = new MCWindowVADefVectorField(localScalarList, localMatList, localFctList, localVAList, str0, null);
                else if (sender == comboBox_rt && !localVAList.Any(x => x.isSpaceCurve() && string.Compare(x.name, str0) == 0))
                    win = new MCWindowVADefPosVector(localScalarList, localMatList, localFctList, localVAList, str0, null);
                else if (sender == comboBox_t)
                    win = new MCWindowDefScalar(localScalarList, localMatList, localFctList, str0);
                // After a confirmed edit, the boxes are refilled and the handlers are run by hand,
                // with null arguments they don't use. This resolves Om, F and rt again by name
                // from the local lists.
                if (win?.ShowDialog() == true)
                {
                    updateComboBox_OmF();
                    ComboBox_OmF_SelectionChanged(null, null);
                    updateComboBox_rt();
                    ComboBox_rt_SelectionChanged(null, null);
                }
                // The scalar box and t are refreshed whether or not the editor was confirmed.
                updateComboBox_t();
                ComboBox_t_SelectionChanged(null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Checks the snapshot returned by getDataItem. A target name, if given, must be a valid
        /// name, and the field of the checked type and the curve must be set. All problems are
        /// gathered and shown in one message.
        /// </summary>
        private bool validationCheck(MCSymbolicObjPassed mcObj)
        {
            string validStr = string.Empty;
            // Through the ref argument, validStr collects whatever isValidName reports about the
            // target name.
            if (mcObj.targetName.Length > 0) MCExpression.isValidName(mcObj.targetName, ref validStr, null);
            if (isScalarFunctionIntegral() && mcObj.Om == null) validStr += "- Es ist kein Skalarfeld Ω ausgewählt.\r\n";
            if (!isScalarFunctionIntegral() && mcObj.F == null) validStr += "- Es ist kein Vektorfeld F ausgewählt.\r\n";
            if (mcObj.r == null) validStr += "- Es ist keine Kurve r(t) ausgewählt.\r\n";
            if (validStr.Length > 0)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + validStr, "Fehler");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads the dialog for one calculation; null after a message when an input is unusable.
        /// Bounds as in the volume integral: symbolic both or none (indefinite), numeric both.
        /// </summary>
        private MCSymbolicObjPassed getDataItem()
        {
            // t is checked first, because the bound messages below use its name.
            if (t == null)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\nEs ist kein Kurvenparameter t ausgewählt!", "Fehler");
                return null;
            }
            // The selections are taken as they stand now; later changes in the boxes don't alter
            // this snapshot's fields.
            MCSymbolicObjPassed rc = new MCSymbolicObjPassed { Om = Om, F = F, r = rt, vaIntegralType = vaIntegralType, targetName = textBoxTarget.Text };
            bool numeric = checkBoxNumeric.IsChecked ?? false;
            string validStr = string.Empty;
            MCExpressionEval mcExprEval = new MCExpressionEval(localScalarList, localMatList, localFctList);
            // Fresh parameters per run: numeric options copied from mcIntParaForMethod, t as the
            // variable, and bounds set below.
            MCIntegrationParameters p = new MCIntegrationParameters();
            p.getNumericOptionParametersFrom(mcIntParaForMethod);
            p.variable = t;
            // A fixed-value t is turned into a variable on the local copy, so it can serve as
            // integration variable. This happens before the bounds are checked and stays even when
            // the method returns null.
            if (t.isFixValue()) t.setToUsableVariable();
            // Counts the empty bound boxes, not the filled ones.
            int nrOfBounds = 0;
            foreach ((string text, bool lower) in new[] { (textBoxLowerBound_t.Text, true), (textBoxUpperBound_t.Text, false) })
            {
                string inputString = MCExpression.prepareForProcessing(text);
                string which = lower ? "untere" : "obere";
                // An empty bound is an error only for a numeric method. In symbolic mode it is
                // counted, to tell a definite from an indefinite integral below.
                if (inputString.Length == 0)
                {
                    if (numeric) validStr += "- Es ist ein numerisches Verfahren angewählt, aber keine " + which + " Grenze für " + t.name + " eingegeben.\r\n";
                    nrOfBounds++;
                    continue;
                }
                try
                {
                    MCSymTab symTab = mcExprEval.eval(inputString);
                    // Values that aren't real scalars are rejected. The loop goes on, so problems
                    // with both bounds are reported at once.
                    if (!symTab.isRealScalar())
                    {
                        validStr += "- " + which + " Grenze von " + t.name + " ist kein reeller Skalar.\r\n";
                        continue;
                    }
                    MCScalar bound = symTab.mcScalar.getCopy();
                    // Besides the evaluated value, the bound keeps in str_value what
                    // assignStrValue makes of the typed text.
                    bound.str_value = MCIntegrationParameters.assignStrValue(inputString);
                    if (lower) p.a = bound; else p.b = bound;
                }
                catch
                {
                    // Any exception from evaluation is reported as an unreadable bound instead of
                    // leaving the method.
                    validStr += "- " + which + " Grenze von [" + t.name + "] nicht lesbar.\r\n";
                }
            }
            // Symbolic mode: both boxes empty gives nrOfBounds 2 and an indefinite integral; only
            // one bound given gives 1 and an error; both given gives 0 and a definite integral. In
            // numeric mode, the method copied from the options stays.
            if (!numeric)
            {
                p.method = MCIntegrationParameters.MCIntegrationMethod.symbolisch;
                if (nrOfBounds == 1) validStr += "- Es ist nicht klar, ob das Integral nach d(" + t.name + ") symbolisch mit oder ohne Grenzen berechnet werden soll! Es ist nur eine Grenze angegeben.\r\n";
                else if (nrOfBounds == 2) p.isBestimmt = false;
            }
            if (validStr.Length > 0)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben!:\r\nEs konnten nicht alle Felder fehlerfrei eingelesen werden!\r\n\r\n" + validStr, "Fehler");
                return null;
            }
            // The worker takes an array; here it holds exactly one parameter set, for t.
            rc.mcIntPara = new[] { p };
            return rc;
        }

        private void buttonViewResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // mcObjForView is null before the first success and after a failure; nothing opens
                // then.
                if (questionForCancellation() || mcObjForView == null) return;
                // A symbolic result shows its function string; otherwise the number is shown in
                // display precision.
                string str0 = mcObjForView.resultFct?.fctStr ?? mcObjForView.resultScalar?.getStringValue(MCOptions.MCPrecision.DISPLAY);
                if (str0 != null) new MCWindowDefFctResultFunction(str0).ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        private void buttonNumericParameters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;
                // The edited options are used from the next calculation on, through getDataItem.
                new MCWindowOpFctIntNumericParameters(mcIntParaForMethod).ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Locks or unlocks the inputs around a calculation. The buttons stay usable and guard
        /// themselves with questionForCancellation.
        /// </summary>
        private void dialogIsEnabled(bool isEn)
        {
            groupBoxIntegralType.IsEnabled = isEn;
            comboBox_OmF.IsEnabled = isEn;
            comboBox_rt.IsEnabled = isEn;
            comboBox_t.IsEnabled = isEn;
            textBoxLowerBound_t.IsEnabled = isEn;
            textBoxUpperBound_t.IsEnabled = isEn;
            textBoxTarget.IsEnabled = isEn;
            checkBoxNumeric.IsEnabled = isEn;
            this.Cursor = isEn ? orgCursor : Cursors.Wait;
            // Runs at both ends of a calculation. At the start it runs before StartNew reads
            // MCTask.cancellationToken, so each run gets a freshly reset token.
            MCTask.resetCtsAndToken();
        }
        private bool questionForCancellation()
        {
            // True means the calling action must not go on; the question offers to cancel the
            // running calculation.
            return MCTask.questionForCancellation(symbolicActionWorker_Task, "Angewählter Vorgang nicht möglich! Symbolische Berechnung dauert noch an!\r\n\r\nSoll die Berechnung abgebrochen werden?");
        }
        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;
                // getDataItem reads the inputs and may show its own message. validationCheck runs
                // only on a complete snapshot, and the dialog is locked only after both pass.
                MCSymbolicObjPassed mcObjPassed = getDataItem();
                if (mcObjPassed == null || !validationCheck(mcObjPassed)) return;
                labelEqualResult.Visibility = Visibility.Hidden;
                buttonViewResult.Visibility = Visibility.Hidden;
                labelEqualResult2.Visibility = Visibility.Hidden;
                labelViewResult.Visibility = Visibility.Hidden;
                dialogIsEnabled(false);
                // The worker runs on a pool thread with the token reset just before; its result
                // comes back through the Dispatcher.
                symbolicActionWorker_Task = Task.Factory.StartNew(() => symbolicActionWorker(mcObjPassed), MCTask.cancellationToken);
            }
            catch (Exception ex)
            {
                // If starting fails, the dialog is unlocked here, since no worker will do it.
                dialogIsEnabled(true);
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }
        private delegate void showSymbolicActionWorkerResultDelegate(MCSymbolicObjPassed objPassed);
        /// <summary>
        /// Shows and stores the result as the volume integral does: a symbolic result as function,
        /// a number as scalar.
        /// </summary>
        private void showSymbolicActionWorkerResult(MCSymbolicObjPassed mcObj)
        {
            try
            {
                // Unlocks first, so the dialog is usable again whatever the outcome.
                dialogIsEnabled(true);
                // Without return codes from the integration, the result counts as free of
                // integration errors.
                MCIntegration.MCIntegrationReturnCode rcInt = mcObj.rcIntegration?[0] ?? MCIntegration.MCIntegrationReturnCode.NO_ERROR;
                // A partial result, where some parts stay as unsolved integrals, is still shown
                // and stored, with a warning.
                bool partial = rcInt == MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION;
                if (mcObj.rc == VAVolumeIntegration.VAVolumeIntError.NO_ERROR && (rcInt == MCIntegration.MCIntegrationReturnCode.NO_ERROR || partial))
                {
                    mcObjForView = mcObj;
                    // Only a definite, fully solved integral has a number to show beside the View
                    // button; indefinite or partial results are seen through View.
                    if (mcObj.mcIntPara[0].isBestimmt && !partial)
                    {
                        labelEqualResult2.Visibility = Visibility.Visible;
                        labelViewResult.Content = mcObj.resultScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                        labelViewResult.Visibility = Visibility.Visible;
                    }
                    labelEqualResult.Visibility = Visibility.Visible;
                    buttonViewResult.Visibility = Visibility.Visible;
                    if (partial)
                    {
                        MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n\nEs ist bei der Berechnung der Return-Code [" + rcInt.ToString() + "] aufgetreten.\r\n\n" +
                                        "Die nicht gelösten Teile des Integrals stehen weiterhin als Teil-Integrale im Ergebnis!", "Unvollständiges Berechnungsergebnis!");
                    }
                    // The result is stored in the local lists: as a function when symbolic, as a
                    // scalar otherwise. Each is validated against the existing objects first.
                    if (mcObj.targetName.Length > 0)
                    {
                        MCVarious.MCReg mcReg = null;
                        if (mcObj.resultFct != null)
                        {
                            mcObj.resultFct.name = mcObj.targetName;
                            if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, mcObj.resultFct))
                                mcReg = MCVarious.placeMCFctInList(localScalarList, localMatList, localFctList, mcObj.resultFct);
                        }
                        else
                        {
                            mcObj.resultScalar.name = mcObj.targetName;
                            if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, mcObj.resultScalar))
                                mcReg = MCVarious.placeMCScalarInList(localScalarList, localMatList, localFctList, mcObj.resultScalar);
                        }
                        // A new or replaced scalar can serve as parameter t, so the t box is
                        // refilled.
                        if (mcReg?.scalarListChanged == true) updateComboBox_t();
                    }
                }
                else
                {
                    // Cleared so that View can't show an older result.
                    mcObjForView = null;
                    // Three coordinate-system errors get their own text. NO_ERROR here means the
                    // integration itself failed. Any other code, such as an exception or a user
                    // cancel, shows the message the worker caught.
                    string str0 = mcObj.rc == VAVolumeIntegration.VAVolumeIntError.COORDSYS_SELECTION_ERROR ? "Das Feld ist weder kartesisch noch im Koordinatensystem der Kurve definiert!" :
                                  mcObj.rc == VAVolumeIntegration.VAVolumeIntError.COORDSYS_PARAMETER_NOSCALAR_ERROR ? "Der Parameter t ist nicht als Skalar eingetragen!" :
                                  mcObj.rc == VAVolumeIntegration.VAVolumeIntError.VOLUME_INTEGRATION_COORDSYSDEF_ERROR ? "Die Kurve hängt von einer Koordinate des Feldes ab, die nicht der Parameter t ist!" :
                                  mcObj.rc == VAVolumeIntegration.VAVolumeIntError.NO_ERROR ? "Fehler [" + rcInt.ToString() + "] in der Berechnung des Integrals!" : mcObj.excStr;
                    MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n[rc=" + mcObj.rc.ToString() + "]\r\n\n" + str0, "Fehler aufgetreten!");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\n[" + ex.Message + "]", "Fehler");
            }
        }
        /// <summary>
        /// Runs on the pool thread and touches no controls; all UI work is left to
        /// showSymbolicActionWorkerResult.
        /// </summary>
        private void symbolicActionWorker(object obj_para)
        {
            MCSymbolicObjPassed mcObj = (MCSymbolicObjPassed)obj_para;
            try
            {
                // The simplifier sees the local lists, so objects defined or edited in this dialog
                // are known to it.
                MCExpressionSimplify mcExprSimp = new MCExpressionSimplify(localScalarList, localMatList, localFctList);
                if (mcObj.vaIntegralType == VACurveSurfaceIntegration.VAIntegral_Type.OM_DS)
                    mcObj.rc = VACurveSurfaceIntegration.calc_Int_Omds(mcObj.Om, mcObj.r, mcObj.mcIntPara, out mcObj.resultScalar, mcExprSimp, out mcObj.rcIntegration);
                else
                    mcObj.rc = VACurveSurfaceIntegration.calc_Int_Fdr(mcObj.F, mcObj.r, mcObj.mcIntPara, out mcObj.resultScalar, mcExprSimp, out mcObj.rcIntegration);
                // A symbolic result is also kept as a function string in high precision, and that
                // is what gets stored and viewed.
                if (mcObj.resultScalar?.isSymbolic() ?? false)
                    mcObj.resultFct = new MCFct(string.Empty, mcObj.resultScalar.getStringValue(MCOptions.MCPrecision.HIGH));
            }
            catch (Exception ex)
            {
                // Errors become return codes instead of escaping the task, so the result method
                // always runs.
                mcObj.rc = MCTask.isOperationCanceledException(ex) ? VAVolumeIntegration.VAVolumeIntError.CANCELLED_BY_USER : VAVolumeIntegration.VAVolumeIntError.EXCEPTION;
                mcObj.excStr = ex.Message;
            }
            // Invoke waits until the UI thread has handled the result; the worker ends after that.
            this.Dispatcher.Invoke(new showSymbolicActionWorkerResultDelegate(showSymbolicActionWorkerResult), mcObj);
        }

        /// <summary>
        /// Copies of the local lists go to the caller.
        /// </summary>
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;
                // Copies are handed over, so the caller's objects and the dialog's stay separate
                // while the window remains open.
                handOver(true);
                dialogDataChanged = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Replaces the whole content of the caller's four lists with the local ones; the list
        /// objects themselves stay the caller's.
        /// </summary>
        private void handOver(bool copies)
        {
            pOrgFctList.Clear();
            pOrgMatList.Clear();
            pOrgScalarList.Clear();
            pOrgVAList.Clear();
            pOrgFctList.AddRange(localFctList.Select(x => copies ? x.getCopy() : x));
            pOrgMatList.AddRange(localMatList.Select(x => copies ? x.getCopy() : x));
            pOrgScalarList.AddRange(localScalarList.Select(x => copies ? x.getCopy() : x));
            pOrgVAList.AddRange(localVAList.Select(x => copies ? x.getCopy() : x));
        }
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (questionForCancellation()) return;
            this.Close();
        }
        /// <summary>
        /// The local objects themselves go to the caller.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation()) return;
                // The window closes now, so the local objects can go to the caller without
                // copying.
                handOver(false);
                DialogResult = true;
                this.Close();
            }
            catch
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens the help file at the keyword for curve integrals. Escape goes through
            // Cancel and so through questionForCancellation.
            if (e.Key == Key.F1)
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Kurvenintegrale");
            else if (e.Key == Key.Escape)
                this.buttonCancel_Click(sender, null);
        }
        /// <summary>
        /// A running calculation can stop the close; otherwise an earlier Apply makes the dialog
        /// report true.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (questionForCancellation())
            {
                e.Cancel = true;
                return;
            }
            if (dialogDataChanged) DialogResult = true;
        }
    }
}
