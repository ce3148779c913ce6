/*
 * Lets the user set up a volume integral and have it computed off the UI thread: ∫dV, ∫Ω dV over a
 * scalar field, ∫F dV over a vector field, or ∫a dV over a position vector. The volume is either a
 * chosen position vector r(u,v,w) or a coordinate system from MCVarious.vaCoordSys_List,
 * integrated over three scalars u, v, w with optional bounds. The constructor copies the caller's
 * scalar, matrix, function and VA lists, and every edit, sub-dialog and stored result works on
 * those copies until Apply or OK writes them back. Combo-box and radio-button handlers keep the
 * fields Om, F, a, vaCoordSys, ruvw and uvw in step with the selections. On Action, getDataItem
 * and validationCheck build an MCSymbolicObjPassed, symbolicActionWorker runs the integration on a
 * Task, and showSymbolicActionWorkerResult is marshalled back through the Dispatcher to show and
 * optionally store the result. While that task runs, every user action first passes through
 * questionForCancellation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Threading.Tasks;

using System.Windows.Media.Imaging;

namespace SelvaVel
{
    public partial class MCWindowVAOpBasicVolumeIntegral : Window
    {
        /// <summary>
        /// The caller's lists: they are read once in the constructor and overwritten only by
        /// buttonApply_Click (with copies) or buttonOk_Click (with the working objects themselves).
        /// </summary>
        private readonly List<MCScalar> pOrgScalarList;
        private readonly List<MCMat> pOrgMatList;
        private readonly List<MCFct> pOrgFctList;
        private readonly List<VAElement> pOrgVAList;
        /// <summary>
        /// Working copies of the caller's lists, which sub-dialogs, the evaluator and stored
        /// results change freely; buttonCancel_Click clears them so none of those changes reach the
        /// caller.
        /// </summary>
        private readonly List<MCScalar> localScalarList;
        private readonly List<MCMat> localMatList;
        private readonly List<MCFct> localFctList ;
        private readonly List<VAElement> localVAList;
        /// <summary>
        /// Set by buttonApply_Click so that Window_Closing reports DialogResult = true even when
        /// the window is closed by other means than OK.
        /// </summary>
        private bool dialogDataChanged;
        private readonly MCOptions mcOpt;
        /// <summary>
        /// The integrand currently selected in comboBox_OmF; which of the three is read depends on
        /// vaIntegralType, and the others may still hold earlier selections.
        /// </summary>
        private VAScalarField Om;
        private VAVectorField F;
        private VAPosVector a;
        /// <summary>
        /// Null means the volume comes from the position vector ruvw (the "&lt;parametrisiert&gt;"
        /// entry); otherwise the volume and its dV come from this coordinate system.
        /// </summary>
        private VACoordSys vaCoordSys;
        /// <summary>
        /// Position vector r(u,v,w) picked in comboBox_ruvw; it stays null while a coordinate
        /// system is active, because that combo then holds only the dV display string.
        /// </summary>
        private VAPosVector ruvw;
        /// <summary>
        /// The three integration scalars u, v, w, looked up by name in localScalarList by the combo
        /// handlers; getDataItem refuses to continue if any of them is null.
        /// </summary>
        private readonly MCScalar[] uvw = new MCScalar[3];
        private VAVolumeIntegration.VAIntegral_Type vaIntegralType = VAVolumeIntegration.VAIntegral_Type.UNDEF;
        /// <summary>
        /// Numeric-method settings taken from the main options and edited through
        /// buttonNumericParameters_Click; getDataItem copies them into each of the three
        /// per-variable parameter sets.
        /// </summary>
        private MCIntegrationParameters mcIntParaForMethod;
        /// <summary>
        /// The running integration task, or the last one; questionForCancellation consults it
        /// before any action is allowed.
        /// </summary>
        private Task symbolicActionWorker_Task;
        /// <summary>
        /// Copy of the last successful result, shown by buttonViewResult_Click; it is set to null
        /// on failure and on typing in the target box.
        /// </summary>
        private MCSymbolicObjPassed mcObjForView;
        private Cursor orgCursor;
        /// <summary>
        /// Number of integration variables (u, v, w); the parameter loops and the three-element
        /// mcIntPara array depend on this staying 3.
        /// </summary>
        private const Int32 Const_nrOfParameters = 3;
        /// <summary>
        /// Carries the inputs of one integration to the worker task and its results back to the UI
        /// thread; the worker fills rc, rcIntegration, the result fields and excStr.
        /// </summary>
        private class MCSymbolicObjPassed
        {
            public VAScalarField Om;
            public VAVectorField F;
            public VAPosVector a;
            public VAVolume V;
            /// <summary>
            /// One parameter set per variable, in the order u, v, w; index i matches uvw[i] and the
            /// bound text boxes for that variable.
            /// </summary>
            public MCIntegrationParameters[] mcIntPara;
            public VAVolumeIntegration.VAIntegral_Type vaIntegralType;
            public VAVolumeIntegration.VAVolumeIntError rc;
            /// <summary>
            /// Per-component return codes of the integration, or null;
            /// showSymbolicActionWorkerResult treats null as "all integrals ok" and as zero errors.
            /// </summary>
            public MCIntegration.MCIntegrationReturnCode[] rcIntegration;
            public string excStr;
            public Boolean numeric;
            public MCFct resultFct;
            public MCScalar resultScalar;
            public MCMat resultVector;
            public String targetName;
            public MCSymbolicObjPassed()
            {
                Om = null;
                F = null;
                a = null;
                V = null;
                mcIntPara = null;
                vaIntegralType = VAVolumeIntegration.VAIntegral_Type.UNDEF;
                rc = VAVolumeIntegration.VAVolumeIntError.UNDEF;
                rcIntegration = null;
                excStr = string.Empty;
                numeric = false;
                resultFct = null;
                resultScalar = null;
                resultVector = null;
                targetName = string.Empty;
            }
            //
            public MCSymbolicObjPassed(MCSymbolicObjPassed org)
            {
                // Shallow copy: the new object shares the fields, volume, parameter array and
                // result objects of org, so later changes to those objects are seen through both.
                Om = org.Om;
                F = org.F;
                a = org.a;
                V = org.V;
                mcIntPara = org.mcIntPara;
                vaIntegralType = org.vaIntegralType;
                rc = org.rc;
                rcIntegration = org.rcIntegration;
                excStr = org.excStr;
                numeric = org.numeric;
                resultFct = org.resultFct;
                resultScalar = org.resultScalar;
                resultVector = org.resultVector;
                targetName = org.targetName;
            }
            //
            public bool isCompletelyUnbestimmt()
            {
                // True only when none of the three variables has bounds; mcIntPara must hold three
                // non-null entries, otherwise this throws.
                return (!mcIntPara[0].isBestimmt && !mcIntPara[1].isBestimmt && !mcIntPara[2].isBestimmt);
            }
        }
        /// <summary>
        /// The four list arguments may be null; each null list simply leaves its local copy empty.
        /// </summary>
        public MCWindowVAOpBasicVolumeIntegral(List<MCScalar> pOSL,
                                               List<MCMat> pOML,
                                               List<MCFct> pOFL,
                                               List<VAElement> pOVAL)
        {
            InitializeComponent();
            //
            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            // Everything is reset here so that the combo updates and handlers called below start
            // from a defined state.
            this.Icon = BitmapFrame.Create(iconUri);
            symbolicActionWorker_Task = null;
            orgCursor = this.Cursor;
            //
            //
            mcOpt = MCOptions.getMainOptionElement();
            this.pOrgScalarList = pOSL;
            this.pOrgMatList = pOML;
            this.pOrgFctList = pOFL;
            this.pOrgVAList = pOVAL;
            this.localScalarList = new List<MCScalar>();
            this.localMatList = new List<MCMat>();
            this.localFctList = new List<MCFct>();
            this.localVAList = new List<VAElement>();
            this.dialogDataChanged = false;
            this.Om = null;
            this.F = null;
            this.a = null;
            this.vaCoordSys = null;
            this.ruvw = null;
            this.uvw = new MCScalar[3];
            this.vaIntegralType = VAVolumeIntegration.VAIntegral_Type.UNDEF;
            this.mcObjForView = null;
            this.mcIntParaForMethod = new MCIntegrationParameters();
            this.mcIntParaForMethod.getNumericsFromOptions(mcOpt);
            //
            this.textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            this.textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            this.textBoxTarget.Text = "I_Volume";
            //
            //
            this.textBoxLowerBound_u.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            this.textBoxLowerBound_u.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            this.textBoxUpperBound_u.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            this.textBoxUpperBound_u.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            //
            this.textBoxLowerBound_v.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            this.textBoxLowerBound_v.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            this.textBoxUpperBound_v.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            this.textBoxUpperBound_v.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            //
            this.textBoxLowerBound_w.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            this.textBoxLowerBound_w.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            this.textBoxUpperBound_w.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            this.textBoxUpperBound_w.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            //
            //
            if (pOrgScalarList != null)
            {
                // Each element is copied with getCopy, so editing the local lists never changes
                // the caller's objects before Apply or OK.
                foreach (MCScalar lit in pOrgScalarList)
                {
                    localScalarList.Add(lit.getCopy());
                }
            }
            if (pOrgFctList != null)
            {
                foreach (MCFct lit in pOrgFctList)
                {
                    localFctList.Add(lit.getCopy());
                }
            }
            if (pOrgMatList != null)
            {
                foreach (MCMat lit in pOrgMatList)
                {
                    localMatList.Add(lit.getCopy());
                }
            }
            if (pOrgVAList != null)
            {
                foreach (VAElement lit in pOrgVAList)
                {
                    localVAList.Add(lit.getCopy());
                }
            }
            //
            //
            label_OmF.Content = "Ω:";
            label_dV.Content = "r(u,v,w):";
            label_u.Content = "u:";
            label_v.Content = "v:";
            label_w.Content = "w:";
            //
            if (localVAList.Count(x => x.isScalarField()) > 0)
            {
                // Default integral type: the scalar-field integral if any scalar field exists,
                // otherwise the vector-field integral if a vector field exists, otherwise the
                // scalar-field integral again; vaIntegralType itself is only set in
                // RadioButton_AllOps_Checked.
                radioButton_OmdV.IsChecked = true;
            }
            else if (localVAList.Count(x => x.isVectorField()) > 0)
            {
                radioButton_FdV.IsChecked = true;
            }
            else
            {
                radioButton_OmdV.IsChecked = true;
            }
            //
            updateComboBox_uvw(comboBox_u);
            updateComboBox_uvw(comboBox_v);
            updateComboBox_uvw(comboBox_w);
            updateComboBox_ruvw();
            updateComboBox_dVType();
            //
            if (comboBox_OmF.Items.Count > 0)
            {
                comboBox_OmF.SelectedIndex = 0;
            }
            if (comboBox_dVType.Items.Count > 0)
            {
                comboBox_dVType.SelectedIndex = 0;
            }
            if (comboBox_ruvw.Items.Count > 0)
            {
                comboBox_ruvw.SelectedIndex = 0;
            }
            // Defaults pick three different scalars by position: u the first, v the second, w the
            // third, each only if enough entries exist and no selection survived. With two
            // scalars, w stays empty and getDataItem later rejects the input.
            if (comboBox_u.Items.Count > 0 && comboBox_u.SelectedItem == null)
            {
                comboBox_u.SelectedIndex = 0;
            }
            if (comboBox_v.Items.Count > 1 && comboBox_v.SelectedItem == null)
            {
                comboBox_v.SelectedIndex = 1;
            }
            if (comboBox_w.Items.Count > 2 && comboBox_w.SelectedItem == null)
            {
                comboBox_w.SelectedIndex = 2;
            }
            labelEqualResult.Visibility = Visibility.Hidden;
            buttonViewResult.Visibility = Visibility.Hidden;
            labelViewResult.Visibility = Visibility.Hidden;
        }
        //
        private void updateComboBox_OmF()
        {
            // Rebuilds the integrand list for the current integral type and keeps the earlier
            // selection where possible. The list is empty for a pure dV integral, because that
            // integral has no field.
            comboBox_OmF.Items.Clear();
            //
            if (isPureDVIntegral())
            {
                //
                // auszuwählender Skalar, Vektor, etc. gibt es nicht -> nur dV schreiben. Also kein Feld benötigt
                //
                label_OmF.Content = "-:";
                comboBox_OmF.SelectedItem = null;
                return;
            }
            else if (isScalarFunctionIntegral())
            {
                //
                // auszuwählende Skalarfelder einfügen und auswählen
                //
                label_OmF.Content = "Ω:";
                foreach (VAElement ele0 in localVAList)
                {
                    if (ele0.isScalarField() && 
                        ele0.isDraft == false)
                    {
                        comboBox_OmF.Items.Add(ele0.name);
                    }
                }
                //
                if (Om == null && comboBox_OmF.Items.Count > 0)
                {
                    comboBox_OmF.SelectedIndex = 0;
                }
                else
                {
                    comboBox_OmF.SelectedItem = Om?.name;
                }
                return;
            }
            else if (isVectorFieldIntegral())
            {
                //
                // auszuwählende Vektorfelder einfügen und auswählen
                //
                label_OmF.Content = "F:";
                foreach (VAElement ele0 in localVAList)
                {
                    if (ele0.isVectorField() &&
                        ele0.isDraft == false)
                    {
                        comboBox_OmF.Items.Add(ele0.name);
                    }
                }
                //
                if (F == null && comboBox_OmF.Items.Count > 0)
                {
                    comboBox_OmF.SelectedIndex = 0;
                }
                else
                {
                    comboBox_OmF.SelectedItem = F?.name;
                }
                return;
            }
            else if (isPosVectorIntegral())
            {
                //
                // auszuwählende Positionsvektoren einfügen und auswählen
                //
                label_OmF.Content = "a:";
                foreach (VAElement ele0 in localVAList)
                {
                    if (ele0.isPosVector() &&
                        ele0.isDraft == false)
                    {
                        comboBox_OmF.Items.Add(ele0.name);
                    }
                }
                //
                if (a == null && comboBox_OmF.Items.Count > 0)
                {
                    comboBox_OmF.SelectedIndex = 0;
                }
                else
                {
                    comboBox_OmF.SelectedItem = a?.name;
                }
                return;
            }
            //
            //
            comboBox_OmF.SelectedItem = null;
        }
        private void updateComboBox_dVType()
        {
            // Index 0 is always "<parametrisiert>" and index k is vaCoordSys_List[k-1];
            // ComboBox_dVType_SelectionChanged depends on this offset of one. The earlier
            // selection is restored by its text.
            string selItem = comboBox_dVType.SelectedItem?.ToString();
            //
            comboBox_dVType.Items.Clear();
            comboBox_dVType.Items.Add("<parametrisiert>");
            //
            foreach (VACoordSys vaCoordSys0 in MCVarious.vaCoordSys_List)
            {
                comboBox_dVType.Items.Add(vaCoordSys0.name);
            }
            //
            comboBox_dVType.SelectedItem = selItem;
        }
        /// <summary>
        /// Without a coordinate system, lists the non-draft position vectors to choose as r(u,v,w).
        /// With one, it holds a single display string for dV, which matches no vector name, so
        /// ComboBox_ruvw_SelectionChanged sets ruvw to null.
        /// </summary>
        private void updateComboBox_ruvw()
        {
            string selItem = comboBox_ruvw.SelectedItem?.ToString();
            //
            comboBox_ruvw.Items.Clear();
            //
            if (vaCoordSys == null)
            {
                label_dV.Content = "r(u,v,w):";
                //
                foreach (VAElement ele0 in localVAList)
                {
                    if (ele0.isPosVector() &&
                        ele0.isDraft == false)
                    {
                        comboBox_ruvw.Items.Add(ele0.name);
                    }
                }
            }
            else
            {
                VACoordSys vaCoordSys0 = vaCoordSys;
                //
                label_dV.Content = "dV:";
                string str0 = vaCoordSys0.dVCh.dV.getStringValue(MCOptions.MCPrecision.DISPLAY);
                // Braces are added only when MCExpression judges the dV string needs them as a
                // factor; for a dV string s and variables u, v, w the entry reads "(s) du dv dw".
                if (MCExpression.isToBraceableMulOperand(str0))
                {
                    str0 = "(" + str0 + ")";
                }
                str0 = str0 + " d" + vaCoordSys0.u[0] + " d" + vaCoordSys0.u[1] + " d" + vaCoordSys0.u[2];
                //
                comboBox_ruvw.Items.Add(str0);
            }
            //
            comboBox_ruvw.SelectedItem = selItem;
        }
        /// <summary>
        /// Fills one of the u/v/w combos: all local scalars for a parametrised volume, or exactly
        /// the three variables of the active coordinate system. The earlier selection is restored
        /// by name and drops out if that name is no longer offered.
        /// </summary>
        private void updateComboBox_uvw(ComboBox comboBox_uvw)
        {
            string selItem = comboBox_uvw.SelectedItem?.ToString();
            //
            comboBox_uvw.Items.Clear();
            //
            if (vaCoordSys == null)
            {
                //
                // es wird kein Koordinatensystem für das Volumenelement angewählt.
                // Es dürfen alle Skalare eingetragen werden
                //
                foreach (MCScalar scalar0 in localScalarList)
                {
                    comboBox_uvw.Items.Add(scalar0.name);
                }
            }
            else
            {
                //
                // es wird ein Koordinatensystem für das Volumenelement angewählt.
                // Es dürfen alle nur die definierten Variablen 'u[]' des aktuellen Koordinatensystems angewählt werden
                //
                VACoordSys vaCoordSys0 = vaCoordSys;
                // The coordinate system is handed the local lists before its variable names are
                // offered; the u/v/w handlers look names up only in localScalarList, and a name
                // missing there leaves the uvw entry null.
                vaCoordSys0.registerScalars(localScalarList, localMatList, localFctList);
                //
                for (int i = 0; i < 3; i++)
                {
                    comboBox_uvw.Items.Add(vaCoordSys0.u[i]);
                }
            }
            //
            comboBox_uvw.SelectedItem = selItem;
        }
        //
        private void RadioButton_AllOps_Checked(object sender, RoutedEventArgs e)
        {
            // Runs for every radio button; the sender decides the integral type, and each info
            // image is shown only for its own button and collapsed for the others.
            try
            {
                if ((RadioButton)sender == radioButton_OmdV)
                {
                    vaIntegralType = VAVolumeIntegration.VAIntegral_Type.OM_DV;
                    imageOmdV_info.Visibility = Visibility.Visible;
                }
                else if (imageOmdV_info.Visibility == Visibility.Visible)
                {
                    imageOmdV_info.Visibility = Visibility.Collapsed;
                }
                //
                if ((RadioButton)sender == radioButton_dV)
                {
                    vaIntegralType = VAVolumeIntegration.VAIntegral_Type.DV;
                    imagedV_info.Visibility = Visibility.Visible;
                }
                else if (imagedV_info.Visibility == Visibility.Visible)
                {
                    imagedV_info.Visibility = Visibility.Collapsed;
                }
                //
                if ((RadioButton)sender == radioButton_FdV)
                {
                    vaIntegralType = VAVolumeIntegration.VAIntegral_Type.F_DV;
                    imageFdV_info.Visibility = Visibility.Visible;
                }
                else if (imageFdV_info.Visibility == Visibility.Visible)
                {
                    imageFdV_info.Visibility = Visibility.Collapsed;
                }

                //
                if ((RadioButton)sender == radioButton_adV)
                {
                    vaIntegralType = VAVolumeIntegration.VAIntegral_Type.A_DV;
                    imageadV_info.Visibility = Visibility.Visible;
                }
                else if (imageadV_info.Visibility == Visibility.Visible)
                {
                    imageadV_info.Visibility = Visibility.Collapsed;
                }
                //
                updateComboBox_OmF();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        private bool isPureDVIntegral()
        {
            return (vaIntegralType == VAVolumeIntegration.VAIntegral_Type.DV);
        }
        private bool isScalarFunctionIntegral()
        {
            return (vaIntegralType == VAVolumeIntegration.VAIntegral_Type.OM_DV);
        }
        private bool isVectorFieldIntegral()
        {
            return (vaIntegralType == VAVolumeIntegration.VAIntegral_Type.F_DV);
        }
        private bool isPosVectorIntegral()
        {
            return (vaIntegralType == VAVolumeIntegration.VAIntegral_Type.A_DV);
        }
        /// <summary>
        /// Maps the selected name back to the VA element of the matching kind. An empty selection
        /// returns early and leaves the earlier Om, F or a in place; for a pure dV integral nothing
        /// is stored.
        /// </summary>
        private void ComboBox_OmF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string name = comboBox_OmF.SelectedItem?.ToString() ?? string.Empty;
                //
                if (name.Length == 0)
                {
                    return;
                }
                //
                if (isScalarFunctionIntegral())
                {
                    Om = (VAScalarField)localVAList.Find(x => ((x.isScalarField()) && (string.Compare(x.name, name) == 0)));
                }
                else if (isVectorFieldIntegral())
                {
                    F = (VAVectorField)localVAList.Find(x => ((x.isVectorField()) && (string.Compare(x.name, name) == 0)));
                }
                else if (isPosVectorIntegral())
                {
                    a = (VAPosVector)localVAList.Find(x => ((x.isPosVector()) && (string.Compare(x.name, name) == 0)));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Index -1 or 0 selects a parametrised volume; any higher index picks
        /// vaCoordSys_List[index-1], e.g. index 2 gives list entry 1. The u/v/w and r combos are
        /// then rebuilt, because their contents depend on this choice.
        /// </summary>
        private void ComboBox_dVType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if(comboBox_dVType.SelectedIndex < 0)
                {
                    vaCoordSys = null;
                }
                else
                {
                    if (comboBox_dVType.SelectedIndex == 0)
                    {
                        //
                        // keine kontextbezogenen dV
                        //
                        vaCoordSys = null;
                    }
                    else
                    {
                        vaCoordSys = MCVarious.vaCoordSys_List[comboBox_dVType.SelectedIndex - 1];
                    }
                }
                //
                updateComboBox_uvw(comboBox_u);
                updateComboBox_uvw(comboBox_v);
                updateComboBox_uvw(comboBox_w);
                //
                updateComboBox_ruvw();
                //
                if (comboBox_ruvw.Items.Count > 0)
                {
                    comboBox_ruvw.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Finds the position vector of that name. If none matches while a coordinate system is
        /// active, u, v, w are set to the system's three variables in order; with no system a
        /// failed lookup only leaves ruvw null.
        /// </summary>
        private void ComboBox_ruvw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string str0 = comboBox_ruvw.SelectedItem?.ToString() ?? string.Empty;
                ruvw = (VAPosVector)localVAList.Find(x => ((x.isPosVector()) && (string.Compare(x.name, str0) == 0)));
                //
                if (ruvw == null && vaCoordSys != null)
                {
                    comboBox_u.SelectedIndex = 0;
                    comboBox_v.SelectedIndex = 1;
                    comboBox_w.SelectedIndex = 2;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Lookup by exact name; an empty or unknown name sets uvw[0] to null, which getDataItem
        /// later reports. The v and w handlers below work the same way for uvw[1] and uvw[2].
        /// </summary>
        private void ComboBox_u_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string str0 = comboBox_u.SelectedItem?.ToString() ?? string.Empty;
                uvw[0] = localScalarList.Find(x => (string.Compare(x.name, str0) == 0));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        private void ComboBox_v_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string str0 = comboBox_v.SelectedItem?.ToString() ?? string.Empty;
                uvw[1] = localScalarList.Find(x => (string.Compare(x.name, str0) == 0));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        private void ComboBox_w_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string str0 = comboBox_w.SelectedItem?.ToString() ?? string.Empty;
                uvw[2] = localScalarList.Find(x => (string.Compare(x.name, str0) == 0));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Double-clicking a combo opens the definition dialog for that kind of element, prefilled
        /// with the combo text, and works on the local lists. On success the affected combos are
        /// rebuilt and their selection handlers rerun with null arguments, which they do not read.
        /// </summary>
        private void ComboBox_AllOps_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    return;
                }
                //
                string str0 = ((ComboBox)sender).Text;
                //
                if (sender == comboBox_OmF && isScalarFunctionIntegral())
                {
                    MCWindowVADefScalarField win;
                    win = new MCWindowVADefScalarField(localScalarList, localMatList, localFctList, localVAList, str0, null);
                    if (win.ShowDialog() == true)
                    {
                        updateComboBox_OmF();
                        //
                        ComboBox_OmF_SelectionChanged(null, null);
                    }
                }
                else if (sender == comboBox_OmF && isVectorFieldIntegral())
                {
                    MCWindowVADefVectorField win;
                    win = new MCWindowVADefVectorField(localScalarList, localMatList, localFctList, localVAList, str0, null);
                    if (win.ShowDialog() == true)
                    {
                        updateComboBox_OmF();
                        //
                        ComboBox_OmF_SelectionChanged(null, null);
                    }
                }
                else if ((sender == comboBox_OmF && isPosVectorIntegral()) ||
                         (sender == comboBox_ruvw && vaCoordSys == null))
                {
                    MCWindowVADefPosVector win;
                    win = new MCWindowVADefPosVector(localScalarList, localMatList, localFctList, localVAList, str0, null);
                    if (win.ShowDialog() == true)
                    {
                        updateComboBox_OmF();
                        //
                        ComboBox_OmF_SelectionChanged(null, null);
                        //
                        updateComboBox_ruvw();
                        //
                        ComboBox_ruvw_SelectionChanged(null, null);
                    }
                }
                else if (sender == comboBox_u ||
                         sender == comboBox_v ||
                         sender == comboBox_w)
                {
                    MCWindowDefScalar win;
                    win = new MCWindowDefScalar(localScalarList, localMatList, localFctList, str0);
                    // The scalar dialog's result is not checked; the u/v/w combos below are
                    // rebuilt after every branch anyway.
                    win.ShowDialog();
                }
                // 
                updateComboBox_uvw(comboBox_u);
                updateComboBox_uvw(comboBox_v);
                updateComboBox_uvw(comboBox_w);
                //
                ComboBox_u_SelectionChanged(null, null);
                ComboBox_v_SelectionChanged(null, null);
                ComboBox_w_SelectionChanged(null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Any typed text drops the stored result, so buttonViewResult_Click then returns without
        /// showing anything.
        /// </summary>
        private void TextBoxTarget_TextInput(object sender, TextCompositionEventArgs e)
        {
            //
            // der Text wurde verändert -> symbolische Werte können nicht ermittelt werden
            //
            this.mcObjForView = null;
        }
        /// <summary>
        /// Collects every problem into one message instead of stopping at the first, and returns
        /// false if any was found. The three name comparisons check each pair of u, v, w, e.g. u =
        /// "x" and v = "x" adds the (u=v) line.
        /// </summary>
        private bool validationCheck(MCSymbolicObjPassed mcObj)
        {
            bool rc = true;
            string validStr = string.Empty;
            //
            if (mcObj.targetName.Length > 0)
            {
                // isValidName receives validStr by ref, so any complaint about the target name
                // lands in the same message.
                MCExpression.isValidName(mcObj.targetName, ref validStr, null);
            }
            if (mcObj.vaIntegralType == VAVolumeIntegration.VAIntegral_Type.UNDEF)
            {
                validStr += "- Es ist kein Integraltyp ausgewählt.\r\n";
            }
            if (mcObj.vaIntegralType == VAVolumeIntegration.VAIntegral_Type.OM_DV && mcObj.Om == null)
            {
                validStr += "- Es ist kein Skalarfeld Ω ausgewählt.\r\n";
            }
            if (mcObj.vaIntegralType == VAVolumeIntegration.VAIntegral_Type.F_DV && mcObj.F == null)
            {
                validStr += "- Es ist kein Vektorfeld F ausgewählt.\r\n";
            }
            if (mcObj.vaIntegralType == VAVolumeIntegration.VAIntegral_Type.A_DV && mcObj.a == null)
            {
                validStr += "- Es ist kein Vektor a ausgewählt.\r\n";
            }
            if (mcObj.V == null)
            {
                validStr += "- Es ist keine Parameterfunktion r(u,v,w) ausgewählt.\r\n";
            }
            if (mcObj.mcIntPara == null)
            {
                validStr += "- Es sind keine Parameter u, v oder w des Volumens r(u,v,w) initialisiert.\r\n";
            }
            else
            {
                if (mcObj.mcIntPara[0]?.variable == null)
                {
                    validStr += "- Es ist kein Parameter u des Volumens r(u,v,w) ausgewählt.\r\n";
                }
                if (mcObj.mcIntPara[1]?.variable == null)
                {
                    validStr += "- Es ist kein Parameter v des Volumens r(u,v,w) ausgewählt.\r\n";
                }
                if (mcObj.mcIntPara[2]?.variable == null)
                {
                    validStr += "- Es ist kein Parameter w des Volumens r(u,v,w) ausgewählt.\r\n";
                }
                if (mcObj.mcIntPara[0]?.variable != null)
                {
                    if (mcObj.mcIntPara[1]?.variable != null && (string.Compare(mcObj.mcIntPara[0].variable.name, mcObj.mcIntPara[1].variable.name) == 0))
                    {
                        validStr += "- Es sind gleiche Parameter für u und v des Volumens r(u,v,w) ausgewählt (u=v).\r\n";
                    }
                }
                if (mcObj.mcIntPara[1]?.variable != null)
                {
                    if (mcObj.mcIntPara[2]?.variable != null && (string.Compare(mcObj.mcIntPara[1].variable.name, mcObj.mcIntPara[2].variable.name) == 0))
                    {
                        validStr += "- Es sind gleiche Parameter für v und w des Volumens r(u,v,w) ausgewählt (v=w).\r\n";
                    }
                }
                if (mcObj.mcIntPara[2]?.variable != null)
                {
                    if (mcObj.mcIntPara[0]?.variable != null && (string.Compare(mcObj.mcIntPara[2].variable.name, mcObj.mcIntPara[0].variable.name) == 0))
                    {
                        validStr += "- Es sind gleiche Parameter für w und u des Volumens r(u,v,w) ausgewählt (w=u).\r\n";
                    }
                }
                //
                Boolean numeric = false;
                Boolean noNumeric = false;
                // Both flags end true only when the three parameter sets mix numeric and
                // non-numeric methods; all numeric gives true/false and all symbolic gives
                // false/true, so only the mixed case adds the line.
                for (int i = 0; i < Const_nrOfParameters; i++)
                {
                    if (mcObj.mcIntPara[i].hasNumericMethod())
                    {
                        numeric = true;
                    }
                    else
                    {
                        noNumeric = true;
                    }
                }
                //
                if (numeric == noNumeric)
                {
                    validStr += "Es sollen nicht alle drei Integrale einheitlich numerisch oder symbolisch gelöst werden! (interner Fehler)";
                }
            }
            //
            //
            if (validStr.Length > 0)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + validStr, "Fehler");
                rc = false;
            }
            return (rc);
        }
        /// <summary>
        /// Reads the dialog into a new MCSymbolicObjPassed, parsing the six bound boxes with the
        /// local evaluator. It returns null after a message when the volume or a variable is
        /// missing, or when any bound fails.
        /// </summary>
        private MCSymbolicObjPassed getDataItem()
        {
            MCSymbolicObjPassed rc = new MCSymbolicObjPassed();
            //
            if((vaCoordSys == null && ruvw == null) ||
                uvw[0] == null || uvw[1] == null || uvw[2] == null)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + "Es konnten nicht alle Felder fehlerfrei eingelesen werden!\r\n" + "Es fehlen die vollständigen Integrationsdaten für das Volumen! (Koordinatensystem, Parameterfunktion, drei Integrationsvariablen)", "Fehler");
                return null;
            }
            //
            rc.Om = this.Om;
            rc.F = this.F;
            rc.a = this.a;
            // With a coordinate system its own position vector is integrated, and its dV
            // description is attached through vaCh; otherwise vaCh stays null.
            rc.V = new VAVolume("Volume", vaCoordSys == null ? ruvw : vaCoordSys.r, uvw[0].name, uvw[1].name, uvw[2].name);
            rc.V.vaCh = vaCoordSys?.dVCh;
            rc.vaIntegralType = this.vaIntegralType;
            rc.targetName = textBoxTarget.Text;
            rc.numeric = checkBoxNumeric.IsChecked ?? false;
            //
            string validStr;
            MCExpressionEval mcExprEval;
            validStr = string.Empty;
            mcExprEval = new MCExpressionEval(localScalarList, localMatList, localFctList);
            rc.mcIntPara = new MCIntegrationParameters[] { new MCIntegrationParameters(), new MCIntegrationParameters(), new MCIntegrationParameters() };
            //
            for (int i = 0; i < Const_nrOfParameters; i++)
            {
                MCSymTab symTab = null;
                MCIntegrationParameters mcIntPara0;
                string inputString;
                // Counts how many of this variable's two bounds are empty: 0, 1 or 2.
                int nrOfBounds = 0;
                //
                switch (i)
                {
                    case 0: inputString = MCExpression.prepareForProcessing(textBoxLowerBound_u.Text); break;
                    case 1: inputString = MCExpression.prepareForProcessing(textBoxLowerBound_v.Text); break;
                    case 2: inputString = MCExpression.prepareForProcessing(textBoxLowerBound_w.Text); break;
                    default: inputString = string.Empty; break;
                }
                //
                mcIntPara0 = rc.mcIntPara[i];
                mcIntPara0.getNumericOptionParametersFrom(mcIntParaForMethod);
                mcIntPara0.variable = uvw[i];
                // A scalar that currently holds a fixed value is first passed through
                // setToUsableVariable before it serves as the integration variable.
                if (mcIntPara0.variable?.isFixValue() ?? false)
                {
                    mcIntPara0.variable.setToUsableVariable();
                }
                //
                if (inputString.Length > 0)
                {
                    try
                    {
                        symTab = mcExprEval.eval(inputString);
                        //
                        if (!symTab.isRealScalar())
                        {
                            validStr += "- untere Grenze von " + mcIntPara0.variable.name + " ist kein reeller Skalar.\r\n";
                        }
                        else
                        {
                            mcIntPara0.a = symTab.mcScalar.getCopy();
                            // The parsed value is stored together with a string form of the raw
                            // input, prepared by assignStrValue.
                            mcIntPara0.a.str_value = MCIntegrationParameters.assignStrValue(inputString);
                        }
                    }
                    catch 
                    {
                        validStr += "- untere Grenze von [" + mcIntPara0.variable.name + "] nicht lesbar.\r\n";
                    }
                }
                else
                {
                    if (checkBoxNumeric.IsChecked ?? false)
                    {
                        validStr += "- Es ist ein numerisches Verfahren angewählt, aber keine untere Grenze für " + mcIntPara0.variable.name + " eingegeben.\r\n";
                    }
                    // An empty bound is counted in both modes; only in numeric mode is it an
                    // error.
                    nrOfBounds++;
                }
                //
                switch (i)
                {
                    case 0: inputString = MCExpression.prepareForProcessing(textBoxUpperBound_u.Text); break;
                    case 1: inputString = MCExpression.prepareForProcessing(textBoxUpperBound_v.Text); break;
                    case 2: inputString = MCExpression.prepareForProcessing(textBoxUpperBound_w.Text); break;
                    default: inputString = string.Empty; break;
                }
                if (inputString.Length > 0)
                {
                    try
                    {
                        symTab = mcExprEval.eval(inputString);
                        //
                        if (!symTab.isRealScalar())
                        {
                            validStr += "- obere Grenze von " + mcIntPara0.variable.name + " ist kein reeller Skalar.\r\n";
                        }
                        else
                        {
                            mcIntPara0.b = symTab.mcScalar.getCopy();
                            mcIntPara0.b.str_value = MCIntegrationParameters.assignStrValue(inputString);
                        }
                    }
                    catch 
                    {
                        validStr += "- obere Grenze von [" + mcIntPara0.variable.name + "] nicht lesbar.\r\n";
                    }
                }
                else
                {
                    if (checkBoxNumeric.IsChecked ?? false)
                    {
                        validStr += "- Es ist ein numerisches Verfahren angewählt, aber keine obere Grenze für " + mcIntPara0.variable.name + " eingegeben.\r\n";
                    }
                    nrOfBounds++;
                }
                //
                if (checkBoxNumeric.IsChecked == false)
                {
                    mcIntPara0.method = MCIntegrationParameters.MCIntegrationMethod.symbolisch;
                    if (nrOfBounds == 1)
                    {
                        validStr += "- Es ist nicht klar, ob das Integral nach d(" + mcIntPara0.variable.name + ") symbolisch mit oder ohne Grenzen berechnet werden soll! Es ist nur eine Grenze angegeben.\r\n";
                    }
                    else if (nrOfBounds == 2)
                    {
                        mcIntPara0.isBestimmt = false;
                    }
                }
            }
            //
            if (validStr.Length > 0)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben!:\r\n" + "Es konnten nicht alle Felder fehlerfrei eingelesen werden!\r\n" + "\r\n" + validStr, "Fehler");
                return (null);
            }
            return (rc);
        }
        /// <summary>
        /// Shows the last stored result. A function result wins over a vector and a vector over a
        /// scalar; symbolic scalars arrive here as resultFct, because the worker wraps them.
        /// </summary>
        private void buttonViewResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    return;
                }
                //
                if (this.mcObjForView == null)
                {
                    return;
                }
                //
                if (this.mcObjForView.resultFct != null)
                {
                    MCWindowDefFctResultFunction win = new MCWindowDefFctResultFunction(this.mcObjForView.resultFct.fctStr);
                    //
                    win.ShowDialog();
                }
                else if (this.mcObjForView.resultVector != null)
                {
                    MCWindowDefMatrixData win;
                    win = new MCWindowDefMatrixData(localScalarList, localMatList, localFctList, this.mcObjForView.resultVector);
                    win.ShowDialog();
                    win.Dispose();
                }
                else if (this.mcObjForView.resultScalar != null)
                {
                    MCWindowDefFctResultFunction win = new MCWindowDefFctResultFunction(this.mcObjForView.resultScalar.getStringValue(MCOptions.MCPrecision.DISPLAY));
                    //
                    win.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// The dialog edits mcIntParaForMethod directly; the new settings take effect with the next
        /// getDataItem.
        /// </summary>
        private void buttonNumericParameters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    return;
                }
                MCWindowOpFctIntNumericParameters win;
                win = new MCWindowOpFctIntNumericParameters(mcIntParaForMethod);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
            return;
        }
        /// <summary>
        /// Toggles the inputs and the wait cursor around a computation. The action buttons are not
        /// disabled here; their handlers are held back by questionForCancellation instead. The
        /// MCTask cancellation state is reset on both the disable and the enable path.
        /// </summary>
        private void dialogIsEnabled(bool isEn)
        {
            groupBoxIntegralType.IsEnabled = isEn;
            comboBox_OmF.IsEnabled = isEn;
            comboBox_dVType.IsEnabled = isEn;
            comboBox_ruvw.IsEnabled = isEn;
            comboBox_u.IsEnabled = isEn;
            comboBox_v.IsEnabled = isEn;
            comboBox_w.IsEnabled = isEn;
            textBoxLowerBound_u.IsEnabled = isEn;
            textBoxUpperBound_u.IsEnabled = isEn;
            textBoxLowerBound_v.IsEnabled = isEn;
            textBoxUpperBound_v.IsEnabled = isEn;
            textBoxLowerBound_w.IsEnabled = isEn;
            textBoxUpperBound_w.IsEnabled = isEn;
            textBoxTarget.IsEnabled = isEn;
            checkBoxNumeric.IsEnabled = isEn;
            this.Cursor = isEn ? orgCursor : Cursors.Wait;
            MCTask.resetCtsAndToken();
        }
        /// <summary>
        /// A true return means the caller must abandon its action; the window's own handlers all
        /// return at once in that case.
        /// </summary>
        private bool questionForCancellation()
        {
            const string str0 = "Angewählter Vorgang nicht möglich! Symbolische Berechnung dauert noch an!\r\n\r\nSoll die Berechnung abgebrochen werden?";
            //
            return MCTask.questionForCancellation(symbolicActionWorker_Task, str0);
        }
        /// <summary>
        /// Reads and validates the input, hides the old result, disables the dialog and starts the
        /// worker. dialogIsEnabled(false) runs before StartNew, so MCTask.resetCtsAndToken has
        /// already run when MCTask.cancellationToken is passed in.
        /// </summary>
        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    return;
                }
                //
                MCSymbolicObjPassed mcObjPassed = getDataItem();
                //
                if (mcObjPassed == null || validationCheck(mcObjPassed) == false)
                {
                    return;
                }
                //
                labelEqualResult.Visibility = Visibility.Hidden;
                buttonViewResult.Visibility = Visibility.Hidden;
                labelEqualResult2.Visibility = Visibility.Hidden;
                labelViewResult.Visibility = Visibility.Hidden;
                dialogIsEnabled(false);
                //
                symbolicActionWorker_Task = Task.Factory.StartNew(() => symbolicActionWorker(mcObjPassed), MCTask.cancellationToken);
            }
            catch (Exception ex)
            {
                dialogIsEnabled(true);
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }
        /// <summary>
        /// Used with Dispatcher.Invoke so that the worker's result is handled on the UI thread.
        /// </summary>
        private delegate void showSymbolicActionWorkerResultDelegate(MCSymbolicObjPassed objPassed);
        /// <summary>
        /// Runs on the UI thread after each worker run, including failed and cancelled ones, so it
        /// always re-enables the dialog first. It then shows the result or a message for the return
        /// code and may store the result under the target name.
        /// </summary>
        private void showSymbolicActionWorkerResult(MCSymbolicObjPassed mcObj)
        {
            try
            {
                //
                dialogIsEnabled(true);
                // Return code PARTIALLY_OR_COMPLETELY_NO_SOLUTION counts as ok but is also counted
                // as an error. Codes [NO_ERROR, PARTIALLY…, NO_ERROR] give allIntegralsOk = true
                // and nrOfErrors = 1: the result is kept, a warning follows, and a scalar is
                // neither displayed inline nor stored.
                Boolean allIntegralsOk = (mcObj.rcIntegration?.All(x => ((x == MCIntegration.MCIntegrationReturnCode.NO_ERROR) || (x == MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION))) ?? true);
                Int32 nrOfErrors = mcObj.rcIntegration?.Count(x => (x == MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION)) ?? 0;
                //
                if (mcObj.rc == VAVolumeIntegration.VAVolumeIntError.NO_ERROR && allIntegralsOk)
                {
                    //
                    // alle benötigten Berechnungen waren korrekt
                    //
                    this.mcObjForView = new MCSymbolicObjPassed(mcObj);
                    //
                    if(mcObjForView.mcIntPara[0].isBestimmt && mcObjForView.mcIntPara[1].isBestimmt && mcObjForView.mcIntPara[2].isBestimmt)
                    {
                        // The value is shown inline only for fully definite integrals with a
                        // scalar result and no partial failures.
                        if(mcObj.resultScalar != null && nrOfErrors == 0)
                        {
                            labelEqualResult2.Visibility = Visibility.Visible;
                            labelViewResult.Content = mcObj.resultScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                            labelViewResult.Visibility = Visibility.Visible;
                        }
                    }
                    //
                    labelEqualResult.Visibility = Visibility.Visible;
                    buttonViewResult.Visibility = Visibility.Visible;
                    //
                    if(nrOfErrors > 0)
                    {
                        //
                        // kein Abbruch mit Fehlermeldung. Aber auch nicht alle Komponenten des Integrals an die SelvaVel-Routinen gesendet werden konnten.
                        // Für numerische Berechnungen sollten nachste Einstellungen vorab gemacht werden, um die numetischen Parameter zu bestimmen.
                        // Es können aber auch symbolische Berechnt werden, je nach Integral.
                        //
                        string str0 = "Berechnung kehrt mit Fehlercode zurück!\r\n" +
                                      "\n" +
                                      "Es ist bei der Berechnung der Return-Code [" + MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION.ToString() + "] aufgetreten.\r\n" +
                                      "\n";
                        string str1 = "Unvollständiges Berechnungsergebnis!";
                        //
                        if(mcObj.isCompletelyUnbestimmt())
                        {
                            //
                            // es ist ein unbestimmtes Integral mit numerischer Lösung nicht möglich (Unendlichkeiten an den Integrationsgrenzen)
                            //
                            str0 += "Die nicht gelösten Teile des Integrals stehen weiterhin als Teil-Integrale im Ergebnis!";
                            MessageBox.Show(str0, str1);
                        }
                        else if(mcObj.resultScalar != null)
                        {
                            str0 += "Der \"Wert\" der symbolischen Integral-Berechnung konnte im (bestimmten) Integral nicht vollständig richtig berechnet werden!";
                            MessageBox.Show(str0, str1, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else if(mcObj.resultVector != null)
                        {
                            // Every entry of the result vector is run through getNumericValueFrom
                            // with this zero scalar before the message below, which tells the user
                            // the values were reset to 0.
                            MCScalar dummy = new MCScalar(0.0);
                            //
                            // erst einmal alle Einträge kontrollieren, ob alle auch numerisch sind
                            //
                            for(int ir = 0; ir < mcObj.resultVector.rows; ir++)
                            {
                                for (int ic = 0; ic < mcObj.resultVector.columns; ic++)
                                {
                                    mcObj.resultVector.m[ir, ic].getNumericValueFrom(dummy);
                                }
                            }
                            //
                            //
                            //
                            str0 += "Die \"Werte\" des Ergebnis-Vektors konnten im (bestimmten) Integral der symbolischen Berechnung nicht vollständig richtig berechnet werden. Sie wurden wieder einheitlich auf 0 gesetzt! In der Ansicht können ggf. die Werte mit \"übernehmen\" numerisch ermittelt werden."; 
                            MessageBox.Show(str0, str1, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        else if(mcObj.resultFct != null)
                        {
                            str0 += "Der \"Wert\" der Ergebnis-Funktion konnte im (bestimmten) Integral der symbolischen Berechnung nicht vollständig richtig berechnet werden.";
                            MessageBox.Show(str0, str1, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    //
                    if (mcObj.targetName.Length > 0)
                    {
                        //
                        // ein Ergebnis soll in der Regristerliste eingetragen werden.
                        //
                        // - der gleiche Name darf nicht bei verschiedenen Typen schon verwendet werden.
                        // - Zuweisung muss gültig sein 'funktioniert'
                        //
                        MCVarious.MCReg mcReg = null;
                        if (mcObj.resultFct != null)
                        {
                            mcObj.resultFct.name = mcObj.targetName;
                            if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, mcObj.resultFct))
                            {
                                mcReg = MCVarious.placeMCFctInList(localScalarList, localMatList, localFctList, mcObj.resultFct);
                            }
                        }
                        else if (mcObj.resultScalar != null && nrOfErrors == 0)
                        {
                            mcObj.resultScalar.name = mcObj.targetName;
                            if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, mcObj.resultScalar))
                            {
                                mcReg = MCVarious.placeMCScalarInList(localScalarList, localMatList, localFctList, mcObj.resultScalar);
                            }
                        }
                        else if (mcObj.resultVector != null)
                        {
                            mcObj.resultVector.name = mcObj.targetName;
                            if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, mcObj.resultVector))
                            {
                                mcReg = MCVarious.placeMCMatInList(localScalarList, localMatList, localFctList, mcObj.resultVector);
                            }
                        }
                        // Storing a scalar can change the names offered for u, v, w, so those
                        // combos are rebuilt only when the scalar list changed.
                        if (mcReg?.scalarListChanged == true)
                        {
                            updateComboBox_uvw(comboBox_u);
                            updateComboBox_uvw(comboBox_v);
                            updateComboBox_uvw(comboBox_w);
                        }
                    }
                }
                else
                {
                    //
                    // nicht alle benötigten Berechnungen waren korrekt
                    //
                    mcObjForView = null;
                    if (mcObj.rc == VAVolumeIntegration.VAVolumeIntError.CANCELLED_BY_USER)
                    {
                        MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n" +
                                        "[rc=" + mcObj.rc.ToString() + "]", "Fehler aufgetreten!");
                    }
                    else if (mcObj.rc == VAVolumeIntegration.VAVolumeIntError.COORDSYS_SELECTION_ERROR)
                    {
                        string str0 = "Mit dieser Kombination der Koordinatensysteme lässt sich das ausgewählte Integral nicht berechnen! (siehe auch Hinweis in der Hilfe).";
                        //
                        MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n" +
                                        "[rc=" + mcObj.rc.ToString() + "]\r\n\n" + str0, "Fehler aufgetreten!");
                    }
                    else if (mcObj.rc == VAVolumeIntegration.VAVolumeIntError.COORDSYS_PARAMETER_NOSCALAR_ERROR)
                    {
                        string str0 = "Mindestens einer der Parameter 'x', 'y' oder 'z' des kartesischen Koordinatensytems ist nicht als Skalar eingetragen!";
                        //
                        MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n" +
                                        "[rc=" + mcObj.rc.ToString() + "]\r\n\n" + str0, "Fehler aufgetreten!");
                    }
                    else if (mcObj.rc == VAVolumeIntegration.VAVolumeIntError.VOLUME_INTEGRATION_COORDSYSDEF_ERROR)
                    {
                        string str0 = "Diese Definition des Koordinatensystems lässt eine Integration nicht zu! Mindestens eine Parameterdefinition ist eine Funktion von sich selbst!";
                        //
                        MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n" +
                                        "[rc=" + mcObj.rc.ToString() + "]\r\n\n" + str0, "Fehler aufgetreten!");
                    }
                    else if (mcObj.rc == VAVolumeIntegration.VAVolumeIntError.ERROR_IN_CALCULATION_OF_DV)
                    {
                        string str0 = "Fehler in der Berechnung des Volumenelements dV!";
                        //
                        MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n" +
                                        "[rc=" + mcObj.rc.ToString() + "]\r\n\n" + str0, "Fehler aufgetreten!");
                    }
                    else if (mcObj.rc == VAVolumeIntegration.VAVolumeIntError.ERROR_IN_NR_OF_NUMERIC_INTEGRATION)
                    {
                        string str0 = "Es soll eine gemischt numerisch und symbolische Integration durchgeführt werden!";
                        //
                        MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n" +
                                        "[rc=" + mcObj.rc.ToString() + "]\r\n\n" + str0, "Fehler aufgetreten!");
                    }
                    else if(mcObj.rc == VAVolumeIntegration.VAVolumeIntError.NO_ERROR && allIntegralsOk == false)
                    {
                        string str0 = "Fehler\r\n";
                        //
                        for(int i = 0; i < mcObj.rcIntegration.Length; i++)
                        {
                            str0 += "\t[" + mcObj.rcIntegration[i].ToString() + "]\r\n";
                        }
                        str0 += (mcObj.rcIntegration.Length > 1 ? "\r\nin den Komponenten " : "\r\nin ") + "der symbolischen Berechnung des bestimmten Integrals!";
                        //
                        MessageBox.Show("Berechnung kehrt mit Fehlercode zurück!\r\n\n" + str0, "Fehler aufgetreten!");
                    }
                    else if (mcObj.excStr.Length == 0)
                    {
                        MessageBox.Show("Berechnung [" + mcObj.vaIntegralType.ToString() + "] kehrt mit Fehlercode zurück!\r\n" +
                                        "[rc=" + mcObj.rc.ToString() + "]", "Fehler aufgetreten!");
                    }
                    else if (mcObj.rc != VAVolumeIntegration.VAVolumeIntError.EXCEPTION)
                    {
                        MessageBox.Show("Exception mit Fehler [rc=" + mcObj.rc.ToString() + "] aufgetreten!\r\n\n" + mcObj.excStr, "Fehler");
                    }
                    else
                    {
                        MessageBox.Show("Exception [rc=" + mcObj.rc.ToString() + "] aufgetreten!\r\n\n" + mcObj.excStr, "Fehler");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\n[" + ex.Message + "]", "Fehler");
            }
        }
        /// <summary>
        /// Runs on the worker Task and touches UI objects only through the final Dispatcher.Invoke.
        /// rc is set to NO_ERROR before the switch so that each calculation overwrites it with its
        /// own code.
        /// </summary>
        private void symbolicActionWorker(object obj_para)
        {
            MCSymbolicObjPassed mcObj = (MCSymbolicObjPassed)obj_para;
            //
            try
            {
                MCExpressionSimplify mcExprSimp = new MCExpressionSimplify(localScalarList, localMatList, localFctList);
                //
                //
                mcObj.rc = VAVolumeIntegration.VAVolumeIntError.NO_ERROR;
                switch (mcObj.vaIntegralType)
                {
                    case VAVolumeIntegration.VAIntegral_Type.OM_DV:
                        mcObj.rc = VAVolumeIntegration.calc_Int_OmdV(mcObj.Om, mcObj.V, mcObj.mcIntPara, out mcObj.resultScalar, mcExprSimp, out mcObj.rcIntegration);
                        break;
                    case VAVolumeIntegration.VAIntegral_Type.DV:
                        mcObj.rc = VAVolumeIntegration.calc_Int_dV(mcObj.V, mcObj.mcIntPara, out mcObj.resultScalar, mcExprSimp, out mcObj.rcIntegration);
                        break;
                    case VAVolumeIntegration.VAIntegral_Type.F_DV:
                        mcObj.rc = VAVolumeIntegration.calc_Int_FdV(mcObj.F, mcObj.V, mcObj.mcIntPara, out mcObj.resultVector, mcExprSimp, out mcObj.rcIntegration);
                        break;
                    case VAVolumeIntegration.VAIntegral_Type.A_DV:
                        mcObj.rc = VAVolumeIntegration.calc_Int_adV(mcObj.a, mcObj.V, mcObj.mcIntPara, out mcObj.resultVector, mcExprSimp, out mcObj.rcIntegration);
                        break;
                    case VAVolumeIntegration.VAIntegral_Type.UNDEF:
                    default:
                        mcObj.rc = VAVolumeIntegration.VAVolumeIntError.ERROR_UNDEFINED_METHOD;
                        break;
                }
                // A symbolic scalar result is also wrapped as a function built from its
                // high-precision string, so viewing and storing treat it as a function.
                if (mcObj.resultScalar?.isSymbolic() ?? false)
                {
                    mcObj.resultFct = new MCFct(string.Empty, mcObj.resultScalar.getStringValue(MCOptions.MCPrecision.HIGH));
                }
            }
            catch (Exception ex)
            {
                // A cancellation exception becomes CANCELLED_BY_USER and any other becomes
                // EXCEPTION; either way the result is still sent to the UI thread below, which
                // re-enables the dialog.
                mcObj.rc = MCTask.isOperationCanceledException(ex) ? VAVolumeIntegration.VAVolumeIntError.CANCELLED_BY_USER : VAVolumeIntegration.VAVolumeIntError.EXCEPTION;
                mcObj.excStr = ex.Message;
            }
            this.Dispatcher.Invoke(new showSymbolicActionWorkerResultDelegate(showSymbolicActionWorkerResult), mcObj);
        }
        /// <summary>
        /// Writes copies of the local lists into the caller's lists, so work can go on in the
        /// dialog without changing what was applied. The window stays open.
        /// </summary>
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    return;
                }
                //
                pOrgFctList.Clear();
                pOrgMatList.Clear();
                pOrgScalarList.Clear();
                pOrgVAList.Clear();
                foreach (MCFct lit in localFctList)
                {
                    pOrgFctList.Add(lit.getCopy());
                }
                foreach (MCMat lit in localMatList)
                {
                    pOrgMatList.Add(lit.getCopy());
                }
                foreach (MCScalar lit in localScalarList)
                {
                    pOrgScalarList.Add(lit.getCopy());
                }
                foreach (VAElement lit in localVAList)
                {
                    pOrgVAList.Add(lit.getCopy());
                }
                dialogDataChanged = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Drops all local changes and closes; what was applied earlier stays with the caller, and
        /// Window_Closing still reports it through DialogResult.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    return;
                }
                //
                localFctList.Clear();
                localMatList.Clear();
                localScalarList.Clear();
                localVAList.Clear();
                //
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Hands the local objects themselves, not copies, to the caller's lists, then empties the
        /// local lists so the window keeps no references to them.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (questionForCancellation() == true)
                {
                    return;
                }
                //
                pOrgFctList.Clear();
                pOrgMatList.Clear();
                pOrgScalarList.Clear();
                pOrgVAList.Clear();
                foreach (MCFct lit in localFctList)
                {
                    pOrgFctList.Add(lit);
                }
                foreach (MCMat lit in localMatList)
                {
                    pOrgMatList.Add(lit);
                }
                foreach (MCScalar lit in localScalarList)
                {
                    pOrgScalarList.Add(lit);
                }
                foreach (VAElement lit in localVAList)
                {
                    pOrgVAList.Add(lit);
                }
                localFctList.Clear();
                localMatList.Clear();
                localScalarList.Clear();
                localVAList.Clear();
                //
                DialogResult = true;
                //
                this.Close();
            }
            catch
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }
        /// <summary>
        /// F1 opens the help file at the volume-integral keyword; Escape behaves like the Cancel
        /// button.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Volumenintegrale");
            }
            else if (e.Key == Key.Escape)
            {
                this.buttonCancel_Click(sender, null);
            }
        }
        /// <summary>
        /// Blocks closing while the user chooses to keep a running computation, and reports earlier
        /// Apply clicks to the caller through DialogResult.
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
                //
                if (dialogDataChanged)
                {
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
        }
    }
}
