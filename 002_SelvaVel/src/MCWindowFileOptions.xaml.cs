/*
 * Backs a WPF settings dialog that edits an MCOptions object in place. The constructor keeps a
 * reference to the caller's options and a copy of them, fills every control through fillData, and
 * shows one stack panel per topic picked in listBoxTopics. On Apply or OK, applyData reads all
 * controls into a fresh MCOptions through getDataItem, which throws one exception listing every
 * entry it cannot parse. validationCheck then tests ranges and reports all violations in one
 * message box, and only if both steps pass are the values copied into the caller's object. On
 * closing, DialogResult tells whether the caller's options now differ from the copy.
 */
using SelvaVel.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace SelvaVel
{
    /// <summary>
    /// Interaction logic for MCWindowFileOptions.xaml
    /// </summary>
    public partial class MCWindowFileOptions : System.Windows.Window
    {
        /// <summary>
        /// The caller's options object, edited in place. applyData copies accepted values into it
        /// with copyTo, so the caller sees the changes through its own reference and no return
        /// value is needed. The constructor also reads cultureProvider from it, so a null argument
        /// would fail there.
        /// </summary>
        private MCOptions pOrgOptions = null;
        /// <summary>
        /// Snapshot taken in the constructor before any control can change pOrgOptions. It is read
        /// again only in Window_Closing, which compares it with pOrgOptions. A change stored with
        /// Apply and then followed by Cancel therefore still yields DialogResult true.
        /// </summary>
        private MCOptions pInitialOrgOptionsCopy = null;
        /// <summary>
        /// Text for the infinite limit of products and sums: the sign concatenated with the current
        /// culture's string for positive infinity. It replaces the placeholder "+-Unendlich" in
        /// four group box headers per section, and it is embedded in the product and sum error
        /// messages of getDataItem and validationCheck.
        /// </summary>
        private static string Const_pmInfinity = "±" + Double.PositiveInfinity;
        /// <summary>
        /// Format provider taken from the caller's options. validationCheck passes it to
        /// Convert.ToInt32 when it reads the digit-only precision strings.
        /// </summary>
        private System.IFormatProvider cultureProvider = null;
        /// <summary>
        /// Topic panels indexed like the entries of listBoxTopics: selection index i shows
        /// stackPanelArray[i]. The order in which the constructor fills the array must therefore
        /// match the order of the list box entries.
        /// </summary>
        private System.Windows.Controls.StackPanel[] stackPanelArray = null;
        /// <summary>
        /// Index of the panel that is currently visible. listBoxTopics_SelectionChanged hides the
        /// panel at this index before it shows the new one, so the value must always name the panel
        /// that is actually on screen.
        /// </summary>
        private int memSelection = 0;

        public MCWindowFileOptions(MCOptions pOpts)
        {
            // Must run first: it creates the named controls that every later line refers to,
            // including the panels collected into stackPanelArray.
            InitializeComponent();
            // Window icon taken from an image packaged with the application and addressed by a
            // pack URI.
            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
            // Only the reference is stored. Every later change reaches the caller's object through
            // applyData.
            pOrgOptions = pOpts;
            cultureProvider = pOrgOptions.cultureProvider;
            // Taken before any edit, so it holds exactly the values the dialog opened with.
            pInitialOrgOptionsCopy = pOrgOptions.getCopy();
            // Thirteen panels. Their position here is the topic index used by listBoxTopics, so a
            // new topic needs its panel inserted at the index of its list entry, or the wrong
            // panel would appear.
            stackPanelArray = new System.Windows.Controls.StackPanel[] { stackPanelAnzUndDar, stackPanelZeroTolForMatSin, 
                stackPanelNumAdHocAlgs, stackPanelParamsSymAndNumCalcs, stackPanelParamsIterSolutions, stackPanelParamsEigenvalues,
                stackPanelParamsZeroDetection, stackPanelParamsForProducts, stackPanelParamsForSums, stackPanelNumDiff, stackPanelNumIntegration,
                stackPanelFileLoading, stackPanelDiverses };
            // first hide all stackpanels
            memSelection = 0;
            // Hides every panel so that exactly one, the one at memSelection, becomes visible at
            // the end of the constructor.
            for(int i = 0; i < stackPanelArray.Length; i++)
            {
                stackPanelArray[i].Visibility = System.Windows.Visibility.Hidden;
            }
            // Fills the controls from the caller's current values. At this point they equal the
            // snapshot, so either object would give the same result.
            fillData(pOrgOptions);
            // fillData sets these check boxes, but the controls that depend on them are enabled or
            // disabled only in checkBoxes_Checked. That method is therefore called once per check
            // box, with the box as sender, so the dialog opens in a consistent state. The null
            // event argument is never read there.
            checkBoxes_Checked(checkBox_productExpandIfInfinity, null);
            checkBoxes_Checked(checkBox_productExpandIfLimited, null);
            checkBoxes_Checked(checkBox_sumExpandIfInfinity, null);
            checkBoxes_Checked(checkBox_sumExpandIfLimited, null);
            checkBoxes_Checked(checkBox_ggTActive, null);
            // memSelection is 0 here, so the first topic is shown. Setting SelectedIndex
            // afterwards can raise listBoxTopics_SelectionChanged, which finds the index equal to
            // memSelection and leaves the panels unchanged.
            stackPanelArray[memSelection].Visibility = System.Windows.Visibility.Visible;
            listBoxTopics.SelectedIndex = memSelection;
        }

        /**
         * \brief fill the gui-elements from the given MCOptions data
         */
        private void fillData(MCOptions mcOpt)
        {
            // A null argument loads the values of a freshly constructed MCOptions.
            // buttonDefault_Click uses this to reset every control to the defaults without
            // touching pOrgOptions.
            if (mcOpt == null)
            {
                mcOpt = new MCOptions();
            }
            // Reference object for the defaults. Each setting is compared with it to choose
            // between the default radio button and the user-defined one, and its values are
            // written into the labels of the default radio buttons.
            MCOptions mcOptDefault = new MCOptions();
            // stackPanelAnzUndDar
            radioButton_PrecisionG8.Content = "8 Gleitkommastellen (default)";
            // This is the pattern for most settings below. A value equal to the default checks the
            // default radio button. Any other value checks the user-defined button and writes the
            // value into its text box. When the default wins, the text box is not cleared and
            // keeps the text it had, for example an earlier entry after the Default button was
            // pressed.
            if (String.Compare(mcOpt.precisionDisplayNr, mcOptDefault.precisionDisplayNr) == 0)
            {
                radioButton_PrecisionG8.IsChecked = true;
            }
            else
            {
                // The raw string is shown unchanged. getDataItem strips it back to digits when it
                // reads it again.
                radioButton_PrecisionUserDef.IsChecked = true;
                textBox_PrecisionUserDef.Text = mcOpt.precisionDisplayNr;
            }
            radioButton_ComplexPrecisionG4.Content = "4 Gleitkommastellen (default)";
            if (String.Compare(mcOpt.precisionDisplayNrComplex, mcOptDefault.precisionDisplayNrComplex) == 0)
            {
                radioButton_ComplexPrecisionG4.IsChecked = true;
            }
            else
            {
                radioButton_ComplexPrecisionUserDef.IsChecked = true;
                textBox_ComplexPrecisionUserDef.Text = mcOpt.precisionDisplayNrComplex;
            }
            // Only POLAR checks the polar button; every other format value shows as cartesian.
            // getDataItem writes back only POLAR or CARTESIAN, so any other stored format is
            // replaced by CARTESIAN when the dialog applies.
            if (mcOpt.mcComplexFormat == MCScalar.MCScalarComplexFormat.POLAR)
            {
                radioButton_complexFormat_polar.IsChecked = true;
            }
            else
            {
                radioButton_complexFormat_kart.IsChecked = true;
            }
            // stackPanelZeroTolForMatSin
            radioButton_toleranceInvDefault.Content = MCExpression.getValueString(mcOptDefault.toleranceForInverseCalculation, null) + " (default)";
            // Exact double comparison, so any difference from the default, however small, selects
            // the user-defined radio button and fills the text box.
            if (mcOpt.toleranceForInverseCalculation == mcOptDefault.toleranceForInverseCalculation)
            {
                radioButton_toleranceInvDefault.IsChecked = true;
            }
            else
            {
                radioButton_toleranceInvUserDef.IsChecked = true;
                textBox_toleranceInvUserDef.Text = MCExpression.getValueString(mcOpt.toleranceForInverseCalculation, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            // The solver tolerance follows the same default-or-user pattern as the inverse
            // tolerance above, with its own pair of radio buttons and its own text box.
            radioButton_toleranceSolverDefault.Content = MCExpression.getValueString(mcOptDefault.toleranceForSolver, null) + " (default)";
            if (mcOpt.toleranceForSolver == mcOptDefault.toleranceForSolver)
            {
                radioButton_toleranceSolverDefault.IsChecked = true;
            }
            else
            {
                radioButton_toleranceSolverUserDef.IsChecked = true;
                textBox_toleranceSolverUserDef.Text = MCExpression.getValueString(mcOpt.toleranceForSolver, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            // The determinant tolerance, the third of the matrix tolerances on this panel, is
            // handled the same way.
            radioButton_toleranceDetDefault.Content = MCExpression.getValueString(mcOptDefault.toleranceForDeterminant, null) + " (default)";
            if (mcOpt.toleranceForDeterminant == mcOptDefault.toleranceForDeterminant)
            {
                radioButton_toleranceDetDefault.IsChecked = true;
            }
            else
            {
                radioButton_toleranceDetUserDef.IsChecked = true;
                textBox_toleranceDetUserDef.Text = MCExpression.getValueString(mcOpt.toleranceForDeterminant, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            // stackPanelNumAdHocAlgs
            switch (mcOpt.algInverse)
            {
                // The inverse algorithm has four radio buttons. A stored value outside them, such
                // as SOLVE_TYPE_GP, SOLVE_TYPE_LR or SOLVE_TYPE_INVERSE, falls to the default
                // branch and shows as GJP. Applying the dialog then stores GJP.
                case MCMat.MCMatSolveAlg.SOLVE_TYPE_G:
                    radioButton_CalcInv_G.IsChecked = true;
                    break;
                case MCMat.MCMatSolveAlg.SOLVE_TYPE_GJ:
                    radioButton_CalcInv_GJ.IsChecked = true;
                    break;
                case MCMat.MCMatSolveAlg.SOLVE_TYPE_GJP:
                    radioButton_CalcInv_GJP.IsChecked = true;
                    break;
                case MCMat.MCMatSolveAlg.SOLVE_TYPE_DET:
                    radioButton_CalcInv_Det.IsChecked = true;
                    break;
                default:
                    radioButton_CalcInv_GJP.IsChecked = true;
                    break;
            }
            switch (mcOpt.algSolver)
            {
                // The solver has seven radio buttons, one per handled enum value. Any other value
                // shows as GJP and is stored as GJP on apply.
                case MCMat.MCMatSolveAlg.SOLVE_TYPE_G:
                    radioButton_Solver_G.IsChecked = true;
                    break;
                case MCMat.MCMatSolveAlg.SOLVE_TYPE_GJ:
                    radioButton_Solver_GJ.IsChecked = true;
                    break;
                case MCMat.MCMatSolveAlg.SOLVE_TYPE_GP:
                    radioButton_Solver_GP.IsChecked = true;
                    break;
                case MCMat.MCMatSolveAlg.SOLVE_TYPE_GJP:
                    radioButton_Solver_GJP.IsChecked = true;
                    break;
                case MCMat.MCMatSolveAlg.SOLVE_TYPE_INVERSE:
                    radioButton_Solver_Inv.IsChecked = true;
                    break;
                case MCMat.MCMatSolveAlg.SOLVE_TYPE_DET:
                    radioButton_Solver_Det.IsChecked = true;
                    break;
                case MCMat.MCMatSolveAlg.SOLVE_TYPE_LR:
                    radioButton_Solver_LR.IsChecked = true;
                    break;
                default:
                    radioButton_Solver_GJP.IsChecked = true;
                    break;
            }
            // stackPanelParamsSymAndNumCalcs
            radioButton_toleranceSymbolicDefault.Content = MCExpression.getValueString(mcOptDefault.toleranceForSymbolic, null) + " (default)";
            // The symbolic tolerance uses the same double comparison against mcOptDefault as the
            // matrix tolerances.
            if (mcOpt.toleranceForSymbolic == mcOptDefault.toleranceForSymbolic)
            {
                radioButton_toleranceSymbolicDefault.IsChecked = true;
            }
            else
            {
                radioButton_toleranceSymUserDef.IsChecked = true;
                textBox_toleranceSymUserDef.Text = MCExpression.getValueString(mcOpt.toleranceForSymbolic, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            // Unlike the other settings, the high internal precision is compared with the literal
            // string "16", and the complex one below with "8", instead of with mcOptDefault. Their
            // default labels are fixed texts as well, so they do not follow changes to the
            // MCOptions defaults.
            radioButton_SymbolicPrecisionG8.Content = "16 Gleitkommastellen (default)";
            if (String.Compare(mcOpt.precisionHighInternalCalcNr, "16") == 0)
            {
                radioButton_SymbolicPrecisionG8.IsChecked = true;
            }
            else
            {
                radioButton_SymbolicPrecisionUserDef.IsChecked = true;
                textBox_SymbolicPrecisionUserDef.Text = mcOpt.precisionHighInternalCalcNr;
            }
            radioButton_ComplexSymbolicPrecisionG4.Content = "8 Gleitkommastellen (default)";
            // A stored string that differs only in form, for example "08", does not equal "8", so
            // it shows as a user-defined value.
            if (String.Compare(mcOpt.precisionHighInternalCalcNrComplex, "8") == 0)
            {
                radioButton_ComplexSymbolicPrecisionG4.IsChecked = true;
            }
            else
            {
                radioButton_ComplexSymbolicPrecisionUserDef.IsChecked = true;
                textBox_ComplexSymbolicPrecisionUserDef.Text = mcOpt.precisionHighInternalCalcNrComplex;
            }
            // stackPanelParamsIterSolutions
            radioButton_iterativeSteps.Content = "maximal " + mcOptDefault.iterativeSteps.ToString() + " Schritte (default)";
            if (mcOpt.iterativeSteps == mcOptDefault.iterativeSteps)
            {
                radioButton_iterativeSteps.IsChecked = true;
            }
            else
            {
                radioButton_iterativeStepsUserDef.IsChecked = true;
                textBox_iterativeStepsUserDef.Text = mcOpt.iterativeSteps.ToString();
            }
            // The percentage label shows the default delta followed by a percent sign. The text
            // box receives only the number, formatted with the default display precision.
            radioButton_iterativeDelta.Content = MCExpression.getValueString(mcOptDefault.iterativeDeltaPercentage, null) + " % zwischen zwei Schritten (default)";
            if (mcOpt.iterativeDeltaPercentage == mcOptDefault.iterativeDeltaPercentage)
            {
                radioButton_iterativeDelta.IsChecked = true;
            }
            else
            {
                radioButton_iterativeDeltaUserDef.IsChecked = true;
                textBox_iterativeDeltaUserDef.Text = MCExpression.getValueString(mcOpt.iterativeDeltaPercentage, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            // The default radio button shows the default factor after the ω prefix. The
            // user-defined button gets only the prefix, and the number itself goes into the text
            // box next to it.
            radioButton_relaxationFactor.Content = "ω = " + MCExpression.getValueString(mcOptDefault.iterativeRelaxationFactor,null) + " (entspricht dem Gauss-Seidel-Verfahren) (default)";
            radioButton_relaxationFactorUserDef.Content = "ω = ";
            if (mcOpt.iterativeRelaxationFactor == mcOptDefault.iterativeRelaxationFactor)
            {
                radioButton_relaxationFactor.IsChecked = true;
            }
            else
            {
                radioButton_relaxationFactorUserDef.IsChecked = true;
                textBox_relaxationFactorUserDef.Text = MCExpression.getValueString(mcOpt.iterativeRelaxationFactor, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            // stackPanelParamsEigenvalues
            radioButton_toleranceQREigenvaluesDefault.Content = MCExpression.getValueString(mcOptDefault.toleranceForQREigenvalues, null) + " (default)";
            // Eight eigenvalue settings follow, each with the default-or-user pattern. Tolerances
            // and percentages go through getValueString, and the two step counts go through
            // ToString.
            if (mcOpt.toleranceForQREigenvalues == mcOptDefault.toleranceForQREigenvalues)
            {
                radioButton_toleranceQREigenvaluesDefault.IsChecked = true;
            }
            else
            {
                radioButton_toleranceQREigenvaluesUserDef.IsChecked = true;
                textBox_toleranceQREigenvaluesUserDef.Text = MCExpression.getValueString(mcOpt.toleranceForQREigenvalues, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            radioButton_EigenvalueQRSteps.Content = "maximal " + mcOptDefault.qrSteps + " Schritte (default)";
            // The QR step count is compared as an integer. The default label concatenates the
            // number directly into the text.
            if (mcOpt.qrSteps == mcOptDefault.qrSteps)
            {
                radioButton_EigenvalueQRSteps.IsChecked = true;
            }
            else
            {
                radioButton_EigenvalueQRStepsUserDef.IsChecked = true;
                textBox_EigenvalueQRStepsUserDef.Text = mcOpt.qrSteps.ToString();
            }
            radioButton_QRDelta.Content = MCExpression.getValueString(mcOptDefault.qrDeltaPercentage, null) + " % zwischen zwei Schritten (default)";
            if (mcOpt.qrDeltaPercentage == mcOptDefault.qrDeltaPercentage)
            {
                radioButton_QRDelta.IsChecked = true;
            }
            else
            {
                radioButton_QRDeltaUserDef.IsChecked = true;
                textBox_QRDeltaUserDef.Text = MCExpression.getValueString(mcOpt.qrDeltaPercentage, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            // This tolerance belongs to the polynomial-root method for eigenvalues, kept apart
            // from the QR tolerance above.
            radioButton_tolerancePolNullEigenvaluesDefault.Content = MCExpression.getValueString(mcOptDefault.toleranceForPolynomEvs, null) + " (default)";
            if (mcOpt.toleranceForPolynomEvs == mcOptDefault.toleranceForPolynomEvs)
            {
                radioButton_tolerancePolNullEigenvaluesDefault.IsChecked = true;
            }
            else
            {
                radioButton_tolerancePolNullEigenvaluesUserDef.IsChecked = true;
                textBox_tolerancePolNullEigenvaluesUserDef.Text = MCExpression.getValueString(mcOpt.toleranceForPolynomEvs, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            radioButton_EigenvaluePolNullSteps.Content = "maximal " + mcOptDefault.maxPolynomEvsSteps + " Schritte (default)";
            if (mcOpt.maxPolynomEvsSteps == mcOptDefault.maxPolynomEvsSteps)
            {
                radioButton_EigenvaluePolNullSteps.IsChecked = true;
            }
            else
            {
                radioButton_EigenvaluePolNullStepsUserDef.IsChecked = true;
                textBox_EigenvaluePolNullStepsUserDef.Text = mcOpt.maxPolynomEvsSteps.ToString();
            }
            // The integer tolerance for eigenvalues and the following difference percentage are
            // plain doubles, compared exactly with their defaults.
            radioButton_eigenvaluesGanzzahlToleranceDefault.Content = MCExpression.getValueString(mcOptDefault.eigenvaluesGanzzahlTolerance, null) + " (default)";
            if (mcOpt.eigenvaluesGanzzahlTolerance == mcOptDefault.eigenvaluesGanzzahlTolerance)
            {
                radioButton_eigenvaluesGanzzahlToleranceDefault.IsChecked = true;
            }
            else
            {
                radioButton_eigenvaluesGanzzahlToleranceUserDef.IsChecked = true;
                textBox_eigenvaluesGanzzahlToleranceUserDef.Text = MCExpression.getValueString(mcOpt.eigenvaluesGanzzahlTolerance, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            radioButton_eigenvaluesDifferencePercentageDefault.Content = MCExpression.getValueString(mcOptDefault.eigenvaluesDifferencePercentage, null) + " (default)";
            if (mcOpt.eigenvaluesDifferencePercentage == mcOptDefault.eigenvaluesDifferencePercentage)
            {
                radioButton_eigenvaluesDifferencePercentageDefault.IsChecked = true;
            }
            else
            {
                radioButton_eigenvaluesDifferencePercentageUserDef.IsChecked = true;
                textBox_eigenvaluesDifferencePercentageUserDef.Text = MCExpression.getValueString(mcOpt.eigenvaluesDifferencePercentage, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            // The four eigenvector tolerances below use the same default-or-user pattern.
            radioButton_toleranceEigenvektorGJPDefault.Content = MCExpression.getValueString(mcOptDefault.toleranceForEigenvectorsGJP, null) + " (default)";
            if (mcOpt.toleranceForEigenvectorsGJP == mcOptDefault.toleranceForEigenvectorsGJP)
            {
                radioButton_toleranceEigenvektorGJPDefault.IsChecked = true;
            }
            else
            {
                radioButton_toleranceEigenvektorGJPUserDef.IsChecked = true;
                textBox_toleranceEigenvektorGJPUserDef.Text = MCExpression.getValueString(mcOpt.toleranceForEigenvectorsGJP, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            radioButton_toleranceEigenvektorPseudoInvDefault.Content = MCExpression.getValueString(mcOptDefault.toleranceForEigenvectorsPseudoInv, null) + " (default)";
            if (mcOpt.toleranceForEigenvectorsPseudoInv == mcOptDefault.toleranceForEigenvectorsPseudoInv)
            {
                radioButton_toleranceEigenvektorPseudoInvDefault.IsChecked = true;
            }
            else
            {
                radioButton_toleranceEigenvektorPseudoInvUserDef.IsChecked = true;
                textBox_toleranceEigenvektorPseudoInvUserDef.Text = MCExpression.getValueString(mcOpt.toleranceForEigenvectorsPseudoInv, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            radioButton_toleranceEigenvektorIsNullvectorDefault.Content = MCExpression.getValueString(mcOptDefault.toleranceForEigenvectorsIsNullvector, null) + " (default)";
            if (mcOpt.toleranceForEigenvectorsIsNullvector == mcOptDefault.toleranceForEigenvectorsIsNullvector)
            {
                radioButton_toleranceEigenvektorIsNullvectorDefault.IsChecked = true;
            }
            else
            {
                radioButton_toleranceEigenvektorIsNullvectorUserDef.IsChecked = true;
                textBox_toleranceEigenvektorIsNullvectorUserDef.Text = MCExpression.getValueString(mcOpt.toleranceForEigenvectorsIsNullvector, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            radioButton_toleranceEigenvektorLinearIndependenceDefault.Content = MCExpression.getValueString(mcOptDefault.toleranceForEigenvectorsLinearIndependence, null) + " (default)";
            if (mcOpt.toleranceForEigenvectorsLinearIndependence == mcOptDefault.toleranceForEigenvectorsLinearIndependence)
            {
                radioButton_toleranceEigenvektorLinearIndependenceDefault.IsChecked = true;
            }
            else
            {
                radioButton_toleranceEigenvektorLinearIndependenceUserDef.IsChecked = true;
                textBox_toleranceEigenvektorLinearIndependenceUserDef.Text = MCExpression.getValueString(mcOpt.toleranceForEigenvectorsLinearIndependence, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            // stackPanelParamsZeroDetection
            switch (mcOpt.numZeroDetectionMethod)
            {
                // Six zero-detection methods have their own radio buttons. Any other value shows
                // as Newton and is stored as Newton on apply.
                case MCZeroDetection.MCDetectionMethod.INTERVALL:
                    radioButton_numZeroDetectionMethod_Intervall.IsChecked = true;
                    break;
                case MCZeroDetection.MCDetectionMethod.REGULA_FALSI:
                    radioButton_numZeroDetectionMethod_RegulaFalsi.IsChecked = true;
                    break;
                case MCZeroDetection.MCDetectionMethod.SECANT:
                    radioButton_numZeroDetectionMethod_Sekanten.IsChecked = true;
                    break;
                case MCZeroDetection.MCDetectionMethod.NEWTON:
                    radioButton_numZeroDetectionMethod_Newton.IsChecked = true;
                    break;
                case MCZeroDetection.MCDetectionMethod.BAIRSTOW:
                    radioButton_numZeroDetectionMethod_Bairstow.IsChecked = true;
                    break;
                case MCZeroDetection.MCDetectionMethod.BAIRSTOW_ALL:
                    radioButton_numZeroDetectionMethod_BairstowAll.IsChecked = true;
                    break;
                default:
                    radioButton_numZeroDetectionMethod_Newton.IsChecked = true;
                    break;
            }
            radioButton_numZeroDetectionSteps.Content = "maximal " + mcOptDefault.numZeroDetectionMaxSteps + " Schritte (default)";
            // The zero-detection step count is an integer shown with ToString. Its delta and
            // function tolerance below are doubles.
            if (mcOpt.numZeroDetectionMaxSteps == mcOptDefault.numZeroDetectionMaxSteps)
            {
                radioButton_numZeroDetectionSteps.IsChecked = true;
            }
            else
            {
                radioButton_numZeroDetectionStepsUserDef.IsChecked = true;
                textBox_numZeroDetectionStepsUserDef.Text = mcOpt.numZeroDetectionMaxSteps.ToString();
            }
            radioButton_numZeroDetectionDelta.Content = MCExpression.getValueString(mcOptDefault.numZeroDetectionDeltaPercentage, null) + " % zwischen zwei Schritten (default)";
            if (mcOpt.numZeroDetectionDeltaPercentage == mcOptDefault.numZeroDetectionDeltaPercentage)
            {
                radioButton_numZeroDetectionDelta.IsChecked = true;
            }
            else
            {
                radioButton_numZeroDetectionDeltaUserDef.IsChecked = true;
                textBox_numZeroDetectionDeltaUserDef.Text = MCExpression.getValueString(mcOpt.numZeroDetectionDeltaPercentage, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            radioButton_numZeroDetectionFxToleranceDefault.Content = MCExpression.getValueString(mcOptDefault.numZeroDetectionTolerance, null) + " (default)";
            if (mcOpt.numZeroDetectionTolerance == mcOptDefault.numZeroDetectionTolerance)
            {
                radioButton_numZeroDetectionFxToleranceDefault.IsChecked = true;
            }
            else
            {
                radioButton_numZeroDetectionFxToleranceUserDef.IsChecked = true;
                textBox_numZeroDetectionFxToleranceUserDef.Text = MCExpression.getValueString(mcOpt.numZeroDetectionTolerance, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            // stackPanelParamsForProducts
            groupBox_productEvalMaxStepsIfInfinity.Header = ((String)groupBox_productEvalMaxStepsIfInfinity.Header).Replace("+-Unendlich", Const_pmInfinity);
            // The default label is built by concatenating the default integer with the text.
            radioButton_productEvalMaxStepsIfInfinityDefault.Content = mcOptDefault.productNumericMaxStepsIfInfinity + " Schritte berechnen (default)";
            if (mcOpt.productNumericMaxStepsIfInfinity == mcOptDefault.productNumericMaxStepsIfInfinity)
            {
                radioButton_productEvalMaxStepsIfInfinityDefault.IsChecked = true;
            }
            else
            {
                radioButton_productEvalMaxStepsIfInfinityUserDef.IsChecked = true;
                textBox_productEvalMaxStepsIfInfinityUserDef.Text = mcOpt.productNumericMaxStepsIfInfinity.ToString();
            }
            // Replaces the placeholder in the header text that the XAML supplies. The cast
            // requires the header to be a string. On a second call, for example from the Default
            // button, the placeholder is already gone and Replace changes nothing.
            groupBox_productEvalMaxStepsIfLimited.Header = ((String)groupBox_productEvalMaxStepsIfLimited.Header).Replace("+-Unendlich", Const_pmInfinity);
            radioButton_productEvalMaxStepsIfLimitedDefault.Content = "bis zu " + mcOptDefault.productNumericMaxStepsIfLimited + " Schritte berechnen (default)";
            if (mcOpt.productNumericMaxStepsIfLimited == mcOptDefault.productNumericMaxStepsIfLimited)
            {
                radioButton_productEvalMaxStepsIfLimitedDefault.IsChecked = true;
            }
            else
            {
                radioButton_productEvalMaxStepsIfLimitedUserDef.IsChecked = true;
                textBox_productEvalMaxStepsIfLimitedUserDef.Text = mcOpt.productNumericMaxStepsIfLimited.ToString();
            }
            groupBox_productExpandMaxStepsIfInfinity.Header = ((String)groupBox_productExpandMaxStepsIfInfinity.Header).Replace("+-Unendlich", Const_pmInfinity);
            // This assignment alone does not change the enabled state of the step controls below.
            // That is done in checkBoxes_Checked, which the constructor calls after fillData.
            checkBox_productExpandIfInfinity.IsChecked = mcOpt.productExpandIfInfinity;
            radioButton_productExpandMaxStepsIfInfinityDefault.Content = mcOptDefault.productExpandNrOfStepsIfInfinity + " Schritte entpacken (default)";
            // The step count is shown even while expansion is switched off, so a user value is not
            // lost when the box is unchecked.
            if (mcOpt.productExpandNrOfStepsIfInfinity == mcOptDefault.productExpandNrOfStepsIfInfinity)
            {
                radioButton_productExpandMaxStepsIfInfinityDefault.IsChecked = true;
            }
            else
            {
                radioButton_productExpandMaxStepsIfInfinityUserDef.IsChecked = true;
                textBox_productExpandMaxStepsIfInfinityUserDef.Text = mcOpt.productExpandNrOfStepsIfInfinity.ToString();
            }
            groupBox_productExpandMaxStepsIfLimited.Header = ((String)groupBox_productExpandMaxStepsIfLimited.Header).Replace("+-Unendlich", Const_pmInfinity);
            checkBox_productExpandIfLimited.IsChecked = mcOpt.productExpandIfLimited;
            radioButton_productExpandMaxStepsIfLimitedDefault.Content = "bis zu " + mcOptDefault.productExpandNrOfStepsThreshold + " Schritte entpacken (default)";
            if (mcOpt.productExpandNrOfStepsThreshold == mcOptDefault.productExpandNrOfStepsThreshold)
            {
                radioButton_productExpandMaxStepsIfLimitedDefault.IsChecked = true;
            }
            else
            {
                radioButton_productExpandMaxStepsIfLimitedUserDef.IsChecked = true;
                textBox_productExpandMaxStepsIfLimitedUserDef.Text = mcOpt.productExpandNrOfStepsThreshold.ToString();
            }
            // stackPanelParamsForSums
            groupBox_sumEvalMaxStepsIfInfinity.Header = ((String)groupBox_sumEvalMaxStepsIfInfinity.Header).Replace("+-Unendlich", Const_pmInfinity);
            // The sum settings repeat the product settings field for field: two numeric step
            // limits, then two expansion flags, each with its own step count.
            radioButton_sumEvalMaxStepsIfInfinityDefault.Content = mcOptDefault.sumNumericMaxStepsIfInfinity + " Schritte berechnen (default)";
            if (mcOpt.sumNumericMaxStepsIfInfinity == mcOptDefault.sumNumericMaxStepsIfInfinity)
            {
                radioButton_sumEvalMaxStepsIfInfinityDefault.IsChecked = true;
            }
            else
            {
                radioButton_sumEvalMaxStepsIfInfinityUserDef.IsChecked = true;
                textBox_sumEvalMaxStepsIfInfinityUserDef.Text = mcOpt.sumNumericMaxStepsIfInfinity.ToString();
            }
            groupBox_sumEvalMaxStepsIfLimited.Header = ((String)groupBox_sumEvalMaxStepsIfLimited.Header).Replace("+-Unendlich", Const_pmInfinity);
            radioButton_sumEvalMaxStepsIfLimitedDefault.Content = "bis zu " + mcOptDefault.sumNumericMaxStepsIfLimited + " Schritte berechnen (default)";
            if (mcOpt.sumNumericMaxStepsIfLimited == mcOptDefault.sumNumericMaxStepsIfLimited)
            {
                radioButton_sumEvalMaxStepsIfLimitedDefault.IsChecked = true;
            }
            else
            {
                radioButton_sumEvalMaxStepsIfLimitedUserDef.IsChecked = true;
                textBox_sumEvalMaxStepsIfLimitedUserDef.Text = mcOpt.sumNumericMaxStepsIfLimited.ToString();
            }
            groupBox_sumExpandMaxStepsIfInfinity.Header = ((String)groupBox_sumExpandMaxStepsIfInfinity.Header).Replace("+-Unendlich", Const_pmInfinity);
            // As for products, setting the check box here does not by itself enable or disable the
            // sum expansion controls.
            checkBox_sumExpandIfInfinity.IsChecked = mcOpt.sumExpandIfInfinity;
            radioButton_sumExpandMaxStepsIfInfinityDefault.Content = mcOptDefault.sumExpandNrOfStepsIfInfinity.ToString() + " Schritte entpacken (default)";
            if (mcOpt.sumExpandNrOfStepsIfInfinity == mcOptDefault.sumExpandNrOfStepsIfInfinity)
            {
                radioButton_sumExpandMaxStepsIfInfinityDefault.IsChecked = true;
            }
            else
            {
                radioButton_sumExpandMaxStepsIfInfinityUserDef.IsChecked = true;
                textBox_sumExpandMaxStepsIfInfinityUserDef.Text = mcOpt.sumExpandNrOfStepsIfInfinity.ToString();
            }
            groupBox_sumExpandMaxStepsIfLimited.Header = ((String)groupBox_sumExpandMaxStepsIfLimited.Header).Replace("+-Unendlich", Const_pmInfinity);
            checkBox_sumExpandIfLimited.IsChecked = mcOpt.sumExpandIfLimited;
            radioButton_sumExpandMaxStepsIfLimitedDefault.Content = "bis zu " + mcOptDefault.sumExpandNrOfStepsThreshold + " Schritte entpacken (default)";
            if (mcOpt.sumExpandNrOfStepsThreshold == mcOptDefault.sumExpandNrOfStepsThreshold)
            {
                radioButton_sumExpandMaxStepsIfLimitedDefault.IsChecked = true;
            }
            else
            {
                radioButton_sumExpandMaxStepsIfLimitedUserDef.IsChecked = true;
                textBox_sumExpandMaxStepsIfLimitedUserDef.Text = mcOpt.sumExpandNrOfStepsThreshold.ToString();
            }
            // stackPanelNumDiff
            radioButton_numDiffParameterHK.Content = "Parameter h und k = " + MCExpression.getValueString(mcOptDefault.numericDiff_h_value, null) + "  (default)";
            // h and k count as default only if both equal their defaults. The text box shows only
            // h, and getDataItem writes that one value into both h and k. After a user value is
            // applied, k therefore always equals h.
            if ((mcOpt.numericDiff_h_value == mcOptDefault.numericDiff_h_value) &&
                (mcOpt.numericDiff_k_value == mcOptDefault.numericDiff_k_value))
            {
                radioButton_numDiffParameterHK.IsChecked = true;
            }
            else
            {
                radioButton_numDiffParameterHK_UserDef.IsChecked = true;
                textBox_numDiffParameterHK_UserDef.Text = MCExpression.getValueString(mcOpt.numericDiff_h_value, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            // Only ALLWAYS_SYMBOLIC checks the symbolic radio button; every other decision value
            // shows as numeric.
            if (mcOpt.numericDiff_applyNumericIn_eval == MCOptions.MCNumericDecision.ALLWAYS_SYMBOLIC)
            {
                radioButton_numDiffapplySymDiff.IsChecked = true;
            }
            else
            {
                radioButton_numDiffapplyNumDiff.IsChecked = true;
            }
            // stackPanelNumIntegration
            switch (mcOpt.numericIntegrationMethod)
            {
                // Seven integration methods have their own radio buttons. Any other value,
                // including Method_undefined, shows as Romberg.
                case MCIntegrationParameters.MCIntegrationMethod.Rechteck_linksseitig:
                    radioButton_CalcIntegral_RechteckLinks.IsChecked = true;
                    break;
                case MCIntegrationParameters.MCIntegrationMethod.Rechteck_rechtsseitig:
                    radioButton_CalcIntegral_RechteckRechts.IsChecked = true;
                    break;
                case MCIntegrationParameters.MCIntegrationMethod.Trapez:
                    radioButton_CalcIntegral_Trapez.IsChecked = true;
                    break;
                case MCIntegrationParameters.MCIntegrationMethod.Mittelpunkt:
                    radioButton_CalcIntegral_Mittelpunkt.IsChecked = true;
                    break;
                case MCIntegrationParameters.MCIntegrationMethod.Simpson:
                    radioButton_CalcIntegral_Simpson.IsChecked = true;
                    break;
                case MCIntegrationParameters.MCIntegrationMethod.Romberg:
                    radioButton_CalcIntegral_Romberg.IsChecked = true;
                    break;
                case MCIntegrationParameters.MCIntegrationMethod.Adaptive:
                    radioButton_CalcIntegral_Adaptive.IsChecked = true;
                    break;
                default:
                    radioButton_CalcIntegral_Romberg.IsChecked = true;
                    break;
            }
            radioButton_IntegrationIntervalNDefault.Content = mcOptDefault.numericIntegrationIntervals.ToString() + " (default)";
            // The interval count shown here may later be adjusted by alterIntervalsToCorrectValue
            // when the dialog applies.
            if (mcOpt.numericIntegrationIntervals == mcOptDefault.numericIntegrationIntervals)
            {
                radioButton_IntegrationIntervalNDefault.IsChecked = true;
            }
            else
            {
                radioButton_IntegrationIntervalNUserDef.IsChecked = true;
                textBox_IntegrationIntervalNUserDef.Text = mcOpt.numericIntegrationIntervals.ToString();
            }
            radioButton_numIntPrecision.Content = MCExpression.getValueString(mcOptDefault.numericIntegrationPrecision, null) + " % des Integralwerts (default)";
            if (mcOpt.numericIntegrationPrecision == mcOptDefault.numericIntegrationPrecision)
            {
                radioButton_numIntPrecision.IsChecked = true;
            }
            else
            {
                radioButton_numIntPrecisionUserDef.IsChecked = true;
                textBox_numIntPrecisionUserDef.Text = MCExpression.getValueString(mcOpt.numericIntegrationPrecision, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            // The adaptive maximum depth is an integer and is compared and shown like the step
            // counts.
            radioButton_numIntMaxDepth.Content = mcOptDefault.numericIntegration_adaptiveMaxDepth.ToString() + " als maximale Berechnungstiefe (default)";
            if (mcOpt.numericIntegration_adaptiveMaxDepth == mcOptDefault.numericIntegration_adaptiveMaxDepth)
            {
                radioButton_numIntMaxDepth.IsChecked = true;
            }
            else
            {
                radioButton_numIntMaxDepthUserDef.IsChecked = true;
                textBox_numIntMaxDepthUserDef.Text = mcOpt.numericIntegration_adaptiveMaxDepth.ToString();
            }
            // stackPanelFileLoading
            if(mcOpt.replaceElementsAtLoad) {
                // True shows as replace and false as keep, so one of the two buttons is always
                // checked.
                radioButton_replace.IsChecked = true;
            } else {
                radioButton_keep.IsChecked = true;
            }
            // stackPanelDiverses
            radioButton_equationMinPrecisionForReducingDefault.Content = MCExpression.getValueString(mcOptDefault.equationMinPrecisionForReducing, null) + " (default)";
            if (mcOpt.equationMinPrecisionForReducing == mcOptDefault.equationMinPrecisionForReducing)
            {
                radioButton_equationMinPrecisionForReducingDefault.IsChecked = true;
            }
            else
            {
                radioButton_equationMinPrecisionForReducingUserDef.IsChecked = true;
                textBox_equationMinPrecisionForReducingUserDef.Text = MCExpression.getValueString(mcOpt.equationMinPrecisionForReducing, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
            // As with the expansion flags, the enabled state of the ggT controls is updated in
            // checkBoxes_Checked, not by this assignment.
            checkBox_ggTActive.IsChecked = mcOpt.ggT_isActive;
            radioButton_ggTMaxShiftOfDigitsDefault.Content = mcOptDefault.ggT_maxShiftOfDigits.ToString() + " Kommastellen berücksichtigen (default)";
            if (mcOpt.ggT_maxShiftOfDigits == mcOptDefault.ggT_maxShiftOfDigits)
            {
                radioButton_ggTMaxShiftOfDigitsDefault.IsChecked = true;
            }
            else
            {
                radioButton_ggTMaxShiftOfDigitsUserDef.IsChecked = true;
                textBox_ggTMaxShiftOfDigitsUserDef.Text = mcOpt.ggT_maxShiftOfDigits.ToString();
            }
            // The default Stirling text goes to a separate label, not to the radio button's
            // Content as in the other sections.
            label_StirlingsFactDefault.Content = "für n ≥ " + MCExpression.getValueString(mcOptDefault.factorialStartOfStirling, null) + " Stirlings Formel anwenden (default)";
            // The start of Stirling's formula is a double, compared exactly and shown through
            // getValueString.
            if (mcOpt.factorialStartOfStirling == mcOptDefault.factorialStartOfStirling)
            {
                radioButton_StirlingsFactDefault.IsChecked = true;
            }
            else
            {
                radioButton_StirlingsFactUserDef.IsChecked = true;
                textBox_StirlingsFactUserDef.Text = MCExpression.getValueString(mcOpt.factorialStartOfStirling, mcOptDefault.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            }
        }

        /**
         * \brief create a new MCOptions from the gui data
         */
        private MCOptions getDataItem()
        {
            // Starts from a fresh defaults object. Every setting whose default radio button is
            // checked keeps its default value without the control being read, and no field is
            // taken from pOrgOptions.
            MCOptions mcOpt = new MCOptions();
            // Matches each character that is not an ASCII digit. The precision fields are cleaned
            // with it: "1a2" becomes "12", "-5" becomes "5", "8.5" becomes "85", and a text with
            // no digits becomes empty, which validationCheck rejects.
            System.Text.RegularExpressions.Regex nonNumbers = new System.Text.RegularExpressions.Regex("[^0-9]");
            // Collects one line per field that cannot be parsed. Parsing goes on past each
            // failure, so every problem is reported together in the exception at the end.
            string emsgString = String.Empty;
            // stackPanelAnzUndDar
            if (radioButton_PrecisionUserDef.IsChecked == true)
            {
                // Only the digits of the user text are kept. Range checking of the resulting
                // string is left to validationCheck.
                mcOpt.precisionDisplayNr = nonNumbers.Replace(textBox_PrecisionUserDef.Text, String.Empty);
            }
            if (radioButton_ComplexPrecisionUserDef.IsChecked == true)
            {
                mcOpt.precisionDisplayNrComplex = nonNumbers.Replace(textBox_ComplexPrecisionUserDef.Text, String.Empty);
            }
            // Only the polar button is tested; any other state stores CARTESIAN.
            if (radioButton_complexFormat_polar.IsChecked == true)
            {
                mcOpt.mcComplexFormat = MCScalar.MCScalarComplexFormat.POLAR;
            }
            else
            {
                mcOpt.mcComplexFormat = MCScalar.MCScalarComplexFormat.CARTESIAN;
            }
            // stackPanelZeroTolForMatSin
            if (radioButton_toleranceInvUserDef.IsChecked == true)
            {
                double dzpd;
                // getDoubleFromString reports success through its return value. On failure the
                // field keeps the default from the fresh object and a message line is appended,
                // which later makes the whole method throw.
                if (MCExpression.getDoubleFromString(textBox_toleranceInvUserDef.Text, out dzpd))
                {
                    mcOpt.toleranceForInverseCalculation = dzpd;
                }
                else
                {
                    emsgString += "- Toleranz für Inversberechnung kann nicht zugewiesen werden!\r\n";
                }
            }
            // Same parse-or-report steps for the solver tolerance. A negative value parses without
            // error here and is caught only in validationCheck.
            if (radioButton_toleranceSolverUserDef.IsChecked == true)
            {
                double dzps;
                if (MCExpression.getDoubleFromString(textBox_toleranceSolverUserDef.Text, out dzps))
                {
                    mcOpt.toleranceForSolver = dzps;
                }
                else
                {
                    emsgString += "- Toleranz für Solver kann nicht zugewiesen werden!\r\n";
                }
            }
            // The determinant tolerance follows the same steps.
            if (radioButton_toleranceDetUserDef.IsChecked == true)
            {
                double dzpdet;
                if (MCExpression.getDoubleFromString(textBox_toleranceDetUserDef.Text, out dzpdet))
                {
                    mcOpt.toleranceForDeterminant = dzpdet;
                }
                else
                {
                    emsgString += "- Toleranz für Determinantenberechnung kann nicht zugewiesen werden!\r\n";
                }
            }
            // stackPanelNumAdHocAlgs
            if (radioButton_CalcInv_G.IsChecked == true)
            {
                // The radio buttons are tested in order and the first checked one wins. If none of
                // the four is checked, algInverse keeps its default.
                mcOpt.algInverse = MCMat.MCMatSolveAlg.SOLVE_TYPE_G;
            }
            else if (radioButton_CalcInv_GJ.IsChecked == true)
            {
                mcOpt.algInverse = MCMat.MCMatSolveAlg.SOLVE_TYPE_GJ;
            }
            else if (radioButton_CalcInv_GJP.IsChecked == true)
            {
                mcOpt.algInverse = MCMat.MCMatSolveAlg.SOLVE_TYPE_GJP;
            }
            else if (radioButton_CalcInv_Det.IsChecked == true)
            {
                mcOpt.algInverse = MCMat.MCMatSolveAlg.SOLVE_TYPE_DET;
            }
            // Seven solver buttons are tested in order. With none checked, algSolver keeps its
            // default.
            if (radioButton_Solver_G.IsChecked == true)
            {
                mcOpt.algSolver = MCMat.MCMatSolveAlg.SOLVE_TYPE_G;
            }
            else if (radioButton_Solver_GJ.IsChecked == true)
            {
                mcOpt.algSolver = MCMat.MCMatSolveAlg.SOLVE_TYPE_GJ;
            }
            else if (radioButton_Solver_GP.IsChecked == true)
            {
                mcOpt.algSolver = MCMat.MCMatSolveAlg.SOLVE_TYPE_GP;
            }
            else if (radioButton_Solver_GJP.IsChecked == true)
            {
                mcOpt.algSolver = MCMat.MCMatSolveAlg.SOLVE_TYPE_GJP;
            }
            else if (radioButton_Solver_Inv.IsChecked == true)
            {
                mcOpt.algSolver = MCMat.MCMatSolveAlg.SOLVE_TYPE_INVERSE;
            }
            else if (radioButton_Solver_Det.IsChecked == true)
            {
                mcOpt.algSolver = MCMat.MCMatSolveAlg.SOLVE_TYPE_DET;
            }
            else if (radioButton_Solver_LR.IsChecked == true)
            {
                mcOpt.algSolver = MCMat.MCMatSolveAlg.SOLVE_TYPE_LR;
            }
            // stackPanelParamsSymAndNumCalcs
            if (radioButton_toleranceSymUserDef.IsChecked == true)
            {
                double dpsd;
                // The symbolic tolerance is parsed like the matrix tolerances.
                if (MCExpression.getDoubleFromString(textBox_toleranceSymUserDef.Text, out dpsd))
                {
                    mcOpt.toleranceForSymbolic = dpsd;
                }
                else
                {
                    emsgString += "- Toleranz für symbolische Berechnungen kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_SymbolicPrecisionUserDef.IsChecked == true)
            {
                // The internal precisions are cleaned by the same digit filter as the display
                // precisions and checked later against the same 2 to 24 range.
                mcOpt.precisionHighInternalCalcNr = nonNumbers.Replace(textBox_SymbolicPrecisionUserDef.Text, String.Empty);
            }
            if (radioButton_ComplexSymbolicPrecisionUserDef.IsChecked == true)
            {
                mcOpt.precisionHighInternalCalcNrComplex = nonNumbers.Replace(textBox_ComplexSymbolicPrecisionUserDef.Text, String.Empty);
            }
            // stackPanelParamsIterSolutions
            if (radioButton_iterativeStepsUserDef.IsChecked == true)
            {
                double dpis;
                if (MCExpression.getDoubleFromString(textBox_iterativeStepsUserDef.Text, out dpis))
                {
                    // Integer settings are parsed as double and truncated toward zero by the cast,
                    // so "12.9" gives 12 and "-0.7" gives 0. validationCheck range-checks the
                    // truncated value, not the text.
                    mcOpt.iterativeSteps = (int)dpis;
                }
                else
                {
                    emsgString += "- Anzahl der Iterationsschritte kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_iterativeDeltaUserDef.IsChecked == true)
            {
                double dpig;
                // The percentage is stored exactly as parsed. Its 0 to 100 range is tested in
                // validationCheck.
                if (MCExpression.getDoubleFromString(textBox_iterativeDeltaUserDef.Text, out dpig))
                {
                    mcOpt.iterativeDeltaPercentage = dpig;
                }
                else
                {
                    emsgString += "- Prozentuale Iterationsgenauigkeit kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_relaxationFactorUserDef.IsChecked == true)
            {
                double dpioegf;
                // The relaxation factor must later pass the open range 0 to 2 in validationCheck.
                // Parsing only tests that the text is a number.
                if (MCExpression.getDoubleFromString(textBox_relaxationFactorUserDef.Text, out dpioegf))
                {
                    mcOpt.iterativeRelaxationFactor = dpioegf;
                }
                else
                {
                    emsgString += "- Relaxationsparameter ω kann nicht zugewiesen werden!\r\n";
                }
            }
            // stackPanelParamsEigenvalues
            if (radioButton_toleranceQREigenvaluesUserDef.IsChecked == true)
            {
                double dpiq;
                // The eigenvalue block reads its eight fields in the same order as fillData filled
                // them. Each field has its own parse check and message.
                if (MCExpression.getDoubleFromString(textBox_toleranceQREigenvaluesUserDef.Text, out dpiq))
                {
                    mcOpt.toleranceForQREigenvalues = dpiq;
                }
                else
                {
                    emsgString += "- Toleranz für Eigenwertberechnung kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_EigenvalueQRStepsUserDef.IsChecked == true)
            {
                double dpiqrs;
                if (MCExpression.getDoubleFromString(textBox_EigenvalueQRStepsUserDef.Text, out dpiqrs))
                {
                    // The QR step count is truncated like every other integer field; for example
                    // "150.8" is stored as 150.
                    mcOpt.qrSteps = (int)dpiqrs;
                }
                else
                {
                    emsgString += "- Anzahl der Schritte für reele Eigenwerte-Bestimmung kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_QRDeltaUserDef.IsChecked == true)
            {
                double dpiqrd;
                if (MCExpression.getDoubleFromString(textBox_QRDeltaUserDef.Text, out dpiqrd))
                {
                    mcOpt.qrDeltaPercentage = dpiqrd;
                }
                else
                {
                    emsgString += "- Prozentuale Genauigkeit der Eigenwerte-Bestimmung kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_tolerancePolNullEigenvaluesUserDef.IsChecked == true)
            {
                double dpipnew;
                if (MCExpression.getDoubleFromString(textBox_tolerancePolNullEigenvaluesUserDef.Text, out dpipnew))
                {
                    mcOpt.toleranceForPolynomEvs = dpipnew;
                }
                else
                {
                    emsgString += "- Toleranz für Eigenwertberechnung kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_EigenvaluePolNullStepsUserDef.IsChecked == true)
            {
                double dpipnews;
                if (MCExpression.getDoubleFromString(textBox_EigenvaluePolNullStepsUserDef.Text, out dpipnews))
                {
                    // The polynomial step count is truncated the same way and later limited to 0
                    // to 199.
                    mcOpt.maxPolynomEvsSteps = (int)dpipnews;
                }
                else
                {
                    emsgString += "- Anzahl der Schritte für reele Eigenwerte-Bestimmung kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_eigenvaluesGanzzahlToleranceUserDef.IsChecked == true)
            {
                double dpipgzt;
                if (MCExpression.getDoubleFromString(textBox_eigenvaluesGanzzahlToleranceUserDef.Text, out dpipgzt))
                {
                    // The remaining eigenvalue and eigenvector tolerances are stored as parsed
                    // doubles, with their lower bound of 0 tested in validationCheck.
                    mcOpt.eigenvaluesGanzzahlTolerance = dpipgzt;
                }
                else
                {
                    emsgString += "- Ganzzahl-Toleranz für Eigenwerte kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_eigenvaluesDifferencePercentageUserDef.IsChecked == true)
            {
                double dpipdp;
                if (MCExpression.getDoubleFromString(textBox_eigenvaluesDifferencePercentageUserDef.Text, out dpipdp))
                {
                    mcOpt.eigenvaluesDifferencePercentage = dpipdp;
                }
                else
                {
                    emsgString += "- Gleichheits-Toleranz für Eigenwerte kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_toleranceEigenvektorGJPUserDef.IsChecked == true)
            {
                double dpipev;
                if (MCExpression.getDoubleFromString(textBox_toleranceEigenvektorGJPUserDef.Text, out dpipev))
                {
                    mcOpt.toleranceForEigenvectorsGJP = dpipev;
                }
                else
                {
                    emsgString += "- Toleranz für Eigenvektorberechnung kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_toleranceEigenvektorPseudoInvUserDef.IsChecked == true)
            {
                double dpipevp;
                if (MCExpression.getDoubleFromString(textBox_toleranceEigenvektorPseudoInvUserDef.Text, out dpipevp))
                {
                    mcOpt.toleranceForEigenvectorsPseudoInv = dpipevp;
                }
                else
                {
                    emsgString += "- Toleranz für Eigenvektorberechnung kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_toleranceEigenvektorIsNullvectorUserDef.IsChecked == true)
            {
                double dpipevn;
                if (MCExpression.getDoubleFromString(textBox_toleranceEigenvektorIsNullvectorUserDef.Text, out dpipevn))
                {
                    mcOpt.toleranceForEigenvectorsIsNullvector = dpipevn;
                }
                else
                {
                    emsgString += "- Nullvektor-Toleranz für Eigenvektorberechnung kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_toleranceEigenvektorLinearIndependenceUserDef.IsChecked == true)
            {
                double dpipevli;
                if (MCExpression.getDoubleFromString(textBox_toleranceEigenvektorLinearIndependenceUserDef.Text, out dpipevli))
                {
                    mcOpt.toleranceForEigenvectorsLinearIndependence = dpipevli;
                }
                else
                {
                    emsgString += "- Toleranz für die Überprüfung linearer Unabhängigkeit von Eigenvektoren kann nicht zugewiesen werden!\r\n";
                }
            }
            // stackPanelParamsZeroDetection
            if (radioButton_numZeroDetectionMethod_Intervall.IsChecked == true)
            {
                // Six detection buttons are tested in order. With none checked, the method keeps
                // its default.
                mcOpt.numZeroDetectionMethod = MCZeroDetection.MCDetectionMethod.INTERVALL;
            }
            else if (radioButton_numZeroDetectionMethod_RegulaFalsi.IsChecked == true)
            {
                mcOpt.numZeroDetectionMethod = MCZeroDetection.MCDetectionMethod.REGULA_FALSI;
            }
            else if (radioButton_numZeroDetectionMethod_Sekanten.IsChecked == true)
            {
                mcOpt.numZeroDetectionMethod = MCZeroDetection.MCDetectionMethod.SECANT;
            }
            else if (radioButton_numZeroDetectionMethod_Newton.IsChecked == true)
            {
                mcOpt.numZeroDetectionMethod = MCZeroDetection.MCDetectionMethod.NEWTON;
            }
            else if (radioButton_numZeroDetectionMethod_Bairstow.IsChecked == true)
            {
                mcOpt.numZeroDetectionMethod = MCZeroDetection.MCDetectionMethod.BAIRSTOW;
            }
            else if (radioButton_numZeroDetectionMethod_BairstowAll.IsChecked == true)
            {
                mcOpt.numZeroDetectionMethod = MCZeroDetection.MCDetectionMethod.BAIRSTOW_ALL;
            }
            if (radioButton_numZeroDetectionStepsUserDef.IsChecked == true)
            {
                double dpipgos;
                if (MCExpression.getDoubleFromString(textBox_numZeroDetectionStepsUserDef.Text, out dpipgos))
                {
                    // The zero-detection step count is truncated to an int and later limited to 1
                    // to 500.
                    mcOpt.numZeroDetectionMaxSteps = (int)dpipgos;
                }
                else
                {
                    emsgString += "- Anzahl der Iterationsschritte kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_numZeroDetectionDeltaUserDef.IsChecked == true)
            {
                double dpipgs;
                if (MCExpression.getDoubleFromString(textBox_numZeroDetectionDeltaUserDef.Text, out dpipgs))
                {
                    // The delta percentage is later required to be at least 1e-15, so a parsed 0
                    // passes here but fails validation.
                    mcOpt.numZeroDetectionDeltaPercentage = dpipgs;
                }
                else
                {
                    emsgString += "- Prozentuale Iterationsgenauigkeit kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_numZeroDetectionFxToleranceUserDef.IsChecked == true)
            {
                double dpipfg;
                if (MCExpression.getDoubleFromString(textBox_numZeroDetectionFxToleranceUserDef.Text, out dpipfg))
                {
                    mcOpt.numZeroDetectionTolerance = dpipfg;
                }
                else
                {
                    emsgString += "- Toleranz für Determinantenberechnung kann nicht zugewiesen werden!\r\n";
                }
            }
            // stackPanelParamsForProducts
            if (radioButton_productEvalMaxStepsIfInfinityUserDef.IsChecked == true)
            {
                double pspif;
                if (MCExpression.getDoubleFromString(textBox_productEvalMaxStepsIfInfinityUserDef.Text, out pspif))
                {
                    // The numeric product step limits are truncated ints, checked later against 1
                    // to 10000.
                    mcOpt.productNumericMaxStepsIfInfinity = (int)pspif;
                }
                else
                {
                    emsgString += "- Anzahl der Schritte bei (numerischen) Produkten mit " + Const_pmInfinity + " als Grenze kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_productEvalMaxStepsIfLimitedUserDef.IsChecked == true)
            {
                double pspil;
                if (MCExpression.getDoubleFromString(textBox_productEvalMaxStepsIfLimitedUserDef.Text, out pspil))
                {
                    mcOpt.productNumericMaxStepsIfLimited = (int)pspil;
                }
                else
                {
                    emsgString += "- Anzahl der Schritte bei (numerischen) Produkten ohne " + Const_pmInfinity + " als Grenze kann nicht zugewiesen werden!\r\n";
                }
            }
            // GetValueOrDefault maps an indeterminate (null) check state to false.
            mcOpt.productExpandIfInfinity = checkBox_productExpandIfInfinity.IsChecked.GetValueOrDefault();
            // The step count is read even while its check box is cleared. validationCheck
            // range-checks it only while expansion is enabled.
            if (radioButton_productExpandMaxStepsIfInfinityUserDef.IsChecked == true)
            {
                double pspxif;
                if (MCExpression.getDoubleFromString(textBox_productExpandMaxStepsIfInfinityUserDef.Text, out pspxif))
                {
                    mcOpt.productExpandNrOfStepsIfInfinity = (int)pspxif;
                }
                else
                {
                    emsgString += "- Anzahl der Schritte bei (symbolischen) Produkten mit " + Const_pmInfinity + " als Grenze kann nicht zugewiesen werden!\r\n";
                }
            }
            // The same flag handling applies to the limited-range product expansion.
            mcOpt.productExpandIfLimited = checkBox_productExpandIfLimited.IsChecked.GetValueOrDefault();
            if (radioButton_productExpandMaxStepsIfLimitedUserDef.IsChecked == true)
            {
                double pspxl;
                if (MCExpression.getDoubleFromString(textBox_productExpandMaxStepsIfLimitedUserDef.Text, out pspxl))
                {
                    mcOpt.productExpandNrOfStepsThreshold = (int)pspxl;
                }
                else
                {
                    emsgString += "- Anzahl der Schritte bei (symbolischen) Produkten ohne " + Const_pmInfinity + " als Grenze kann nicht zugewiesen werden!\r\n";
                }
            }
            // stackPanelParamsForSums
            if (radioButton_sumEvalMaxStepsIfInfinityUserDef.IsChecked == true)
            {
                double spsif;
                if (MCExpression.getDoubleFromString(textBox_sumEvalMaxStepsIfInfinityUserDef.Text, out spsif))
                {
                    // The sum limits are read exactly like the product limits above.
                    mcOpt.sumNumericMaxStepsIfInfinity = (int)spsif;
                }
                else
                {
                    emsgString += "- Anzahl der Schritte bei (numerischen) Summen mit " + Const_pmInfinity + " als Grenze kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_sumEvalMaxStepsIfLimitedUserDef.IsChecked == true)
            {
                double spsil;
                if (MCExpression.getDoubleFromString(textBox_sumEvalMaxStepsIfLimitedUserDef.Text, out spsil))
                {
                    mcOpt.sumNumericMaxStepsIfLimited = (int)spsil;
                }
                else
                {
                    emsgString += "- Anzahl der Schritte bei (numerischen) Summen ohne " + Const_pmInfinity + " als Grenze kann nicht zugewiesen werden!\r\n";
                }
            }
            // The sum expansion flags follow the same null-to-false rule as the product flags.
            mcOpt.sumExpandIfInfinity = checkBox_sumExpandIfInfinity.IsChecked.GetValueOrDefault();
            if (radioButton_sumExpandMaxStepsIfInfinityUserDef.IsChecked == true)
            {
                double spsxif;
                if (MCExpression.getDoubleFromString(textBox_sumExpandMaxStepsIfInfinityUserDef.Text, out spsxif))
                {
                    mcOpt.sumExpandNrOfStepsIfInfinity = (int)spsxif;
                }
                else
                {
                    emsgString += "- Anzahl der Schritte bei (symbolischen) Summen mit " + Const_pmInfinity + " als Grenze kann nicht zugewiesen werden!\r\n";
                }
            }
            mcOpt.sumExpandIfLimited = checkBox_sumExpandIfLimited.IsChecked.GetValueOrDefault();
            if (radioButton_sumExpandMaxStepsIfLimitedUserDef.IsChecked == true)
            {
                double spsxl;
                if (MCExpression.getDoubleFromString(textBox_sumExpandMaxStepsIfLimitedUserDef.Text, out spsxl))
                {
                    mcOpt.sumExpandNrOfStepsThreshold = (int)spsxl;
                }
                else
                {
                    emsgString += "- Anzahl der Schritte bei (symbolischen) Summen ohne " + Const_pmInfinity + " als Grenze kann nicht zugewiesen werden!\r\n";
                }
            }
            // stackPanelNumDiff
            if (radioButton_numDiffParameterHK_UserDef.IsChecked == true)
            {
                double dpnhk;
                if (MCExpression.getDoubleFromString(textBox_numDiffParameterHK_UserDef.Text, out dpnhk))
                {
                    // One parsed value sets both h and k, so the two parameters always leave the
                    // dialog equal when the user-defined button is checked.
                    mcOpt.numericDiff_h_value = dpnhk;
                    mcOpt.numericDiff_k_value = dpnhk;
                }
                else
                {
                    emsgString += "- h- und k-Werte des numerischen Differenzierens können nicht zugewiesen werden!\r\n";
                }
            }
            // With neither radio button checked, the decision falls back to ALLWAYS_SYMBOLIC, the
            // same as the symbolic choice.
            if (radioButton_numDiffapplyNumDiff.IsChecked == true)
            {
                mcOpt.numericDiff_applyNumericIn_eval = MCOptions.MCNumericDecision.NUMERIC_IN_EVAL;
            }
            else if (radioButton_numDiffapplySymDiff.IsChecked == true)
            {
                mcOpt.numericDiff_applyNumericIn_eval = MCOptions.MCNumericDecision.ALLWAYS_SYMBOLIC;
            }
            else
            {
                mcOpt.numericDiff_applyNumericIn_eval = MCOptions.MCNumericDecision.ALLWAYS_SYMBOLIC;
            }
            // stackPanelNumIntegration
            if (radioButton_CalcIntegral_RechteckLinks.IsChecked == true)
            {
                mcOpt.numericIntegrationMethod = MCIntegrationParameters.MCIntegrationMethod.Rechteck_linksseitig;
            }
            else if (radioButton_CalcIntegral_RechteckRechts.IsChecked == true)
            {
                mcOpt.numericIntegrationMethod = MCIntegrationParameters.MCIntegrationMethod.Rechteck_rechtsseitig;
            }
            else if (radioButton_CalcIntegral_Trapez.IsChecked == true)
            {
                mcOpt.numericIntegrationMethod = MCIntegrationParameters.MCIntegrationMethod.Trapez;
            }
            else if (radioButton_CalcIntegral_Mittelpunkt.IsChecked == true)
            {
                mcOpt.numericIntegrationMethod = MCIntegrationParameters.MCIntegrationMethod.Mittelpunkt;
            }
            else if (radioButton_CalcIntegral_Simpson.IsChecked == true)
            {
                mcOpt.numericIntegrationMethod = MCIntegrationParameters.MCIntegrationMethod.Simpson;
            }
            else if (radioButton_CalcIntegral_Romberg.IsChecked == true)
            {
                mcOpt.numericIntegrationMethod = MCIntegrationParameters.MCIntegrationMethod.Romberg;
            }
            else if (radioButton_CalcIntegral_Adaptive.IsChecked == true)
            {
                mcOpt.numericIntegrationMethod = MCIntegrationParameters.MCIntegrationMethod.Adaptive;
            }
            else
            {
                // If no method button is checked, the method becomes Method_undefined, and that
                // value is passed on to alterIntervalsToCorrectValue.
                mcOpt.numericIntegrationMethod = MCIntegrationParameters.MCIntegrationMethod.Method_undefined;
            }
            if (radioButton_IntegrationIntervalNUserDef.IsChecked == true)
            {
                double ngciu;
                if (MCExpression.getDoubleFromString(textBox_IntegrationIntervalNUserDef.Text, out ngciu))
                {
                    // The interval count is truncated to an int before the method-specific
                    // adjustment below.
                    mcOpt.numericIntegrationIntervals = (int)ngciu;
                }
                else
                {
                    emsgString += "- Anzahl der Intervalle für numerische Integrationen kann nicht zugewiesen werden!\r\n";
                }
            }
            // The count is passed by ref so the helper can adjust it for the chosen method. When
            // the helper reports a change, the adjusted count is written into the user-defined
            // text box, whichever interval radio button is checked, so the text box shows the
            // value that is stored.
            if (MCIntegrationParameters.alterIntervalsToCorrectValue(mcOpt.numericIntegrationMethod, ref mcOpt.numericIntegrationIntervals))
            {
                textBox_IntegrationIntervalNUserDef.Text = mcOpt.numericIntegrationIntervals.ToString();
            }
            if (radioButton_numIntPrecisionUserDef.IsChecked == true)
            {
                double ngipu;
                if (MCExpression.getDoubleFromString(textBox_numIntPrecisionUserDef.Text, out ngipu))
                {
                    // The integration precision is stored as parsed. validationCheck requires it
                    // to lie strictly between 0 and 100.
                    mcOpt.numericIntegrationPrecision = ngipu;
                }
                else
                {
                    emsgString += "- Prozentuale Genauigkeit des Integralwerts kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_numIntMaxDepthUserDef.IsChecked == true)
            {
                double ngimdu;
                if (MCExpression.getDoubleFromString(textBox_numIntMaxDepthUserDef.Text, out ngimdu))
                {
                    // The adaptive depth is truncated and later limited to 1 to 16.
                    mcOpt.numericIntegration_adaptiveMaxDepth = (int)ngimdu;
                }
                else
                {
                    emsgString += "- Maximale Berechnungstiefe für numerische adaptive Integration kann nicht zugewiesen werden!\r\n";
                }
            }
            // stackPanelFileLoading
            if(radioButton_replace.IsChecked == true) {
                // If neither file-loading radio button is checked, replaceElementsAtLoad keeps its
                // default.
                mcOpt.replaceElementsAtLoad = true;
            } else if (radioButton_keep.IsChecked == true) {
                mcOpt.replaceElementsAtLoad = false;
            }
            // stackPanelDiverses
            if (radioButton_equationMinPrecisionForReducingUserDef.IsChecked == true)
            {
                double dimpfrd;
                if (MCExpression.getDoubleFromString(textBox_equationMinPrecisionForReducingUserDef.Text, out dimpfrd))
                {
                    // Only a lower bound of 0 is later applied to this reduction tolerance.
                    mcOpt.equationMinPrecisionForReducing = dimpfrd;
                }
                else
                {
                    emsgString += "- Toleranz für das Reduzieren hebbarer Nullstellen kann nicht zugewiesen werden!\r\n";
                }
            }
            // The flag is read independently of the digit shift below, which is parsed even while
            // ggT is off.
            mcOpt.ggT_isActive = checkBox_ggTActive.IsChecked.GetValueOrDefault();
            if (radioButton_ggTMaxShiftOfDigitsUserDef.IsChecked == true)
            {
                double ggtmsodu;
                if (MCExpression.getDoubleFromString(textBox_ggTMaxShiftOfDigitsUserDef.Text, out ggtmsodu))
                {
                    mcOpt.ggT_maxShiftOfDigits = (int)ggtmsodu;
                }
                else
                {
                    emsgString += "- Anzahl der maximal zu verschiebenden Kommastellen für ggT kann nicht zugewiesen werden!\r\n";
                }
            }
            if (radioButton_StirlingsFactUserDef.IsChecked == true)
            {
                double ssfu;
                if (MCExpression.getDoubleFromString(textBox_StirlingsFactUserDef.Text, out ssfu))
                {
                    // Stored as a double without truncation, so a start of 1.5 stays 1.5.
                    mcOpt.factorialStartOfStirling = ssfu;
                }
                else
                {
                    emsgString += "- Start n der Stirling-Formel für die Fakultäts-Berechnung kann nicht zugewiesen werden!\r\n";
                } 
            }
            // All parse failures are reported at once: the exception message is the concatenated
            // list, which buttonApply_Click and buttonOk_Click show in a message box. Nothing is
            // applied in that case.
            if (emsgString.Length > 0)
            {
                throw new System.Exception(emsgString);
            }
            // A returned object has every field parsed, but its ranges are not yet checked; that
            // is done by validationCheck.
            return mcOpt;
        }

        /**
         * \brief check the given MCOptions data for validation
         */
        private bool validationCheck(MCOptions mcOpt)
        {
            // The result starts as true and becomes false only when at least one message was
            // collected. The method only reads mcOpt.
            bool bret = true;
            string emsgString = string.Empty;

            // stackPanelZeroTolForMatSin
            if (mcOpt.toleranceForInverseCalculation < 0)
            {
                emsgString += "- Die Toleranz für Inversberechnung ist kleiner 0\r\n";
            }
            if (mcOpt.toleranceForSolver < 0)
            {
                emsgString += "- Die Toleranz für die Solver ist kleiner 0.\r\n";
            }
            if (mcOpt.toleranceForDeterminant < 0)
            {
                emsgString += "- Die Toleranz für Determinantenberechnung ist kleiner 0.\r\n";
            }
            // After getDataItem the precision strings hold only digits, so Convert.ToInt32 can
            // parse them. The length test comes first and short-circuits, which keeps an empty
            // string away from Convert. A digit string too long for an int, such as "99999999999",
            // makes Convert throw OverflowException; that leaves this method and is caught by the
            // button handlers. The valid range is 2 to 24 inclusive.
            if ( (mcOpt.precisionDisplayNr.Length == 0) ||
                (Convert.ToInt32(mcOpt.precisionDisplayNr, cultureProvider) > 24) ||
                (Convert.ToInt32(mcOpt.precisionDisplayNr, cultureProvider) < 2))
            {
                emsgString += "- Der Eintrag der Gleitkommagenauigkeit liegt außerhalb des zulässigen Bereichs.\r\n";
            }
            // The complex display precision uses the same range and the same overflow behaviour.
            if ((mcOpt.precisionDisplayNrComplex.Length == 0) ||
                (Convert.ToInt32(mcOpt.precisionDisplayNrComplex, cultureProvider) > 24) ||
                (Convert.ToInt32(mcOpt.precisionDisplayNrComplex, cultureProvider) < 2))
            {
                emsgString += "- Der Eintrag der komplexen Gleitkommagenauigkeit liegt außerhalb des zulässigen Bereichs.\r\n";
            }
            // stackPanelParamsSymAndNumCalcs
            if (mcOpt.toleranceForSymbolic < 0)
            {
                emsgString += "- Die Toleranz für symbolische Berechnungen ist kleiner 0.\r\n";
            }
            // stackPanelParamsIterSolutions
            if (mcOpt.iterativeSteps < 1)
            {
                // Iteration steps must lie in 1 to 200 inclusive. Each bound adds its own message,
                // so 0 reports only the minimum.
                emsgString += "- Die Anzahl der Iterationsschritte ist kleiner als das Minimum [" + 1 + "].\r\n";
            }
            if (mcOpt.iterativeSteps > 200)
            {
                emsgString += "- Die Anzahl der Iterationsschritte ist größer als das Maximum [" + 200 + "].\r\n";
            }
            // Written as negated comparisons so that a NaN fails as well: !(NaN >= 0) is true.
            // Otherwise the percentage must lie in [0, 100], so 100 passes and 100.5 fails.
            if ((!(mcOpt.iterativeDeltaPercentage >= 0)) || (!(mcOpt.iterativeDeltaPercentage <= 100)))
            {
                emsgString += "- Die prozentuale Genauigkeit der Iterationen liegt außerhalb des zulässigen Bereichs [" + 0 + ", " + 100 + "].\r\n";
            }
            // The relaxation factor must be strictly between 0 and 2: 1 passes, while 0, 2 and NaN
            // fail.
            if ((!(mcOpt.iterativeRelaxationFactor > 0)) || (!(mcOpt.iterativeRelaxationFactor < 2)))
            {
                emsgString += "- der zulässige Bereich des Relaxationsparameters ist: [" + 0 + " < ω < " + 2 + "].\r\n";
            }
            // stackPanelParamsEigenvalues
            if (mcOpt.toleranceForQREigenvalues < 0)
            {
                emsgString += "- Die Toleranz für Eigenwertberechnung im QR-Algorithmus ist kleiner 0.\r\n";
            }
            if (mcOpt.qrSteps < 0)
            {
                // QR steps may be 0. The second test rejects 200 and above, so the accepted range
                // is 0 to 199.
                emsgString += "- Die Anzahl der reellen Eigenwertschritte im QR-Algorithmus ist kleiner 0.\r\n";
            }
            if (mcOpt.qrSteps >= 200)
            {
                emsgString += "- Die Anzahl der reellen Eigenwertschritte im QR-Algorithmus ist zu groß. Das Maximum wurde auf 199 festgelegt.\r\n";
            }
            if ((mcOpt.qrDeltaPercentage < 0) || (mcOpt.qrDeltaPercentage > 100))
            {
                // The QR delta range is inclusive on both ends: 0 and 100 pass, -0.1 and 100.1
                // fail.
                emsgString += "- Die prozentuale Genauigkeit der Eigenwerte-Bestimmung im QR-Algorithmus liegt außerhalb des zulässigen Bereichs.\r\n";
            }
            if (mcOpt.toleranceForPolynomEvs < 0)
            {
                emsgString += "- Die Toleranz für die Eigenwertberechnung im Polynom-Nullstellen-Verfahren ist kleiner 0.\r\n";
            }
            if (mcOpt.maxPolynomEvsSteps < 0)
            {
                // The polynomial step count has the same 0 to 199 range as the QR steps.
                emsgString += "- Die Anzahl der Eigenwertschritte im Polynom-Nullstellen-Verfahren ist kleiner 0.\r\n";
            }
            if (mcOpt.maxPolynomEvsSteps >= 200)
            {
                emsgString += "- Die Anzahl der Eigenwertschritte im Polynom-Nullstellen-Verfahren ist zu groß. Das Maximum wurde auf 199 festgelegt.\r\n";
            }
            if (mcOpt.toleranceForEigenvectorsGJP < 0)
            {
                // The eigenvector and eigenvalue tolerances that follow only need to be
                // non-negative; no upper bound is applied.
                emsgString += "- Die Toleranz für Eigenvektorberechnung im GJP-Verfahren ist kleiner 0.\r\n";
            }
            if (mcOpt.toleranceForEigenvectorsPseudoInv < 0)
            {
                emsgString += "- Die Toleranz für Eigenvektorberechnung im Verfahren mit Pseudoinversen ist kleiner 0.\r\n";
            }
            if (mcOpt.toleranceForEigenvectorsIsNullvector < 0)
            {
                emsgString += "- Die Nullvektor-Toleranz für Eigenvektorberechnung ist kleiner 0.\r\n";
            }
            if (mcOpt.toleranceForEigenvectorsLinearIndependence < 0)
            {
                emsgString += "- Die Toleranz für die Überprüfung linearer Unabhängigkeit von Eigenvektoren ist kleiner 0.\r\n";
            }
            if (mcOpt.eigenvaluesGanzzahlTolerance < 0)
            {
                emsgString += "- Die Ganzzahl-Toleranz für Eigenwerte ist kleiner 0.\r\n";
            }
            if (mcOpt.eigenvaluesDifferencePercentage < 0)
            {
                emsgString += "- Die Gleichheits-Toleranz für Eigenwerte ist kleiner 0.\r\n";
            }
            // stackPanelParamsSymAndNumCalcs
            if ((mcOpt.precisionHighInternalCalcNr.Length == 0) ||
                (Convert.ToInt32(mcOpt.precisionHighInternalCalcNr, cultureProvider) > 24) ||
                (Convert.ToInt32(mcOpt.precisionHighInternalCalcNr, cultureProvider) < 2))
            {
                // The internal precision strings use the same 2 to 24 check and the same overflow
                // behaviour as the display precision strings above.
                emsgString += "- Der Eintrag der Gleitkommagenauigkeit für die symbolischen Substitute liegt außerhalb des zulässigen Bereichs.\r\n";
            }
            if ((mcOpt.precisionHighInternalCalcNrComplex.Length == 0) ||
                (Convert.ToInt32(mcOpt.precisionHighInternalCalcNrComplex, cultureProvider) > 24) ||
                (Convert.ToInt32(mcOpt.precisionHighInternalCalcNrComplex, cultureProvider) < 2))
            {
                emsgString += "- Der Eintrag der komplexen Gleitkommagenauigkeit für die symbolischen Substitute liegt außerhalb des zulässigen Bereichs.\r\n";
            }
            // stackPanelParamsZeroDetection
            if (mcOpt.numZeroDetectionMaxSteps < 1)
            {
                // Zero-detection steps must lie in 1 to 500 inclusive.
                emsgString += "- Die Anzahl der Schritte ist kleiner als das Minimum [" + 1 + "].\r\n";
            }
            if (mcOpt.numZeroDetectionMaxSteps > 500)
            {
                emsgString += "- Die Anzahl der Schritte ist größer als das Maximum [" + 500 + "].\r\n";
            }
            // The lower bound is 1e-15 rather than 0, so a delta of 0 fails. The negated form also
            // rejects NaN.
            if ((!(mcOpt.numZeroDetectionDeltaPercentage >= 1e-15)) || (!(mcOpt.numZeroDetectionDeltaPercentage <= 100)))
            {
                emsgString += "- Die prozentuale Genauigkeit der Iterationen liegt außerhalb des zulässigen Bereichs [" + 1e-15 + ", " + 100 + "].\r\n";
            }
            if (mcOpt.numZeroDetectionTolerance < 0)
            {
                emsgString += "- Die Toleranz für numerische Nullstellen-Berechnung ist kleiner 0.\r\n";
            }
            // stackPanelParamsForProducts
            if ((mcOpt.productNumericMaxStepsIfInfinity < 1) || (mcOpt.productNumericMaxStepsIfInfinity > 10000))
            {
                // The numeric step limits for products are checked whether or not expansion is
                // enabled, each within 1 to 10000.
                emsgString += "- Anzahl der Schritte bei (numerischen) Produkten mit " + Const_pmInfinity + " als Grenze liegt nicht im zulässigen Bereich [" + 1 + ", " + 10000 + "].\r\n";
            }
            if ((mcOpt.productNumericMaxStepsIfLimited < 1) || (mcOpt.productNumericMaxStepsIfLimited > 10000))
            {
                emsgString += "- Anzahl der maximalen Schritte bei (numerischen) Produkten ohne " + Const_pmInfinity + " als Grenze liegt nicht im zulässigen Bereich [" + 1 + ", " + 10000 + "].\r\n";
            }
            if (mcOpt.productExpandIfInfinity)
            {
                // Expansion step counts are checked only while their check box is set. An
                // out-of-range count with expansion off passes and is stored as it is.
                if ((mcOpt.productExpandNrOfStepsIfInfinity < 1) || (mcOpt.productExpandNrOfStepsIfInfinity > 200))
                {
                    emsgString += "- Anzahl der zu entpackenden Schritte bei (symbolischen) Produkten mit " + Const_pmInfinity + " als Grenze liegt nicht im zulässigen Bereich [" + 1 + ", " + 200 + "].\r\n";
                }
            }
            if (mcOpt.productExpandIfLimited)
            {
                if ((mcOpt.productExpandNrOfStepsThreshold < 1) || (mcOpt.productExpandNrOfStepsThreshold > 200))
                {
                    emsgString += "- Anzahl der maximal zu entpackenden Schritte bei (symbolischen) Produkten ohne " + Const_pmInfinity + " als Grenze liegt nicht im zulässigen Bereich [" + 1 + ", " + 200 + "].\r\n";
                }
            }
            // stackPanelParamsForSums
            if ((mcOpt.sumNumericMaxStepsIfInfinity < 1) || (mcOpt.sumNumericMaxStepsIfInfinity > 10000))
            {
                // The sum limits use the same ranges as the product limits: 1 to 10000 for numeric
                // steps and 1 to 200 for expansion.
                emsgString += "- Anzahl der Schritte bei (numerischen) Summen mit " + Const_pmInfinity + " als Grenze liegt nicht im zulässigen Bereich [" + 1 + ", " + 10000 + "].\r\n";
            }
            if ((mcOpt.sumNumericMaxStepsIfLimited < 1) || (mcOpt.sumNumericMaxStepsIfLimited > 10000))
            {
                emsgString += "- Anzahl der maximalen Schritte bei (numerischen) Summen ohne " + Const_pmInfinity + " als Grenze liegt nicht im zulässigen Bereich [" + 1 + ", " + 10000 + "].\r\n";
            }
            if (mcOpt.sumExpandIfInfinity)
            {
                // As for products, this count is checked only while its expansion flag is true.
                if ((mcOpt.sumExpandNrOfStepsIfInfinity < 1) || (mcOpt.sumExpandNrOfStepsIfInfinity > 200))
                {
                    emsgString += "- Anzahl der zu entpackenden Schritte bei (symbolischen) Summen mit " + Const_pmInfinity + " als Grenze liegt nicht im zulässigen Bereich [" + 1 + ", " + 200 + "].\r\n";
                }
            }
            if (mcOpt.sumExpandIfLimited)
            {
                if ((mcOpt.sumExpandNrOfStepsThreshold < 1) || (mcOpt.sumExpandNrOfStepsThreshold > 200))
                {
                    emsgString += "- Anzahl der maximal zu entpackenden Schritte bei (symbolischen) Summen ohne " + Const_pmInfinity + " als Grenze liegt nicht im zulässigen Bereich [" + 1 + ", " + 200 + "].\r\n";
                }
            }
            // stackPanelNumIntegration
            if (mcOpt.numericIntegrationIntervals < 1)
            {
                // Checks the count after alterIntervalsToCorrectValue may already have changed it
                // in getDataItem. Accepted range: 1 to 1024.
                emsgString += "- Die Anzahl der Integrationsintervalle ist kleiner [" + 1 + "].\r\n";
            }
            if (mcOpt.numericIntegrationIntervals > 1024)
            {
                emsgString += "- Die Anzahl der Integrationsintervalle ist zu groß. Das Maximum wurde auf [" + 1024 + "] festgelegt.\r\n";
            }
            // The integration precision must lie strictly between 0 and 100, so 0 and 100 both
            // fail.
            if ((mcOpt.numericIntegrationPrecision <= 0) || (mcOpt.numericIntegrationPrecision >= 100))
            {
                emsgString += "- Die prozentuale Genauigkeit der Integralwerte-Bestimmung liegt außerhalb des zulässigen Bereichs.\r\n";
            }
            if (mcOpt.numericIntegration_adaptiveMaxDepth < 1)
            {
                // The adaptive depth must lie in 1 to 16 inclusive.
                emsgString += "- Die maximale Integrationstiefe der adaptiven Quadraturmethode ist kleiner [" + 1 + "].\r\n";
            }
            if (mcOpt.numericIntegration_adaptiveMaxDepth > 16)
            {
                emsgString += "- Die maximale Integrationstiefe der adaptiven Quadraturmethode ist zu groß. Sie ist größer als [" + 16 + "].\r\n";
            }
            // stackPanelDiverses
            if(mcOpt.equationMinPrecisionForReducing < 0)
            { 
                // The message is prefixed with the topic name because this setting lives on the
                // miscellaneous panel.
                emsgString += "- In den \"weiteren Optionen\": Die Toleranz für das Reduzieren hebbarer Nullstellen ist kleiner 0.\r\n";
            }
            if ((mcOpt.ggT_maxShiftOfDigits < 0) || (mcOpt.ggT_maxShiftOfDigits > 10))
            {
                // The ggT digit shift is range-checked to 0 to 10 even while ggT is switched off.
                emsgString += "- Anzahl der maximal zu berücksichtigenden Nachkommastellen im ggT-Algorithmus nicht im zulässigen Bereich [" + 0 + ", " + 10 + "].\r\n";
            }
            if ((mcOpt.factorialStartOfStirling < 1) || (mcOpt.factorialStartOfStirling > 500))
            {
                // The Stirling start is a double within 1 to 500 inclusive, so 1.5 passes and 0.9
                // fails.
                emsgString += "- Start der Stirling-Formel für die Fakultäts-Berechnung nicht im zulässigen Bereich [" + 1 + ", " + 500 + "].\r\n";
            }
            if (emsgString.Length > 0)
            {
                // Every collected violation appears in this single message box, and the caller
                // then leaves pOrgOptions unchanged.
                System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + emsgString, "Fehler");
                bret = false;
            }
            return bret;
        }

        /**
         * \brief apply gui data to the original options, if they are valid
         */
        private bool applyData()
        {
            // getDataItem throws on unparsable input. The exception passes through to the button
            // handler, and nothing is copied in that case.
            MCOptions mcOpt = getDataItem();
            if (validationCheck(mcOpt) == false)
            {
                return false;
            }
            else
            {
                // pOrgOptions is changed only here, and only after parsing and validation have
                // both succeeded.
                mcOpt.copyTo(pOrgOptions);
                return true;
            }
        }

        /**
         * \brief button-event: Default, Standard
         */
        private void buttonDefault_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Resets the controls to a fresh MCOptions only. pOrgOptions stays unchanged until
                // Apply or OK, and any exception from fillData is shown instead of escaping the
                // click handler.
                fillData(null);
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + exc.Message + "]\r\n", "Exception!", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation);
            }
        }

        /**
         * \brief button-event: Cancel, Abbrechen
         */
        private void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closing raises Window_Closing, which sets DialogResult from whatever was already
            // applied. Values entered but not applied are discarded.
            this.Close();
        }

        /**
         * \brief button-event: Apply, Anwenden
         */
        private void buttonApply_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The window stays open. The boolean result is not needed, because validationCheck
                // already showed its own message, and parse failures arrive as the exception
                // caught below.
                applyData();
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben! :\r\n\r\n" + exc.Message, "Fehler");
            }
        }

        /**
         * \brief button-event: Ok
         */
        private void buttonOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Closes only when the values were parsed, validated and copied. Otherwise the
                // dialog stays open with the user's entries so they can be corrected.
                if (applyData())
                {
                    this.Close();
                }
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben! :\r\n\r\n" + exc.Message, "Fehler");
            }
        }

        /**
         * \brief catch window key-events: Escape, F1
         */
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Opens the compiled help file through Windows Forms at the keyword index entry
                // "Einstellungen", with no parent control.
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Einstellungen");
            }
            else if (e.Key == Key.Escape)
            {
                // Escape behaves like the Cancel button. That handler ignores its arguments, so
                // null is passed for the event data.
                this.buttonCancel_Click(sender, null);
            }
        }

        /**
         * \brief catch window-close event: x-button
         */
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // True when the caller's options, as changed by any Apply, differ from the snapshot
            // taken in the constructor. WPF allows assigning DialogResult only on a window opened
            // with ShowDialog and throws InvalidOperationException otherwise, so this dialog has
            // to be shown modally.
            DialogResult = pOrgOptions.isDifferentFrom(pInitialOrgOptionsCopy);
        }

        /**
         * \brief catch checkbox checked events. Set IsEnabled to related elements
         */
        private void checkBoxes_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each branch matches the sender by reference and enables or disables the default
            // radio button, the user-defined radio button and the text box of that check box's
            // step setting. A null check state counts as unchecked, and a sender that matches none
            // of the five does nothing.
            if (sender == checkBox_productExpandIfInfinity)
            {
                radioButton_productExpandMaxStepsIfInfinityDefault.IsEnabled = (checkBox_productExpandIfInfinity.IsChecked.GetValueOrDefault() == true);
                radioButton_productExpandMaxStepsIfInfinityUserDef.IsEnabled = (checkBox_productExpandIfInfinity.IsChecked.GetValueOrDefault() == true);
                textBox_productExpandMaxStepsIfInfinityUserDef.IsEnabled = (checkBox_productExpandIfInfinity.IsChecked.GetValueOrDefault() == true);
            }
            else if (sender == checkBox_productExpandIfLimited)
            {
                radioButton_productExpandMaxStepsIfLimitedDefault.IsEnabled = (checkBox_productExpandIfLimited.IsChecked.GetValueOrDefault() == true);
                radioButton_productExpandMaxStepsIfLimitedUserDef.IsEnabled = (checkBox_productExpandIfLimited.IsChecked.GetValueOrDefault() == true);
                textBox_productExpandMaxStepsIfLimitedUserDef.IsEnabled = (checkBox_productExpandIfLimited.IsChecked.GetValueOrDefault() == true);
            }
            else if (sender == checkBox_sumExpandIfInfinity)
            {
                radioButton_sumExpandMaxStepsIfInfinityDefault.IsEnabled = (checkBox_sumExpandIfInfinity.IsChecked.GetValueOrDefault() == true);
                radioButton_sumExpandMaxStepsIfInfinityUserDef.IsEnabled = (checkBox_sumExpandIfInfinity.IsChecked.GetValueOrDefault() == true);
                textBox_sumExpandMaxStepsIfInfinityUserDef.IsEnabled = (checkBox_sumExpandIfInfinity.IsChecked.GetValueOrDefault() == true);
            }
            else if (sender == checkBox_sumExpandIfLimited)
            {
                radioButton_sumExpandMaxStepsIfLimitedDefault.IsEnabled = (checkBox_sumExpandIfLimited.IsChecked.GetValueOrDefault() == true);
                radioButton_sumExpandMaxStepsIfLimitedUserDef.IsEnabled = (checkBox_sumExpandIfLimited.IsChecked.GetValueOrDefault() == true);
                textBox_sumExpandMaxStepsIfLimitedUserDef.IsEnabled = (checkBox_sumExpandIfLimited.IsChecked.GetValueOrDefault() == true);
            }
            else if (sender == checkBox_ggTActive)
            {
                // The ggT controls are only disabled while ggT is off; getDataItem still reads
                // their values and validationCheck still range-checks them.
                radioButton_ggTMaxShiftOfDigitsDefault.IsEnabled = (checkBox_ggTActive.IsChecked.GetValueOrDefault() == true);
                radioButton_ggTMaxShiftOfDigitsUserDef.IsEnabled = (checkBox_ggTActive.IsChecked.GetValueOrDefault() == true);
                textBox_ggTMaxShiftOfDigitsUserDef.IsEnabled = (checkBox_ggTActive.IsChecked.GetValueOrDefault() == true);
            }
        }

        private void listBoxTopics_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected.
            int currSelection = listBoxTopics.SelectedIndex;
            // Ignores an empty selection, an index beyond the panel array and a reselection of the
            // visible topic. For example, switching from 0 to 3 hides panel 0, shows panel 3 and
            // stores 3.
            if ((currSelection > -1) && (currSelection < stackPanelArray.Length) && (currSelection != memSelection))
            {
                stackPanelArray[memSelection].Visibility = System.Windows.Visibility.Hidden;
                stackPanelArray[currSelection].Visibility = System.Windows.Visibility.Visible;
                // Must be updated here so that the next change hides the panel now on screen.
                memSelection = currSelection;
            }
        }
    }
}
