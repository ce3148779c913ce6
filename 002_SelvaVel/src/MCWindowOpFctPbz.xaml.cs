/*
 * Runs a modal dialog that splits a fraction P(x)/Q(x) with MCPolynom.partialFractioning and then
 * integrates the split result, either numerically or symbolically term by term. The caller's
 * scalars, matrices and functions are copied into local lists, and all evaluation, sub-dialogs and
 * stored results work on those lists until Apply or OK passes them back. Each calculation starts
 * on a Task from a button handler and returns its transfer object through Dispatcher.Invoke to a
 * show...Result handler on the UI thread. Integration needs a successful decomposition first,
 * because its result is held in mcPbzResultParaForIntegration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace SelvaVel
{
    public partial class MCWindowOpFctPbz : Window
    {
        /// <summary>
        /// The caller's lists. They are written only by Apply (filled with getCopy results) and by
        /// OK (filled with the local items themselves).
        /// </summary>
        List<MCScalar> pOrgScalarList;
        List<MCMat> pOrgMatList;
        List<MCFct> pOrgFctList;
        /// <summary>
        /// The working lists that every evaluator, sub-dialog and result store in this window uses.
        /// An abstract function chosen as variable is moved out of localFctList and replaced by a
        /// scalar in localScalarList while a request is prepared or running.
        /// </summary>
        List<MCScalar> localScalarList;
        List<MCMat> localMatList;
        List<MCFct> localFctList;
        /// <summary>
        /// Set only by Apply. Cancel and Window_Closing use it so the caller still sees true after
        /// Apply, even when the window is left another way.
        /// </summary>
        bool dialogDataChanged;

        /// <summary>
        /// The last matrix or vector result, shown by buttonViewResult_Click. It is null until a
        /// run with more than one result row succeeds, and it is reset at the start of each new
        /// request.
        /// </summary>
        MCMat mcMatResult;

        MCOptions mcOpt;
        /// <summary>
        /// The evaluator over the local lists. Each worker refills its symbol list from the local
        /// lists before computing, so the values it sees are the ones current when the task starts.
        /// </summary>
        MCExpressionEval mcExpressionEval;
        MCExpressionPlausibility mcExpressionPlausibility;

        /// <summary>
        /// Numeric settings read from the options at construction and handed to the
        /// numeric-parameters dialog. Each integration request copies them through
        /// getNumericOptionParametersFrom.
        /// </summary>
        MCIntegrationParameters mcIntParaForMethod;
        /// <summary>
        /// The parameters of the last integration request. The result handlers read it to undo the
        /// variable swap, and the data-overview button reads it for its method.
        /// </summary>
        MCIntegrationParameters mcLocalIntPara;

        /// <summary>
        /// Intermediate tables of the last numeric run. Only the first table is checked before the
        /// overview window opens.
        /// </summary>
        double[][,] numDataResultArray;

        /// <summary>
        /// The input of the last decomposition request. It keeps the variable swap data (mcAbFct,
        /// tx) until transferBackAbstractFct clears them.
        /// </summary>
        MCPbzParameters mcPbzPara;
        /// <summary>
        /// The successful decomposition result, or null. It is cleared when a new decomposition
        /// starts and set only in showPbzActionWorkerResult on rc 0. Integration reads its
        /// resultStr, leadingPolynom, resultFractionList and denZeroSolutions.
        /// </summary>
        MCPbzParameters mcPbzResultParaForIntegration;

        /// <summary>
        /// Used in poleCheck: a term's denominator whose absolute value at a zero of Q is at most
        /// this value counts as zero there, so that zero is treated as a pole of the term.
        /// </summary>
        const double Const_NullstellenToleranceHebbarerPole = ((double)1e-6);

        /// <summary>
        /// Transfer object for the decomposition task. It carries a copy of the input parameters
        /// in, and carries the return code and any exception message back out.
        /// </summary>
        private class MCPbzObjPassed
        {
            public MCPbzParameters mcPbzParameters;
            public MCPolynom.MCPolynomOperationError rc;
            public string excStr;

            public MCPbzObjPassed()
            {
                mcPbzParameters = null;
                // The result stays UNDEF until the worker assigns it. showPbzActionWorkerResult
                // treats any value other than 0 as a failure.
                rc = MCPolynom.MCPolynomOperationError.UNDEF;
                excStr = string.Empty;
            }
        }

        /// <summary>
        /// Transfer object for the numeric task. mcPbzResultParaForIntegration refers to the same
        /// decomposition result the window holds and is not a copy of it.
        /// </summary>
        private class MCNumericObjPassed
        {
            public MCIntegrationParameters mcIntPara;
            public double[][,] numDataResultArray;
            public MCMat numResult;
            public MCIntegration.MCIntegrationReturnCode rc;
            public string excStr;
            public MCPbzParameters mcPbzResultParaForIntegration;

            public MCNumericObjPassed()
            {
                mcIntPara = null;
                numDataResultArray = null;
                numResult = null;
                rc = MCIntegration.MCIntegrationReturnCode.UNDEF;
                excStr = string.Empty;
                mcPbzResultParaForIntegration = null;
            }
        }

        /// <summary>
        /// Transfer object for the symbolic task. rcList gets one code for each integrated term,
        /// plus one more when an exception ends the run. The result handler decides from the whole
        /// list.
        /// </summary>
        private class MCSymbolicObjPassed
        {
            public MCIntegrationParameters mcIntPara;
            public MCIntegrationResult mcIntegrationScalarResult;
            public MCMat mcIntegrationVectorResult;
            public List<MCIntegration.MCIntegrationReturnCode> rcList;
            public string excStr;
            public MCPbzParameters mcPbzResultParaForIntegration;
            public string builtResultStr;

            public MCSymbolicObjPassed()
            {
                mcIntPara = null;
                mcIntegrationScalarResult = null;
                mcIntegrationVectorResult = null;
                rcList = new List<MCIntegration.MCIntegrationReturnCode>();
                excStr = string.Empty;
                mcPbzResultParaForIntegration = null;
                // The sum starts at "0" so that every integrated term can be joined with
                // MCOP_PLUS, even the first one.
                builtResultStr = "0";
            }
        }

        /// <summary>
        /// Called with the caller's three lists. A null list is allowed and simply gives an empty
        /// local list. Apply and OK, however, call Clear on these lists without a null check.
        /// </summary>
        public MCWindowOpFctPbz(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
        {
            InitializeComponent();
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute));

            // Tasks start as null, which tells questionForCancellation that no calculation is
            // running yet.
            numericActionWorker_Task = null;
            symbolicActionWorker_Task = null;
            pbzActionWorker_Task = null;
            // The cursor saved here is restored by dialogIsEnabled(true) after each run.
            orgCursor = this.Cursor;

            mcOpt = MCOptions.getMainOptionElement();

            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;

            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();

            dialogDataChanged = false;

            mcMatResult = null;

            mcIntParaForMethod = new MCIntegrationParameters();
            // Loads the numeric integration defaults from the main options. getDataItem later
            // copies them into each integration request.
            mcIntParaForMethod.getNumericsFromOptions(mcOpt);
            mcLocalIntPara = null;
            numDataResultArray = null;

            mcPbzPara = null;
            mcPbzResultParaForIntegration = null;

            textBoxPx.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxPx.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            textBoxQx.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxQx.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            textBoxTargetPxDivQx.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBoxTargetPxDivQx.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            // Default names under which the decomposition (as a function) and the integral result
            // are stored in the local lists. An empty target field skips storing.
            textBoxTargetPxDivQx.Text = "Pbz_Fct";

            textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            textBoxTarget.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxTarget.Text = "I_Pbz";

            textBoxLowerBound.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxLowerBound.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            textBoxUpperBound.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxUpperBound.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            // Each local list is filled with getCopy of the caller's items. Until Apply or OK,
            // work in this window runs on these entries and not on the caller's.
            if (pOrgScalarList != null)
            {
                foreach (MCScalar item in pOrgScalarList) localScalarList.Add(item.getCopy());
            }
            if (pOrgFctList != null)
            {
                foreach (MCFct item in pOrgFctList) localFctList.Add(item.getCopy());
            }
            if (pOrgMatList != null)
            {
                foreach (MCMat item in pOrgMatList) localMatList.Add(item.getCopy());
            }
            // All result controls start hidden and the integration controls start disabled. Both
            // stay that way until a decomposition succeeds.
            labelEqualResult.Visibility = Visibility.Hidden;
            buttonViewResult.Visibility = Visibility.Hidden;
            buttonViewDataResult.Visibility = Visibility.Hidden;
            labelViewResult.Visibility = Visibility.Hidden;
            textBoxIntegral.Text = string.Empty;
            integrationControlsEnable(false);
            resetLabelIntegral();

            // The plausibility checker gets the evaluator built on the line above. fillComboBoxen,
            // comboBoxFct_SelectionChanged and pbzActionWorker use it to classify and split terms.
            mcExpressionEval = new MCExpressionEval(localScalarList, localMatList, localFctList);
            mcExpressionPlausibility = new MCExpressionPlausibility(mcExpressionEval, MCExpressionPlausibility.MCPlbPurpose.NOT_SPECIAL);
        }

        /// <summary>
        /// Runs after the window's controls exist. It fills both combo boxes and selects index 0,
        /// the placeholder entry, in each.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                fillComboBoxen();
                comboBoxVariable.SelectedIndex = 0;
                comboBoxFct.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Rebuilds both combo boxes from the local lists. The variable box gets every scalar and
        /// every abstract function. The function box gets only substitutable functions whose term
        /// the plausibility checker classifies as a single FRACTION.
        /// </summary>
        private void fillComboBoxen()
        {
            // The P and Q texts are saved first because clearing and reselecting comboBoxFct can
            // raise comboBoxFct_SelectionChanged, which overwrites textBoxPx and textBoxQx. They
            // are written back at the end.
            string xP = this.textBoxPx.Text;
            string xQ = this.textBoxQx.Text;

            string comboBoxVarText = this.comboBoxVariable.SelectedItem != null ? this.comboBoxVariable.SelectedItem.ToString() : string.Empty;
            string comboBoxFctText = this.comboBoxFct.SelectedItem != null ? this.comboBoxFct.SelectedItem.ToString() : string.Empty;
            this.comboBoxVariable.Items.Clear();
            this.comboBoxFct.Items.Clear();
            // Index 0 is always this placeholder, which is why the selection handler ignores index
            // 0 and Window_Loaded selects it.
            this.comboBoxVariable.Items.Add("<keine Auswahl>");
            this.comboBoxFct.Items.Add("<keine Auswahl>");

            foreach (MCScalar item in this.localScalarList) this.comboBoxVariable.Items.Add(item.name);

            foreach (MCFct item in this.localFctList)
            {
                if (item.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT) this.comboBoxVariable.Items.Add(item.name);
                if (item.mcFctAbstract == MCFct.MCFctAbstract.DO_SUBSTITUTE)
                {
                    try
                    {
                        // A function whose term cannot be classified throws here. The empty catch
                        // then just leaves that function out of the box and does not stop the
                        // rebuild.
                        if (mcExpressionPlausibility.getTermTypeData(item.fctStr).getTermType() == MCExpressionPlausibility.MCPlausibilityTermType.FRACTION) this.comboBoxFct.Items.Add(item.name);
                    }
                    catch
                    {
                    }
                }
            }
            // The previous selections are restored by their text, so an item that was renamed or
            // removed does not get selected again.
            this.comboBoxVariable.SelectedItem = comboBoxVarText;
            this.comboBoxFct.SelectedItem = comboBoxFctText;
            this.textBoxPx.Text = xP;
            this.textBoxQx.Text = xQ;
        }

        /// <summary>
        /// Splits the chosen fraction function into its numerator and denominator and writes them
        /// into the P and Q text boxes. Index 0, the placeholder, does nothing.
        /// </summary>
        private void comboBoxFct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.comboBoxFct.SelectedIndex > 0)
                {
                    if (this.comboBoxFct.SelectedItem != null)
                    {
                        string xFctName = this.comboBoxFct.SelectedItem.ToString();
                        // The lookup uses an exact, case-sensitive name match with string.Compare.
                        // The first function with that name wins.
                        MCFct xMCFct = this.localFctList.Find(x => string.Compare(x.name, xFctName) == 0);
                        if (xMCFct == null)
                        {
                            MessageBox.Show("Die ausgewählte Funktion konnte nicht gefunden werden!", "Datenfehler!");
                        }
                        else
                        {
                            MCExpressionPlausibility.MCPlausibilityTerm xPlsbTerm = mcExpressionPlausibility.getTermTypeData(xMCFct.fctStr);
                            if (xPlsbTerm.getTermType() != MCExpressionPlausibility.MCPlausibilityTermType.FRACTION)
                            {
                                MessageBox.Show("Bei der ausgewählten Funktion handelt es sich nicht um einen einzelnen Bruch mit Zähler und Nenner, mit denen weitergearbeitet werden könnte!", "Datenfehler!");
                            }
                            else
                            {
                                string xNumStr = (xPlsbTerm as MCExpressionPlausibility.MCPlausibilityTermFraction).num;
                                // A negative sign on the whole fraction is put into the numerator
                                // only. For example, a term −A/B yields P = −A with
                                // MCOP_PRECEDING_MINUS and Q = B.
                                if (xPlsbTerm.negative) MCExpression.doOperation(out xNumStr, MCExpression.MCExprSymbolicOp.MCOP_PRECEDING_MINUS, xNumStr);
                                this.textBoxPx.Text = MCExpression.deBraceExpression(xNumStr);

                                string xDenStr = (xPlsbTerm as MCExpressionPlausibility.MCPlausibilityTermFraction).den;
                                this.textBoxQx.Text = MCExpression.deBraceExpression(xDenStr);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Calls the selection handler directly with null event args. Double-clicking the current
        /// item therefore reloads P and Q even though the selection did not change.
        /// </summary>
        private void comboBoxFct_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            comboBoxFct_SelectionChanged(sender, null);
        }

        private void resetLabelIntegral()
        {
            this.labelIntegral.Content = "Int( P(x)/Q(x), x)[,]";
        }

        /// <summary>
        /// Builds the integral label from the function text (cut by limitedOnEPSL to 32) and the
        /// variable name. Both bounds, shown at display precision, are added only when isBestimmt
        /// is set.
        /// </summary>
        private void fillLabelIntegral(MCIntegrationParameters cp)
        {
            MCOptions iXmlApp = MCOptions.getMainOptionElement();
            if (cp.isBestimmt)
            {
                this.labelIntegral.Content =
                      "Int(" + MCExpression.limitedOnEPSL(cp.mcFct.fctStr, 32) + "," + cp.variable.name + ")["
                    + cp.a.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, true)
                    + "," + cp.b.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, true)
                    + "]"
                    + " =";
            }
            else
            {
                this.labelIntegral.Content =
                      "Int(" + MCExpression.limitedOnEPSL(cp.mcFct.fctStr, 32) + "," + cp.variable.name + ")"
                    + " =";
            }
        }

        /// <summary>
        /// Reads the decomposition input. The chosen name is first searched among the scalars, then
        /// among the functions. A matching function is taken out of localFctList and replaced by a
        /// new intermediate real scalar of the same name, so the name can be used as a polynomial
        /// variable. Callers must undo this with transferBackAbstractFct, on failure as well,
        /// because the swap can already have happened when this returns false.
        /// </summary>
        private bool getDataItem(out MCPbzParameters cp)
        {
            string chk = string.Empty;
            string symStr;

            cp = new MCPbzParameters();

            string xVarSel = this.comboBoxVariable.SelectedItem != null ? this.comboBoxVariable.SelectedItem.ToString() : string.Empty;
            MCScalar xTryScalar = this.localScalarList.Find(x => string.Compare(x.name, xVarSel) == 0);
            if (xTryScalar == null) cp.mcAbFct = this.localFctList.Find(x => string.Compare(x.name, xVarSel) == 0);
            if ((xTryScalar == null) && (cp.mcAbFct == null))
            {
                chk = chk + "- ungültige oder keine Polynom-Variable ausgewählt." + System.Environment.NewLine;
            }
            else
            {
                if (xTryScalar == null)
                {
                    this.localFctList.Remove(cp.mcAbFct);
                    xTryScalar = new MCScalar(xVarSel, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
                    this.localScalarList.Add(xTryScalar);
                }
            }
            // A scalar that has a fixed value is made into a usable variable, so that it is
            // treated as a variable and not as a constant in P and Q.
            if (xTryScalar != null) if (xTryScalar.isFixValue()) xTryScalar.setToUsableVariable();

            // tx gets the selected text even when nothing valid was found. With the placeholder
            // selected it holds "<keine Auswahl>" and an error line has already been added.
            cp.tx = xVarSel;

            // A new evaluator is built because the lists may have just changed through the swap.
            // mcExpressionPlausibility keeps the evaluator it was constructed with.
            this.mcExpressionEval = new MCExpressionEval(this.localScalarList, this.localMatList, this.localFctList);

            symStr = MCExpression.prepareForProcessing(this.textBoxPx.Text);
            if (symStr.Length > 0)
            {
                // The assignment is wrapped so that an exception from the Px setter becomes a "not
                // readable" line and does not abort reading the rest. An empty field leaves Px as
                // constructed, and validationCheck reports that case.
                try
                {
                    cp.Px = symStr;
                }
                catch
                {
                    chk = chk + "- Zähler-Polynom P(x) nicht lesbar!" + System.Environment.NewLine;
                }
            }

            symStr = MCExpression.prepareForProcessing(this.textBoxQx.Text);
            if (symStr.Length > 0)
            {
                try
                {
                    cp.Qx = symStr;
                }
                catch
                {
                    chk = chk + "- Nenner-Polynom Q(x) nicht lesbar!" + System.Environment.NewLine;
                }
            }

            // All problems are gathered into chk and shown together in one message box. The result
            // is true only when none were found.
            if (chk.Length > 0) MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + System.Environment.NewLine + "Es konnten nicht alle Felder fehlerfrei eingelesen werden! :" + System.Environment.NewLine + "\n" + chk, "Fehler");
            return chk.Length == 0;
        }

        /// <summary>
        /// Reads an integration request. The function is the current decomposition result string
        /// named "IntFct". The variable is looked up and swapped exactly as for the decomposition,
        /// and the bounds are evaluated. The numeric settings come from mcIntParaForMethod.
        /// </summary>
        private bool getDataItem(out MCIntegrationParameters cp)
        {
            string chk = string.Empty;
            string symStr;
            int noBoundCount = 0;
            MCSymTab xSymTab = null;

            cp = new MCIntegrationParameters();
            cp.getNumericOptionParametersFrom(this.mcIntParaForMethod);

            if (this.mcPbzResultParaForIntegration == null)
            {
                chk = chk + "- es liegt kein aktuelles Ergebnis einer Partialbruchzerlegung vor." + System.Environment.NewLine;
            }

            cp.mcFct = new MCFct("IntFct", this.mcPbzResultParaForIntegration.resultStr);
            string xVarSel = this.comboBoxVariable.SelectedItem != null ? this.comboBoxVariable.SelectedItem.ToString() : string.Empty;
            cp.variable = this.localScalarList.Find(x => string.Compare(x.name, xVarSel) == 0);
            if (cp.variable == null) cp.mcAbFct = this.localFctList.Find(x => string.Compare(x.name, xVarSel) == 0);
            if ((cp.variable == null) && (cp.mcAbFct == null))
            {
                chk = chk + "- ungültige oder keine (Polynom)-Variable ausgewählt." + System.Environment.NewLine;
            }
            else
            {
                if (cp.variable == null)
                {
                    this.localFctList.Remove(cp.mcAbFct);
                    cp.variable = new MCScalar(xVarSel, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
                    this.localScalarList.Add(cp.variable);
                }
            }
            // As in the decomposition reader, a fixed-value scalar is turned into a variable, so
            // the integrand is evaluated as a function of it.
            if ((cp.variable != null)) if (cp.variable.isFixValue()) cp.variable.setToUsableVariable();

            symStr = MCExpression.prepareForProcessing(this.textBoxLowerBound.Text);
            if (symStr.Length > 0)
            {
                try
                {
                    // Each bound may be any expression that evaluates to a real scalar. For
                    // example, "2*pi" is accepted, and its original text is kept in str_value
                    // through assignStrValue for display.
                    xSymTab = this.mcExpressionEval.eval(symStr);
                    if (!xSymTab.isRealScalar())
                    {
                        chk = chk + "- untere Grenze ist kein reeller Skalar." + System.Environment.NewLine;
                    }
                    else
                    {
                        cp.a = xSymTab.mcScalar.getCopy();
                        cp.a.str_value = MCIntegrationParameters.assignStrValue(symStr);
                    }
                }
                catch
                {
                    chk = chk + "- untere Grenze nicht lesbar." + System.Environment.NewLine;
                }
            }
            else
            {
                // A numeric run needs both bounds, so each empty bound adds an error line when
                // numeric mode is checked. noBoundCount is counted in either mode.
                if (this.checkBoxNumeric.IsChecked == true) chk = chk + "- Es ist ein numerisches Verfahren angewählt, aber keine untere Grenze eingegeben." + System.Environment.NewLine;
                noBoundCount++;
            }

            symStr = MCExpression.prepareForProcessing(this.textBoxUpperBound.Text);
            if (symStr.Length > 0)
            {
                try
                {
                    xSymTab = this.mcExpressionEval.eval(symStr);
                    if (!xSymTab.isRealScalar())
                    {
                        chk = chk + "- obere Grenze ist kein reeller Skalar." + System.Environment.NewLine;
                    }
                    else
                    {
                        cp.b = xSymTab.mcScalar.getCopy();
                        cp.b.str_value = MCIntegrationParameters.assignStrValue(symStr);
                    }
                }
                catch
                {
                    chk = chk + "- obere Grenze nicht lesbar." + System.Environment.NewLine;
                }
            }
            else
            {
                if (this.checkBoxNumeric.IsChecked == true) chk = chk + "- Es ist ein numerisches Verfahren angewählt, aber keine obere Grenze eingegeben." + System.Environment.NewLine;
                noBoundCount++;
            }

            // Without numeric mode the method is forced to symbolic. With numeric mode it stays as
            // copied from the options. Exactly one bound is ambiguous, for example lower "0" with
            // an empty upper bound gives noBoundCount 1 and an error. Two empty bounds make the
            // integral indefinite.
            if (this.checkBoxNumeric.IsChecked == false)
            {
                cp.method = MCIntegrationParameters.MCIntegrationMethod.symbolisch;
                if (noBoundCount == 1) chk = chk + "- Es ist nicht klar, ob das Integral symbolisch mit oder ohne Grenzen berechnet werden soll! Es ist nur eine Grenze angegeben." + System.Environment.NewLine;
                // isBestimmt is only set to false here. Every other case keeps the value set by
                // the MCIntegrationParameters constructor.
                if (noBoundCount == 2) cp.isBestimmt = false;
            }

            if (chk.Length > 0) MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + System.Environment.NewLine + "Es konnten nicht alle Felder fehlerfrei eingelesen werden! :" + System.Environment.NewLine + "\n" + chk, "Fehler");
            return chk.Length == 0;
        }

        /// <summary>
        /// Checks that a decomposition request is complete: P and Q are non-empty and a variable
        /// name is set. An exception here, for example from a null string, is reported and also
        /// gives false.
        /// </summary>
        private bool validationCheck(MCPbzParameters mcPbzPara)
        {
            string chk = string.Empty;

            try
            {
                if (mcPbzPara.Px.Length == 0) chk = chk + "- Das Zähler-Polynom P(x) wurde noch nicht eingegeben!" + System.Environment.NewLine;
                if (mcPbzPara.Qx.Length == 0) chk = chk + "- Das Nenner-Polynom Q(x) wurde noch nicht eingegeben!" + System.Environment.NewLine;
                if (mcPbzPara.tx == null) chk = chk + "- Keine gültige Variable für die Zähler- und Nenner-Polynome ausgewählt!" + System.Environment.NewLine;

                if (chk.Length > 0)
                {
                    MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + System.Environment.NewLine + "\n" + chk, "Fehler");
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\n[" + ex.Message + "]", "Fehler");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks an integration request. The interval count n must be 1 to 1024 inclusive and the
        /// method must be valid. The function must be a non-empty substitutable function, and the
        /// variable must exist.
        /// </summary>
        private bool validationCheck(MCIntegrationParameters mcIntPara)
        {
            string chk = string.Empty;

            try
            {
                if (mcIntPara.n < 1)
                {
                    chk = chk + "- Die Anzahl der Intervalle ist zu klein! - das Minimum ist [" + 1.ToString() + "]." + System.Environment.NewLine;
                }
                if (mcIntPara.n > 1024)
                {
                    chk = chk + "- Die Anzahl der Intervalle ist zu groß!- das Maximum ist [" + 1024.ToString() + "]." + System.Environment.NewLine;
                }
                if (!mcIntPara.hasValidMethod())
                {
                    chk = chk + "- Fehler in der angewählten Integrationsmethode! - es wurde [" + mcIntPara.method.ToString() + "] angewählt." + System.Environment.NewLine;
                }
                // alterIntervalsToCorrectValue can change n in place for the chosen method. It
                // runs only when the count and method checks passed, so it never sees a value that
                // was rejected.
                if (chk.Length == 0)
                {
                    MCIntegrationParameters.alterIntervalsToCorrectValue(mcIntPara.method, ref mcIntPara.n);
                }

                if ((mcIntPara.mcFct == null) || (mcIntPara.mcFct.fctStr.Length == 0) || (mcIntPara.mcFct.mcFctAbstract != MCFct.MCFctAbstract.DO_SUBSTITUTE))
                {
                    chk = chk + "- Die Funktion ist ungültig!" + System.Environment.NewLine;
                }
                if (mcIntPara.variable == null)
                {
                    chk = chk + "- Die angewählte Integrationsvariable ist ungültig!" + System.Environment.NewLine;
                }

                if (chk.Length > 0)
                {
                    MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + System.Environment.NewLine + "\n" + chk, "Fehler");
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\n[" + ex.Message + "]", "Fehler");
                return false;
            }
            return true;
        }

        /// <summary>
        /// For a definite integral, finds zeros of Q that are real poles of the split result and
        /// lie between the bounds, and reports them. Indefinite integrals skip the check and pass.
        /// </summary>
        private bool poleCheck(MCIntegrationParameters mcIntPara)
        {
            bool chk = true;
            string poleErrStr = string.Empty;

            if (mcIntPara.isBestimmt)
            {
                // The evaluator's variable is swapped for a fresh intermediate scalar, so each
                // zero can be assigned to it without changing the user's scalar. The finally block
                // swaps it back, also when the catch returns.
                MCScalar xOrgScalar = new MCScalar(mcIntPara.variable.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL);
                mcExpressionEval.exchangeScalars(mcIntPara.variable, xOrgScalar);
                try
                {
                    List<MCScalar> xPoles = new List<MCScalar>();
                    foreach (MCScalar iItem in this.mcPbzResultParaForIntegration.denZeroSolutions)
                    {
                        // The loop sets the temporary variable to one zero of the denominator.
                        // Each fraction term's denominator is then evaluated at that point.
                        xOrgScalar.getNumericValueFrom(iItem);
                        foreach (MCExpressionPlausibility.MCPlbSumOperand jItem in this.mcPbzResultParaForIntegration.resultFractionList)
                        {
                            double d;
                            // A term whose numerator is the single number 0 contributes nothing,
                            // so its denominator is not checked.
                            if (MCExpression.isSingleNumber(jItem.numerator, out d)) if (d == 0.0) continue;
                            MCSymTab xSymTab = this.mcExpressionEval.eval(jItem.denominator);
                            if (xSymTab.isScalar())
                                if (MCScalar.abs(xSymTab.mcScalar) <= Const_NullstellenToleranceHebbarerPole)
                                {
                                    MCIntPoleSingle xSingle = new MCIntPoleSingle(iItem);
                                    xSingle.getPolesInBetween(xPoles, mcIntPara.a.d_value, mcIntPara.b.d_value);
                                    break;
                                }
                        }
                    }
                    if (xPoles.Count > 0)
                    {
                        // The message is built by MCIntegrationResult.getPoleErrorMessage from the
                        // collected poles and the variable name, with 10 passed as its limit. Any
                        // collected pole rejects the request.
                        poleErrStr = MCIntegrationResult.getPoleErrorMessage(xPoles, mcIntPara.variable.name, 10);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception aufgetreten!\r\n\n[" + ex.Message + "]", "Fehler");
                    return false;
                }
                finally
                {
                    mcExpressionEval.exchangeScalars(xOrgScalar, mcIntPara.variable);
                }
            }
            else
            {
                return chk;
            }

            if (poleErrStr.Length > 0) MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :" + System.Environment.NewLine + "\n" + poleErrStr, "Fehler");
            return poleErrStr.Length == 0;
        }

        /// <summary>
        /// Undoes the variable swap made by getDataItem for a decomposition. The abstract function
        /// goes back into localFctList. Clearing mcAbFct and tx makes a second call do nothing,
        /// which matters because both the failure paths and the result handler call this.
        /// </summary>
        private void transferBackAbstractFct(MCPbzParameters mcPbzPara)
        {
            if (mcPbzPara?.mcAbFct != null)
            {
                localFctList.Add(mcPbzPara.mcAbFct);
                // List.Remove matches with Equals, so the intermediate scalar is removed only as
                // far as MCScalar equality matches this newly built instance with the same name.
                localScalarList.Remove(new MCScalar(mcPbzPara.tx, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                mcPbzPara.mcAbFct = null;
                mcPbzPara.tx = null;
            }
        }

        /// <summary>
        /// The integration counterpart. The scalar added by getDataItem is removed by the very
        /// object held in variable, and then both fields are cleared so repeated calls do nothing.
        /// </summary>
        private void transferBackAbstractFct(MCIntegrationParameters mcIntPara)
        {
            if (mcIntPara?.mcAbFct != null)
            {
                localFctList.Add(mcIntPara.mcAbFct);
                localScalarList.Remove(mcIntPara.variable);
                mcIntPara.mcAbFct = null;
                mcIntPara.variable = null;
            }
        }

        /// <summary>
        /// Opens the numeric-parameter dialog on mcIntParaForMethod. The next integration request
        /// copies its settings from there.
        /// </summary>
        private void buttonNumericParameters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // As in every action handler, the action is refused while a calculation runs,
                // unless the user chooses to cancel it.
                if (this.questionForCancellation()) return;

                MCWindowOpFctIntNumericParameters xWindow = new MCWindowOpFctIntNumericParameters(this.mcIntParaForMethod);
                xWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception!");
                return;
            }
        }

        /// <summary>
        /// Opens the function definition dialog on the local lists, starting with the selected
        /// fraction function. The combo boxes are rebuilt only when that dialog returns true.
        /// </summary>
        private void buttonDefFct_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation()) return;

                string initFctName = this.comboBoxFct.SelectedItem != null ? this.comboBoxFct.SelectedItem.ToString() : string.Empty;
                MCWindowDefFct xDlgFct = new MCWindowDefFct(this.localScalarList, this.localMatList, this.localFctList, initFctName);
                if (xDlgFct?.ShowDialog() == true)
                {
                    this.fillComboBoxen();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// Opens the editor that fits the typed name: the function dialog if a function has that
        /// name, and the scalar dialog otherwise, which also covers new names.
        /// </summary>
        private void comboBoxVariable_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (this.questionForCancellation()) return;
                string Name = this.comboBoxVariable.Text;
                Window xDlg = null;
                if (this.localFctList.Find(x => string.Compare(x.name, Name) == 0) != null)
                {
                    xDlg = new MCWindowDefFct(this.localScalarList, this.localMatList, this.localFctList, Name);
                }
                else
                {
                    xDlg = new MCWindowDefScalar(this.localScalarList, this.localMatList, this.localFctList, Name);
                }
                if (xDlg != null)
                {
                    if (xDlg.ShowDialog() == true)
                    {
                        this.fillComboBoxen();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        private void buttonViewResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation()) return;

                // mcMatResult is set only by numeric or symbolic runs with a matrix or vector
                // result. Otherwise only a hint is shown.
                if (this.mcMatResult != null)
                {
                    MCWindowDefMatrixData xWindow = new MCWindowDefMatrixData(this.localScalarList, this.localMatList, this.localFctList, this.mcMatResult);
                    xWindow.ShowDialog();
                    xWindow.Dispose();
                }
                else
                {
                    MessageBox.Show("Es liegen noch keine Daten vor!", "Hinweis!");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }

        private void buttonViewDataResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation()) return;

                // The overview needs the first table. For Romberg that table must also be square,
                // because the triangular scheme is shown only once it is completely computed.
                if (this.numDataResultArray?[0] != null)
                {
                    // Extra-Check bei Romberg
                    if ((mcLocalIntPara.method == MCIntegrationParameters.MCIntegrationMethod.Romberg)
                        && (this.numDataResultArray[0].GetLength(0) != this.numDataResultArray[0].GetLength(1)))
                    {
                        MessageBox.Show("Die Daten des Romberg-Verfahrens können nicht angezeigt werden. Das Dreiecksschema ist noch nicht berechnet worden!", "Hinweis!");
                    }
                    else
                    {
                        MCWindowOpFctIntNumericOverview xWindow = new MCWindowOpFctIntNumericOverview(this.mcLocalIntPara, this.numDataResultArray);
                        xWindow.ShowDialog();
                        xWindow.Dispose();
                    }
                }
                else
                {
                    MessageBox.Show("Es liegen noch keine Daten einer numerischen Berechnung vor!", "Hinweis!");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// Switches the bound inputs, the numeric options, the result fields and the action button
        /// together. The constructor and a new decomposition disable them, and a successful
        /// decomposition enables them.
        /// </summary>
        private void integrationControlsEnable(bool enable)
        {
            this.labelBounds.IsEnabled = enable;
            this.labelLowerBound.IsEnabled = enable;
            this.labelUpperBound.IsEnabled = enable;
            this.textBoxLowerBound.IsEnabled = enable;
            this.textBoxUpperBound.IsEnabled = enable;

            this.groupBoxNumeric.IsEnabled = enable;
            this.checkBoxNumeric.IsEnabled = enable;
            this.buttonNumericParameters.IsEnabled = enable;

            this.labelIntegral.IsEnabled = enable;
            this.labelEqualIntegral.IsEnabled = enable;
            this.textBoxIntegral.IsEnabled = enable;
            this.labelEqualTarget.IsEnabled = enable;
            this.textBoxTarget.IsEnabled = enable;
            this.labelEqualResult.IsEnabled = enable;
            this.labelViewResult.IsEnabled = enable;
            this.buttonViewResult.IsEnabled = enable;
            this.buttonViewDataResult.IsEnabled = enable;
            this.buttonAction.IsEnabled = enable;
        }

        /// <summary>
        /// Locks or unlocks the inputs that could change the request during a run, and sets the
        /// wait cursor. The MCTask token is reset on both calls, and the start handlers call this
        /// before StartNew, so each task receives the token as it is after the reset.
        /// </summary>
        private void dialogIsEnabled(bool isEn)
        {
            this.comboBoxFct.IsEnabled = isEn;
            this.comboBoxVariable.IsEnabled = isEn;
            this.checkBoxNumeric.IsEnabled = isEn;
            if (isEn) this.Cursor = this.orgCursor;
            else this.Cursor = System.Windows.Input.Cursors.Wait;
            MCTask.resetCtsAndToken();
        }

        private bool questionForCancellation()
        {
            string actionTextQ = "Angewählter Vorgang nicht möglich! Partialbruchzerlegung dauert noch an!\r\n\r\nSoll die Berechnung abgebrochen werden?";
            string actionSymQ = "Angewählter Vorgang nicht möglich! Symbolische Berechnung dauert noch an!\r\n\r\nSoll die Berechnung abgebrochen werden?";
            // The tasks are asked about in order: decomposition, numeric, symbolic. Because ||
            // stops at the first true result, a running task that the user chooses to cancel ends
            // the check, and the caller abandons its action.
            return MCTask.questionForCancellation(this.pbzActionWorker_Task, actionTextQ)
                || MCTask.questionForCancellation(this.numericActionWorker_Task, string.Empty)
                || MCTask.questionForCancellation(this.symbolicActionWorker_Task, actionSymQ);
        }

        /// <summary>
        /// Starts a decomposition. It reads and checks the input, clears every earlier
        /// decomposition and integration result, and starts pbzActionWorker on a copy of the
        /// parameters. On the success path the variable swap stays in place while the task runs,
        /// and showPbzActionWorkerResult undoes it.
        /// </summary>
        private void buttonPbz_Click(object sender, RoutedEventArgs e)
        {
            MCOptions iXmlApp = MCOptions.getMainOptionElement();
            string tx = string.Empty;

            try
            {
                if (this.questionForCancellation()) return;

                if (getDataItem(out this.mcPbzPara))
                {
                    if (validationCheck(this.mcPbzPara))
                    {
                        // init.
                        mcMatResult = null;
                        numDataResultArray = null;
                        // The old decomposition result is dropped before the new run, so
                        // integration cannot start on stale data while the run is going or after
                        // it fails.
                        mcPbzResultParaForIntegration = null;
                        resetLabelIntegral();
                        this.buttonViewDataResult.Visibility = Visibility.Hidden;
                        labelEqualResult.Visibility = Visibility.Hidden;
                        buttonViewResult.Visibility = Visibility.Hidden;
                        labelViewResult.Visibility = Visibility.Hidden;
                        labelViewResult.Content = string.Empty;
                        textBoxPxDivQx.Text = string.Empty;
                        textBoxIntegral.Text = string.Empty;
                        integrationControlsEnable(false);

                        MCPbzObjPassed _mcPbzObjPassed = new MCPbzObjPassed();
                        // The worker gets a copy and writes its results into that copy. mcPbzPara
                        // on the UI thread keeps only what transferBackAbstractFct needs.
                        _mcPbzObjPassed.mcPbzParameters = this.mcPbzPara.getCopy();

                        this.dialogIsEnabled(false);
                        this.pbzActionWorker_Task = System.Threading.Tasks.Task.Factory.StartNew(() => this.pbzActionWorker(_mcPbzObjPassed), MCTask.cancellationToken);
                    }
                    else
                    {
                        this.transferBackAbstractFct(this.mcPbzPara);
                    }
                }
                else
                {
                    this.transferBackAbstractFct(this.mcPbzPara);
                }
            }
            catch (Exception ex)
            {
                this.dialogIsEnabled(true);
                // An exception after getDataItem may leave the variable swapped, so it is undone
                // here before the message is shown.
                this.transferBackAbstractFct(this.mcPbzPara);
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke. It unlocks the dialog, undoes the
        /// variable swap, and then shows either the split result or a message for the return code.
        /// </summary>
        private void showPbzActionWorkerResult(MCPbzObjPassed mcObjPassed)
        {
            try
            {
                dialogIsEnabled(true);
                this.transferBackAbstractFct(this.mcPbzPara);
                MCOptions iXmlApp = MCOptions.getMainOptionElement();

                if (mcObjPassed.rc == 0)
                {
                    this.textBoxPxDivQx.Text = mcObjPassed.mcPbzParameters.resultStr;

                    if (this.textBoxTargetPxDivQx.Text.Length > 0)
                    {
                        // The result is stored as a function under the target name. An existing
                        // function with that name is overwritten with copyTo, and any scalar or
                        // matrix with that name is removed, so the name stands for one symbol
                        // only.
                        MCFct pbzResultFct = new MCFct(this.textBoxTargetPxDivQx.Text, mcObjPassed.mcPbzParameters.resultStr);
                        if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, pbzResultFct))
                        {
                            MCFct xMCFct = this.localFctList.Find(x => string.Compare(x.name, pbzResultFct.name) == 0);
                            if (xMCFct == null) this.localFctList.Add(pbzResultFct); else pbzResultFct.copyTo(xMCFct);
                            this.localScalarList.Remove(new MCScalar(pbzResultFct.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                            this.localMatList.Remove(new MCMat(pbzResultFct.name));
                            this.fillComboBoxen();
                        }
                    }
                    this.integrationControlsEnable(true);
                    // Stored only on success. This is what buttonAction_Click and getDataItem need
                    // before an integration can run.
                    this.mcPbzResultParaForIntegration = mcObjPassed.mcPbzParameters;
                }
                else if (mcObjPassed.rc == MCPolynom.MCPolynomOperationError.EXCEPTION)
                {
                    MessageBox.Show("Exception aufgetreten!\r\n\r\n" + mcObjPassed.excStr + System.Environment.NewLine, "Fehler");
                    return;
                }
                else
                {
                    // Known error codes get a short explanation. Any other code, for example
                    // CANCELLED_BY_USER, is shown with only its name.
                    string rcAdvice = string.Empty;
                    if (mcObjPassed.rc == MCPolynom.MCPolynomOperationError.HAS_NOT_GANZZAHL_POWERS)
                    {
                        rcAdvice = "Mindestens ein Exponent ist keine ganze Zahl!";
                    }
                    else if (mcObjPassed.rc == MCPolynom.MCPolynomOperationError.HAS_NEGATIVE_POWER_ELEMENT)
                    {
                        rcAdvice = "Mindestens ein Exponent ist negativ!";
                    }
                    else if (mcObjPassed.rc == MCPolynom.MCPolynomOperationError.HAS_COMPLEX_POWERS)
                    {
                        rcAdvice = "Mindestens ein Exponent ist komplex!";
                    }
                    else if (mcObjPassed.rc == MCPolynom.MCPolynomOperationError.HAS_COMPLEX_COEFFICIENTS)
                    {
                        rcAdvice = "Mindestens ein Koeffizient ist komplex!";
                    }
                    else if (mcObjPassed.rc == MCPolynom.MCPolynomOperationError.NO_POLYNOM_IN_NUMERATOR)
                    {
                        rcAdvice = "Der Zähler P(x) wurde nicht als Polynom erkannt!";
                    }
                    else if (mcObjPassed.rc == MCPolynom.MCPolynomOperationError.NO_POLYNOM_IN_DENOMINATOR)
                    {
                        rcAdvice = "Der Nenner Q(x) wurde nicht als Polynom erkannt!";
                    }
                    else if (mcObjPassed.rc == MCPolynom.MCPolynomOperationError.ERROR_IN_ZERODETECTION)
                    {
                        rcAdvice = "Es konnten keine Nullstellen berechnet werden!";
                    }
                    MessageBox.Show("Partialbruchzerlegung kehrt mit Fehlercode rc=[" + mcObjPassed.rc.ToString() + "] zurück!" + System.Environment.NewLine + System.Environment.NewLine + rcAdvice, "Fehler aufgetreten!");
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// Runs on a pool thread. It refreshes the symbol lists of both evaluators from the local
        /// lists, which still hold the swapped variable, and then runs the decomposition on the
        /// copied parameters.
        /// </summary>
        private void pbzActionWorker(object obj_para)
        {
            MCPbzObjPassed _mcPbzObjPassed = (MCPbzObjPassed)obj_para;
            try
            {
                mcExpressionEval.fillSymbolList(localScalarList, localMatList, localFctList);
                mcExpressionPlausibility.fillSymbolList(localScalarList, localMatList, localFctList);
                _mcPbzObjPassed.rc = MCPolynom.partialFractioning(mcExpressionPlausibility, _mcPbzObjPassed.mcPbzParameters);
            }
            catch (Exception ex)
            {
                // A cancellation exception becomes CANCELLED_BY_USER, and any other exception
                // becomes EXCEPTION with its message kept for the result handler.
                _mcPbzObjPassed.rc = MCTask.isOperationCanceledException(ex) ? MCPolynom.MCPolynomOperationError.CANCELLED_BY_USER : MCPolynom.MCPolynomOperationError.EXCEPTION;
                _mcPbzObjPassed.excStr = ex.Message;
            }

            // Invoke blocks this thread until the result handler on the UI thread has finished.
            this.Dispatcher.Invoke(new showPbzActionWorkerResultDelegate(showPbzActionWorkerResult), _mcPbzObjPassed);
        }

        /// <summary>
        /// Starts an integration of the current decomposition. The request is read, validated and
        /// pole-checked in that order. Because &amp;&amp; stops early, a failed read skips the
        /// later checks. The checkbox then chooses a numeric or a symbolic task.
        /// </summary>
        private void buttonAction_Click(object sender, RoutedEventArgs e)
        {
            MCOptions iXmlApp = MCOptions.getMainOptionElement();
            string tx = string.Empty;

            try
            {
                if (this.questionForCancellation()) return;

                if (getDataItem(out this.mcLocalIntPara) && validationCheck(this.mcLocalIntPara) && this.poleCheck(this.mcLocalIntPara))
                {
                    // init.
                    mcMatResult = null;
                    numDataResultArray = null;
                    fillLabelIntegral(this.mcLocalIntPara);
                    this.labelEqualResult.Visibility = Visibility.Hidden;
                    this.buttonViewResult.Visibility = Visibility.Hidden;
                    this.buttonViewDataResult.Visibility = Visibility.Hidden;
                    this.labelViewResult.Visibility = Visibility.Hidden;
                    this.labelViewResult.Content = string.Empty;
                    if (this.checkBoxNumeric.IsChecked == true)
                    {
                        MCNumericObjPassed _mcObjPassed = new MCNumericObjPassed();
                        _mcObjPassed.mcIntPara = mcLocalIntPara.getCopy();
                        // Both transfer objects share the window's decomposition result object,
                        // while the integration parameters are copied.
                        _mcObjPassed.mcPbzResultParaForIntegration = mcPbzResultParaForIntegration;

                        this.dialogIsEnabled(false);
                        this.numericActionWorker_Task = System.Threading.Tasks.Task.Factory.StartNew(() => this.numericActionWorker(_mcObjPassed), MCTask.cancellationToken);
                    }
                    else
                    {
                        MCSymbolicObjPassed _mcObjPassed = new MCSymbolicObjPassed();
                        _mcObjPassed.mcIntPara = mcLocalIntPara.getCopy();
                        _mcObjPassed.mcPbzResultParaForIntegration = mcPbzResultParaForIntegration;

                        this.dialogIsEnabled(false);
                        this.symbolicActionWorker_Task = System.Threading.Tasks.Task.Factory.StartNew(() => this.symbolicActionWorker(_mcObjPassed), MCTask.cancellationToken);
                    }
                }
                else
                {
                    // Any failed check undoes the variable swap that getDataItem may have made.
                    this.transferBackAbstractFct(this.mcLocalIntPara);
                }
            }
            catch (Exception ex)
            {
                this.dialogIsEnabled(true);
                this.transferBackAbstractFct(this.mcLocalIntPara);
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// Shows a numeric run's result on the UI thread. rc 0 with one row is a scalar taken from
        /// m[0,0]. More rows give a matrix or vector for the view button. Zero rows show nothing.
        /// Any other code gives a message with the exception text when there is one.
        /// </summary>
        private void showNumericActionWorkerResult(MCNumericObjPassed mcObjPassed)
        {
            try
            {
                dialogIsEnabled(true);
                this.transferBackAbstractFct(this.mcLocalIntPara);
                MCOptions iXmlApp = MCOptions.getMainOptionElement();

                if (mcObjPassed.rc == 0)
                {
                    numDataResultArray = mcObjPassed.numDataResultArray;
                    if (mcObjPassed.numResult.rows == 1)
                    {
                        MCScalar xRes = new MCScalar(mcObjPassed.numResult.m[0, 0]);
                        this.textBoxIntegral.Text = xRes.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                        this.buttonViewDataResult.Visibility = Visibility.Visible;
                        this.labelEqualResult.Visibility = Visibility.Visible;
                        this.labelViewResult.Visibility = Visibility.Visible;
                        this.labelViewResult.Content = xRes.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);

                        if (this.textBoxTarget.Text.Length > 0)
                        {
                            // A scalar result is stored under the target name after
                            // MCVarious.validationCheck. It overwrites a scalar of that name and
                            // removes a function or matrix with the same name.
                            xRes.name = this.textBoxTarget.Text;
                            if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, xRes))
                            {
                                MCScalar xMCScalar = this.localScalarList.Find(x => string.Compare(x.name, xRes.name) == 0);
                                if (xMCScalar == null) this.localScalarList.Add(xRes); else xRes.copyTo(xMCScalar);
                                this.localFctList.Remove(new MCFct(xRes.name));
                                this.localMatList.Remove(new MCMat(xRes.name));
                                this.fillComboBoxen();
                            }
                        }
                    }
                    else if (mcObjPassed.numResult.rows > 1)
                    {
                        MCMat xRes = new MCMat(mcObjPassed.numResult);
                        mcMatResult = xRes;
                        // For a matrix, only a short note goes into the text box. The values are
                        // shown through buttonViewResult and are also stored as a matrix under the
                        // target name.
                        this.textBoxIntegral.Text = "Ergebnis ist ein" + (xRes.isVector() ? " Vektor." : "e Matrix.");
                        this.buttonViewResult.Visibility = Visibility.Visible;
                        this.buttonViewResult.Content = "num. Ergebnis...";
                        this.buttonViewDataResult.Visibility = Visibility.Visible;

                        if (this.textBoxTarget.Text.Length > 0)
                        {
                            xRes.name = this.textBoxTarget.Text;
                            if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, xRes))
                            {
                                MCMat xMCMat = this.localMatList.Find(x => string.Compare(x.name, xRes.name) == 0);
                                if (xMCMat == null) this.localMatList.Add(xRes); else xRes.copyTo(xMCMat);
                                this.localScalarList.Remove(new MCScalar(xRes.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                                this.localFctList.Remove(new MCFct(xRes.name));
                                this.fillComboBoxen();
                            }
                        }
                    }
                }
                else if (mcObjPassed.excStr.Length == 0)
                {
                    MessageBox.Show("Numerische Integralberechnung kehrt mit Fehlercode zurück!" + System.Environment.NewLine + "[ rc = " + mcObjPassed.rc.ToString() + "]", "Fehler aufgetreten!");
                }
                else
                {
                    MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + mcObjPassed.excStr + "]" + System.Environment.NewLine + "rc=[" + mcObjPassed.rc.ToString() + "]", "Fehler");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// Shows a symbolic run's result on the UI thread. Cancellation anywhere in rcList wins,
        /// then an exception anywhere. After that comes the scalar result, summarised by one code,
        /// or the vector result, judged by every code in the list. Anything not handled ends in a
        /// listing of all codes.
        /// </summary>
        private void showSymbolicActionWorkerResult(MCSymbolicObjPassed mcObjPassed)
        {
            try
            {
                dialogIsEnabled(true);
                this.transferBackAbstractFct(this.mcLocalIntPara);
                MCOptions iXmlApp = MCOptions.getMainOptionElement();

                bool gotResult = false;
                if (mcObjPassed.rcList.Contains(MCIntegration.MCIntegrationReturnCode.CANCELLED_BY_USER))
                {
                    MessageBox.Show("Symbolische Integralberechnung kehrt mit Fehlercode rc=[" + MCIntegration.MCIntegrationReturnCode.CANCELLED_BY_USER.ToString() + "] zurück!", "Fehler aufgetreten!");
                    return;
                }
                else if (mcObjPassed.rcList.Contains(MCIntegration.MCIntegrationReturnCode.EXCEPTION))
                {
                    MessageBox.Show("Symbolische Integralberechnung kehrt " + (mcObjPassed.mcIntegrationVectorResult != null ? "in mindestens einer Komponente " : string.Empty) + "mit Fehlercode rc=[" + MCIntegration.MCIntegrationReturnCode.EXCEPTION.ToString() + "] zurück!\r\n\n" + mcObjPassed.excStr, "Exception!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    if (mcObjPassed.mcIntegrationScalarResult != null)
                    {
                        gotResult = true;
                        MCIntegrationResult xMCIntegrationResult = mcObjPassed.mcIntegrationScalarResult;
                        string builtResultStr = mcObjPassed.builtResultStr;
                        // The first code of a term other than NO_ERROR decides how the sum is shown
                        // and stored; NO_ERROR only when every term has it.
                        MCIntegration.MCIntegrationReturnCode xRc = mcObjPassed.rcList.Count > 0 ? mcObjPassed.rcList.FirstOrDefault(x => x != MCIntegration.MCIntegrationReturnCode.NO_ERROR, mcObjPassed.rcList[0]) : MCIntegration.MCIntegrationReturnCode.UNDEF;

                        // The summed text goes into the box before the code is checked. For
                        // example, rcList [NO_ERROR, VALUE_NOT_VALID] gives xRc VALUE_NOT_VALID,
                        // so the sum is stored as a function and a warning is shown. An empty list
                        // gives UNDEF and falls through to the listing of error codes.
                        this.textBoxIntegral.Text = builtResultStr;
                        if ((xRc == MCIntegration.MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR) || (xRc == MCIntegration.MCIntegrationReturnCode.VALUE_NOT_VALID))
                        {
                            // With no usable numeric value, the built antiderivative text is
                            // stored as a function even for a definite integral.
                            MCFct intResultFct = new MCFct(this.textBoxTarget.Text, builtResultStr);
                            if ((this.textBoxTarget.Text.Length > 0) && MCVarious.validationCheck(localScalarList, localMatList, localFctList, intResultFct))
                            {
                                MCFct xMCFct = this.localFctList.Find(x => string.Compare(x.name, intResultFct.name) == 0);
                                if (xMCFct == null) this.localFctList.Add(intResultFct); else intResultFct.copyTo(xMCFct);
                                this.localScalarList.Remove(new MCScalar(intResultFct.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                                this.localMatList.Remove(new MCMat(intResultFct.name));
                                this.fillComboBoxen();
                            }

                            if (xRc == MCIntegration.MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR)
                            {
                                MessageBox.Show("Das Integral konnte symbolisch nur als unbestimmtes Integral gelöst werden!" + System.Environment.NewLine +
                                    "Die Lösung des bestimmten Integral (mit eingesetzten Grenzen) liefert jedoch einen komplexen Wert, sodass kein reeller Zahlen-Wert als Ergebnis angegeben werden kann." + System.Environment.NewLine +
                                    "rc = [" + xRc.ToString() + "]");
                            }
                            else if (xRc == MCIntegration.MCIntegrationReturnCode.VALUE_NOT_VALID)
                            {
                                MessageBox.Show("Das Integral konnte symbolisch nur als unbestimmtes Integral gelöst werden!" + System.Environment.NewLine +
                                    "Die Lösung des bestimmten Integral (mit eingesetzten Grenzen) liefert jedoch einen Fehler, sodass kein Zahlen-Wert angegeben werden kann." + System.Environment.NewLine +
                                    "rc = [" + xRc.ToString() + "]");
                            }
                        }
                        else if ((xRc == MCIntegration.MCIntegrationReturnCode.NO_ERROR) || (xRc == MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION))
                        {
                            if (xRc == MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION)
                            {
                                MessageBox.Show("Das Integral konnte symbolisch ganz oder teilweise nicht gelöst werden!" + System.Environment.NewLine +
                                    "Die Lösung beinhaltet daher noch unberechnete Integrale. Für mit oberen und unteren Grenzen bestimmte Integrale schafft im Allgemeinen eine numerische Integration Abhilfe!" + System.Environment.NewLine +
                                    "rc = [" + xRc.ToString() + "]");
                            }

                            // resultValue is the sum of the values of the individual terms. It is
                            // shown only for a definite integral, which is then stored as a
                            // scalar, while an indefinite result is stored as a function of the
                            // built text.
                            MCScalar xRes = new MCScalar(xMCIntegrationResult.resultValue);
                            if (mcObjPassed.mcIntPara.isBestimmt)
                            {
                                this.labelEqualResult.Visibility = Visibility.Visible;
                                this.labelViewResult.Visibility = Visibility.Visible;
                                this.labelViewResult.Content = xRes.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                            }

                            if (this.textBoxTarget.Text.Length > 0)
                            {
                                if (!mcObjPassed.mcIntPara.isBestimmt)
                                {
                                    MCFct intResultFct = new MCFct(this.textBoxTarget.Text, builtResultStr);
                                    if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, intResultFct))
                                    {
                                        MCFct xMCFct = this.localFctList.Find(x => string.Compare(x.name, intResultFct.name) == 0);
                                        if (xMCFct == null) this.localFctList.Add(intResultFct); else intResultFct.copyTo(xMCFct);
                                        this.localScalarList.Remove(new MCScalar(intResultFct.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                                        this.localMatList.Remove(new MCMat(intResultFct.name));
                                        this.fillComboBoxen();
                                    }
                                }
                                else
                                {
                                    xRes.name = this.textBoxTarget.Text;
                                    if (MCVarious.validationCheck(localScalarList, localMatList, localFctList, xRes))
                                    {
                                        MCScalar xMCScalar = this.localScalarList.Find(x => string.Compare(x.name, xRes.name) == 0);
                                        if (xMCScalar == null) this.localScalarList.Add(xRes); else xRes.copyTo(xMCScalar);
                                        this.localFctList.Remove(new MCFct(xRes.name));
                                        this.localMatList.Remove(new MCMat(xRes.name));
                                        this.fillComboBoxen();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Any other summary code counts as no result, and the listing of error
                            // codes below is shown.
                            gotResult = false;
                        }
                    }
                    else if (mcObjPassed.mcIntegrationVectorResult != null)
                    {
                        gotResult = true;
                        MCIntegrationResult xMCIntegrationResult = mcObjPassed.mcIntegrationScalarResult;
                        List<MCIntegration.MCIntegrationReturnCode> rcList = mcObjPassed.rcList;

                        MCMat xRes = new MCMat(mcObjPassed.mcIntegrationVectorResult);
                        mcMatResult = xRes;
                        this.textBoxIntegral.Text = "Ergebnis ist ein" + (xRes.isVector() ? " Vektor." : "e Matrix.");
                        this.buttonViewResult.Visibility = Visibility.Visible;
                        this.buttonViewResult.Content = "sym. Ergebnis...";

                        // The matrix is stored and messages are shown if any entry has a usable
                        // code. Each kind of problem then gets one message with the number of
                        // entries that have it.
                        if (rcList.Contains(MCIntegration.MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR)
                            || rcList.Contains(MCIntegration.MCIntegrationReturnCode.VALUE_NOT_VALID)
                            || rcList.Contains(MCIntegration.MCIntegrationReturnCode.NO_ERROR)
                            || rcList.Contains(MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION))
                        {
                            xRes.name = this.textBoxTarget.Text;
                            if ((this.textBoxTarget.Text.Length > 0) && MCVarious.validationCheck(localScalarList, localMatList, localFctList, xRes))
                            {
                                MCMat xMCMat = this.localMatList.Find(x => string.Compare(x.name, xRes.name) == 0);
                                if (xMCMat == null) this.localMatList.Add(xRes); else xRes.copyTo(xMCMat);
                                this.localScalarList.Remove(new MCScalar(xRes.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                                this.localFctList.Remove(new MCFct(xRes.name));
                                this.fillComboBoxen();
                            }

                            if (rcList.Contains(MCIntegration.MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR))
                            {
                                MessageBox.Show("Das Integral konnte [" + rcList.Count(x => x == MCIntegration.MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR).ToString()
                                    + "] mal symbolisch nur als unbestimmtes Integral gelöst werden!" + System.Environment.NewLine +
                                    "Die Lösung des bestimmten Integral (mit eingesetzten Grenzen) liefert jedoch einen komplexen Wert, sodass kein reeller Zahlen-Wert als Ergebnis angegeben werden kann." + System.Environment.NewLine +
                                    "rc = [" + MCIntegration.MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR.ToString() + "]");
                            }
                            if (rcList.Contains(MCIntegration.MCIntegrationReturnCode.VALUE_NOT_VALID))
                            {
                                MessageBox.Show("Das Integral konnte [" + rcList.Count(x => x == MCIntegration.MCIntegrationReturnCode.VALUE_NOT_VALID).ToString()
                                    + "] mal symbolisch nur als unbestimmtes Integral gelöst werden!" + System.Environment.NewLine +
                                    "Die Lösung des bestimmten Integral (mit eingesetzten Grenzen) liefert jedoch einen Fehler, sodass kein Zahlen-Wert angegeben werden kann." + System.Environment.NewLine +
                                    "rc = [" + MCIntegration.MCIntegrationReturnCode.VALUE_NOT_VALID.ToString() + "]");
                            }
                            if (rcList.Contains(MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION))
                            {
                                MessageBox.Show("Das Integral konnte [" + rcList.Count(x => x == MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION).ToString()
                                    + "] mal symbolisch ganz oder teilweise nicht gelöst werden!" + System.Environment.NewLine +
                                    "Die Lösung beinhaltet daher noch unberechnete Integrale. Für mit oberen und unteren Grenzen bestimmte Integrale schafft im Allgemeinen eine numerische Integration Abhilfe!" + System.Environment.NewLine +
                                    "rc = [" + MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION.ToString() + "]");
                            }
                        }
                        else
                        {
                            gotResult = false;
                        }
                    }
                }

                // If excStr is empty, each collected code is listed with its index. Otherwise the
                // exception text is shown.
                if (!gotResult)
                {
                    if (mcObjPassed.excStr.Length == 0)
                    {
                        string rcAdvice = string.Empty;
                        for (int i = 0; i < mcObjPassed.rcList.Count; i++)
                        {
                            rcAdvice = rcAdvice + "\trc[" + i.ToString() + "] = " + mcObjPassed.rcList[i].ToString() + System.Environment.NewLine;
                        }
                        MessageBox.Show("Symbolische Integralberechnung kehrt mit [" + mcObjPassed.rcList.Count.ToString()
                            + "] Fehlercodes zurück!" + System.Environment.NewLine + System.Environment.NewLine + rcAdvice, "Fehler aufgetreten!");
                        return;
                    }
                    else
                    {
                        MessageBox.Show("Exception aufgetreten!\r\n\r\n" + mcObjPassed.excStr + System.Environment.NewLine, "Fehler");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + ex.Message + "]", "Fehler");
            }
        }

        /// <summary>
        /// Runs on a pool thread. It refreshes the evaluator's symbols and integrates the full
        /// decomposition string numerically. Tables and result come back through the out fields of
        /// the transfer object.
        /// </summary>
        private void numericActionWorker(object obj_para)
        {
            MCNumericObjPassed _mcObjPassed = (MCNumericObjPassed)obj_para;
            try
            {
                mcExpressionEval.fillSymbolList(localScalarList, localMatList, localFctList);
                // The integrand is set again from the shared decomposition result, so the numeric
                // run integrates the decomposition string itself.
                _mcObjPassed.mcIntPara.mcFct.fctStr = _mcObjPassed.mcPbzResultParaForIntegration.resultStr;
                _mcObjPassed.rc = MCIntegration.doNumericIntegration(mcExpressionEval, _mcObjPassed.mcIntPara, out _mcObjPassed.numDataResultArray, out _mcObjPassed.numResult);
            }
            catch (Exception ex)
            {
                _mcObjPassed.rc = MCTask.isOperationCanceledException(ex) ? MCIntegration.MCIntegrationReturnCode.CANCELLED_BY_USER : MCIntegration.MCIntegrationReturnCode.EXCEPTION;
                _mcObjPassed.excStr = ex.Message;
            }

            this.Dispatcher.Invoke(new showNumericActionWorkerResultDelegate(showNumericActionWorkerResult), _mcObjPassed);
        }

        /// <summary>
        /// Runs on a pool thread. Each leading-polynomial element and each fraction term is
        /// integrated on its own with the same parameter object, overwriting its function string
        /// every time. The results are summed as text with MCOP_PLUS and as a value in resultValue.
        /// For example, a result x + 1/(x−1) gives the text "0" + ∫x + ∫1/(x−1).
        /// </summary>
        private void symbolicActionWorker(object obj_para)
        {
            MCSymbolicObjPassed _mcObjPassed = (MCSymbolicObjPassed)obj_para;

            try
            {
                mcExpressionEval.fillSymbolList(localScalarList, localMatList, localFctList);

                MCIntegration.MCIntegrationReturnCode _subResult;

                // A fresh result object is created so that the term values can be added into its
                // resultValue.
                _mcObjPassed.mcIntegrationScalarResult = new MCIntegrationResult();
                _mcObjPassed.builtResultStr = "0";

                // den Teil leadingPolynom
                foreach (MCPolynomialElement iItem in _mcObjPassed.mcPbzResultParaForIntegration.leadingPolynom.elements)
                {
                    // reAssemble is given the polynomial's own variable t, so each element is
                    // turned back into a term in that variable before it is integrated.
                    _mcObjPassed.mcIntPara.mcFct.fctStr = iItem.reAssemble(_mcObjPassed.mcPbzResultParaForIntegration.leadingPolynom.t);
                    MCExpressionSimplify xMCExpressionSimplify = new MCExpressionSimplify(this.mcExpressionEval);
                    MCSymTab xSymTab = xMCExpressionSimplify.simplify(_mcObjPassed.mcIntPara.mcFct.fctStr);
                    // A term that simplifies to a scalar expression is integrated, and a matrix
                    // ends the run. A term that is neither is skipped without adding any code.
                    if (xSymTab.isScalar())
                    {
                        MCIntegrationResult _intermediateResult;
                        MCExpressionIntegration xMCExpressionIntegration = new MCExpressionIntegration(this.mcExpressionEval);
                        _subResult = MCIntegration.doSymbolicIntegration(xMCExpressionIntegration, _mcObjPassed.mcIntPara, out _intermediateResult);
                        _mcObjPassed.rcList.Add(_subResult);
                        if (_intermediateResult != null)
                        {
                            // For a definite integral the text with the bounds inserted is added,
                            // and otherwise the antiderivative text.
                            MCExpression.doOperation(out _mcObjPassed.builtResultStr, MCExpression.MCExprSymbolicOp.MCOP_PLUS, _mcObjPassed.builtResultStr
                                , _mcObjPassed.mcIntPara.isBestimmt ? _intermediateResult.bestimmtesIntegralResultStr : _intermediateResult.integralResultStr);
                            _mcObjPassed.mcIntegrationScalarResult.resultValue += _intermediateResult.resultValue;
                        }
                        else
                        {
                            // A missing intermediate result ends the whole run. The catch turns it
                            // into an EXCEPTION code with this message.
                            throw new Exception("Die Integrations-Funktion [" + MCExpression.limitedOnEPSL(_mcObjPassed.mcIntPara.mcFct.fctStr, 64) + "] lieferte einen Fehler und konnte nicht integriert werden!" + System.Environment.NewLine);
                        }
                    }
                    else if (xSymTab.isMatrix())
                    {
                        throw new Exception("Die Integrations-Funktion [" + MCExpression.limitedOnEPSL(_mcObjPassed.mcIntPara.mcFct.fctStr, 64) + "] liefert eine Matrix oder einen Vektor und kann hier in der Partialbruchzerlegung nicht integriert werden!" + System.Environment.NewLine);
                    }
                }

                // dann das Resultat resultFractionList
                foreach (MCExpressionPlausibility.MCPlbSumOperand jItem in _mcObjPassed.mcPbzResultParaForIntegration.resultFractionList)
                {
                    // Numerator and denominator are joined with MCOP_DIV into one integrand. This
                    // overwrites the string the previous term left in the shared parameters.
                    MCExpression.doOperation(out _mcObjPassed.mcIntPara.mcFct.fctStr, MCExpression.MCExprSymbolicOp.MCOP_DIV, jItem.numerator, jItem.denominator);
                    MCExpressionSimplify xMCExpressionSimplify = new MCExpressionSimplify(this.mcExpressionEval);
                    MCSymTab xSymTab = xMCExpressionSimplify.simplify(_mcObjPassed.mcIntPara.mcFct.fctStr);
                    if (xSymTab.isScalar())
                    {
                        MCIntegrationResult xMCIntegrationResult;
                        MCExpressionIntegration xMCExpressionIntegration = new MCExpressionIntegration(this.mcExpressionEval);
                        _subResult = MCIntegration.doSymbolicIntegration(xMCExpressionIntegration, _mcObjPassed.mcIntPara, out xMCIntegrationResult);
                        _mcObjPassed.rcList.Add(_subResult);
                        if (xMCIntegrationResult != null)
                        {
                            MCExpression.doOperation(out _mcObjPassed.builtResultStr, MCExpression.MCExprSymbolicOp.MCOP_PLUS, _mcObjPassed.builtResultStr
                                , _mcObjPassed.mcIntPara.isBestimmt ? xMCIntegrationResult.bestimmtesIntegralResultStr : xMCIntegrationResult.integralResultStr);
                            _mcObjPassed.mcIntegrationScalarResult.resultValue += xMCIntegrationResult.resultValue;
                        }
                        else
                        {
                            throw new Exception("Die Integrations-Funktion [" + MCExpression.limitedOnEPSL(_mcObjPassed.mcIntPara.mcFct.fctStr, 64) + "] lieferte einen Fehler und konnte nicht integriert werden!" + System.Environment.NewLine);
                        }
                    }
                    else if (xSymTab.isMatrix())
                    {
                        throw new Exception("Die Integrations-Funktion [" + MCExpression.limitedOnEPSL(_mcObjPassed.mcIntPara.mcFct.fctStr, 64) + "] liefert eine Matrix oder einen Vektor und kann hier in der Partialbruchzerlegung nicht integriert werden!" + System.Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancellation or any thrown error adds one final code to rcList and keeps its
                // message. Codes from terms that were already integrated stay in the list.
                _mcObjPassed.rcList.Add(MCTask.isOperationCanceledException(ex) ? MCIntegration.MCIntegrationReturnCode.CANCELLED_BY_USER : MCIntegration.MCIntegrationReturnCode.EXCEPTION);
                _mcObjPassed.excStr = ex.Message;
            }

            this.Dispatcher.Invoke(new showSymbolicActionWorkerResultDelegate(showSymbolicActionWorkerResult), _mcObjPassed);
        }

        /// <summary>
        /// Replaces the contents of the caller's lists with getCopy of each local item and leaves
        /// the window open. dialogDataChanged makes a later Cancel or close still report true.
        /// </summary>
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation()) return;

                pOrgFctList.Clear();
                pOrgMatList.Clear();
                pOrgScalarList.Clear();
                foreach (MCFct item in localFctList)
                {
                    pOrgFctList.Add(item.getCopy());
                }
                foreach (MCMat item in localMatList)
                {
                    pOrgMatList.Add(item.getCopy());
                }
                foreach (MCScalar item in localScalarList)
                {
                    pOrgScalarList.Add(item.getCopy());
                }
                dialogDataChanged = true;
            }
            catch
            {
                string err = "Bitte überprüfen Sie Ihre Eingaben!";
                MessageBox.Show(err, "Fehler");
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation()) return;

                localFctList.Clear();
                localMatList.Clear();
                localScalarList.Clear();
                // DialogResult is true only if Apply was used earlier. The local lists are cleared
                // first, so nothing from them is kept.
                DialogResult = dialogDataChanged;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.questionForCancellation()) return;

                // Unlike Apply, OK puts the local item objects themselves into the caller's lists.
                // Clearing the local lists afterwards only empties this window's List instances,
                // so the items stay in the caller's lists.
                pOrgFctList.Clear();
                pOrgMatList.Clear();
                pOrgScalarList.Clear();
                foreach (MCFct item in localFctList)
                {
                    pOrgFctList.Add(item);
                }
                foreach (MCMat item in localMatList)
                {
                    pOrgMatList.Add(item);
                }
                foreach (MCScalar item in localScalarList)
                {
                    pOrgScalarList.Add(item);
                }
                localFctList.Clear();
                localMatList.Clear();
                localScalarList.Clear();

                DialogResult = true;
                Close();
            }
            catch
            {
                string err = "Bitte überprüfen Sie Ihre Eingaben!";
                MessageBox.Show(err, "Fehler");
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                // F1 opens the help file at the keyword index entry for this dialog. Escape goes
                // through the Cancel handler with null event args.
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Partialbruchzerlegung");
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                buttonCancel_Click(sender, null);
            }
        }

        /// <summary>
        /// Typed delegates so Dispatcher.Invoke can pass each worker's transfer object to its
        /// result handler.
        /// </summary>
        private delegate void showPbzActionWorkerResultDelegate(MCPbzObjPassed objPassed);
        private delegate void showNumericActionWorkerResultDelegate(MCNumericObjPassed objPassed);
        private delegate void showSymbolicActionWorkerResultDelegate(MCSymbolicObjPassed objPassed);

        /// <summary>
        /// Set when each calculation starts and never cleared. questionForCancellation receives
        /// them to decide whether a calculation is still running.
        /// </summary>
        System.Threading.Tasks.Task numericActionWorker_Task;
        System.Threading.Tasks.Task symbolicActionWorker_Task;
        System.Threading.Tasks.Task pbzActionWorker_Task;
        System.Windows.Input.Cursor orgCursor;

        /// <summary>
        /// A close is cancelled when questionForCancellation returns true. Otherwise an earlier
        /// Apply makes the dialog result true, even when the window is closed from the title bar.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (this.questionForCancellation())
                {
                    e.Cancel = true;
                    return;
                }

                if (dialogDataChanged) this.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
    }
}
