/*
 * A WPF dialog that integrates a user-entered expression over a chosen variable, either
 * symbolically (with or without bounds) or numerically, and can store the result under a target
 * name. The constructor deep-copies the caller's scalar, matrix and function lists into local
 * lists. The combo boxes, the sub-dialogs, the expression evaluator and the worker tasks all work
 * on those local lists. buttonAction_Click reads the inputs through getDataItem and
 * validationCheck, then starts numericActionWorker or symbolicActionWorker as a Task off the UI
 * thread. Each worker fills a transfer object and hands it back through Dispatcher.Invoke to a
 * show method, which updates the controls and writes any named result into the local lists. Apply
 * copies the local lists into the caller's lists and keeps the dialog open, while OK moves the
 * local objects over and closes; the buttons, the variable double-click and window closing first
 * go through questionForCancellation.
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
    /// Interaction logic for MCWindowOpFctInt.xaml
    /// </summary>
    public partial class MCWindowOpFctInt : Window
    {
        /// <summary>
        /// Null lists are skipped while copying, which leaves the matching local list empty. The
        /// caller's lists are kept only as references, and their contents are replaced later by
        /// Apply or OK.
        /// </summary>
        public MCWindowOpFctInt( List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL )
        {
            InitializeComponent();

            // Loads the window icon from an image resource of the application through a pack URI.
            Uri iconUri = new Uri( "pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute );
            Icon = BitmapFrame.Create( iconUri );

            // Both task fields stay null until a calculation is started. questionForCancellation
            // hands them to MCTask.questionForCancellation as they are.
            numericActionWorker_Task = null; // not started yet!
            symbolicActionWorker_Task = null; // not started yet!
            // The original cursor is kept so that dialogIsEnabled(true) and a failed input check
            // can restore it after the wait cursor.
            orgCursor = this.Cursor;

            mcOpt = MCOptions.getMainOptionElement();
            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;

            localScalarList = new List<MCScalar>();
            localMatList = new List<MCMat>();
            localFctList = new List<MCFct>();
            // Only Apply sets this flag. Cancel and window closing use it to report DialogResult
            // true when the caller's lists were already overwritten.
            dialogDataChanged = false; // indicates data for return via ok button

            mcMatResult = null;
            // Holds the numeric settings taken from the options. The numeric-parameters dialog
            // edits this object, and getDataItem copies its numeric settings into every new
            // parameter set.
            mcIntParaForMethod = new MCIntegrationParameters();
            mcIntParaForMethod.getNumericsFromOptions( mcOpt );
            // Set only after a successful input check in buttonAction_Click. The result handlers
            // and the numeric data view read it afterwards.
            mcLocalIntPara = null;
            numDataResultArray = null;

            textBoxFct.fillGreek( MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL );
            textBoxFct.fillGreek( MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL );
            textBoxTarget.fillGreek( MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL );
            textBoxTarget.fillGreek( MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL );
            // set default 
            textBoxTarget.Text = "I_Fct";
            textBoxLowerBound.fillGreek( MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL );
            textBoxLowerBound.fillGreek( MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL );
            textBoxUpperBound.fillGreek( MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL );
            textBoxUpperBound.fillGreek( MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL );

            // Copies are made so that editing, swapping abstract functions and storing results
            // never touches the caller's objects until Apply or OK.
            if ( pOrgScalarList != null )
            {
                foreach ( MCScalar s in pOrgScalarList )
                {
                    localScalarList.Add( s.getCopy() );
                }
            }
            if ( pOrgFctList != null )
            {
                foreach ( MCFct f in pOrgFctList )
                {
                    localFctList.Add( f.getCopy() );
                }
            }
            if ( pOrgMatList != null )
            {
                foreach ( MCMat m in pOrgMatList )
                {
                    localMatList.Add( m.getCopy() );
                }
            }

            // The result controls stay hidden until a calculation gives something to show.
            labelEqualResult.Visibility = System.Windows.Visibility.Hidden;
            buttonViewResult.Visibility = System.Windows.Visibility.Hidden;
            buttonViewDataResult.Visibility = System.Windows.Visibility.Hidden;
            labelViewResult.Visibility = System.Windows.Visibility.Hidden;
            textBoxIntegral.Text = string.Empty;
            // The evaluator is built on the local lists. Both workers call fillSymbolList again
            // before each run, because sub-dialogs and stored results may have changed the lists
            // in between.
            mcExpressionEval = new MCExpressionEval( localScalarList, localMatList, localFctList );
        }

        #region private Data
        /// <summary>
        /// The caller's lists. Apply and OK clear them and refill them from the local lists.
        /// </summary>
        List<MCScalar> pOrgScalarList;
        List<MCMat> pOrgMatList;
        List<MCFct> pOrgFctList;

        /// <summary>
        /// Working copies shared by the combo boxes, the definition sub-dialogs, the evaluator and
        /// the worker tasks. Results stored under the target name are added here.
        /// </summary>
        List<MCScalar> localScalarList;
        List<MCMat> localMatList;
        List<MCFct> localFctList;

        /// <summary>
        /// True once Apply has written the local lists into the caller's lists.
        /// </summary>
        bool dialogDataChanged;

        /// <summary>
        /// Holds the last vector or matrix result, for display by buttonViewResult. It is reset to
        /// null at the start of every calculation.
        /// </summary>
        MCMat mcMatResult;

        MCOptions mcOpt;
        MCExpressionEval mcExpressionEval;
        MCIntegrationParameters mcIntParaForMethod;
        /// <summary>
        /// Parameter set of the last calculation that passed the input checks. The worker gets a
        /// copy, and this one stays with the UI thread.
        /// </summary>
        MCIntegrationParameters mcLocalIntPara; // completetly read data
        /// <summary>
        /// Tables returned by numeric integration, for buttonViewDataResult. They are set only when
        /// the numeric run returns NO_ERROR.
        /// </summary>
        double[][,] numDataResultArray;

        /// <summary>
        /// Tasks of the running or last numeric and symbolic calculation. questionForCancellation
        /// inspects them before most actions.
        /// </summary>
        Task numericActionWorker_Task;
        Task symbolicActionWorker_Task;

        /// <summary>
        /// Cursor restored when the dialog is re-enabled.
        /// </summary>
        Cursor orgCursor;
        #endregion

        #region Event Handler

        /// <summary>
        /// Index 0 of both combo boxes is the placeholder entry, so after loading neither a
        /// variable nor a function is chosen.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                fillComboBoxen();
                comboBoxVariable.SelectedIndex = 0;
                comboBoxFct.SelectedIndex = 0;
            }
            catch ( Exception excp )
            {
                MessageBox.Show( "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + excp.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation );
            }
        }

        /// <summary>
        /// Rebuilds both combo boxes from the local lists and puts the placeholder first. Scalars
        /// and functions marked IS_ABSTRACT go into the variable box, and functions marked
        /// DO_SUBSTITUTE go into the function box; other functions appear in neither. The previous
        /// selections and the typed function text are saved as strings first and then put back.
        /// </summary>
        private void fillComboBoxen()
        {
            // protect
            string keepFct = textBoxFct.Text;
            // The selections are stored as item text, because Items.Clear discards the old item
            // objects and the new items are new strings.
            string keepVar = comboBoxVariable.SelectedItem == null ? string.Empty : comboBoxVariable.SelectedItem.ToString();
            string keepFctSel = comboBoxFct.SelectedItem == null ? string.Empty : comboBoxFct.SelectedItem.ToString();
            // fill
            comboBoxVariable.Items.Clear();
            comboBoxFct.Items.Clear();
            comboBoxVariable.Items.Add( "<keine Auswahl>" );
            comboBoxFct.Items.Add( "<keine Auswahl>" );
            foreach ( MCScalar s in localScalarList )
            {
                comboBoxVariable.Items.Add( s.name );
            }
            foreach ( MCFct f in this.localFctList )
            {
                // Abstract functions can serve as the integration variable. getDataItem swaps such
                // a function for a scalar of the same name for the duration of a calculation.
                if ( f.mcFctAbstract == MCFct.MCFctAbstract.IS_ABSTRACT )
                {
                    comboBoxVariable.Items.Add( f.name );
                }
                else if ( f.mcFctAbstract == MCFct.MCFctAbstract.DO_SUBSTITUTE )
                {
                    comboBoxFct.Items.Add( f.name );
                }
            }
            // restore
            comboBoxVariable.SelectedItem = keepVar;
            comboBoxFct.SelectedItem = keepFctSel;
            // The text box is restored last, because restoring the comboBoxFct selection can fire
            // comboBoxFct_SelectionChanged, which overwrites textBoxFct with the stored
            // definition. This order keeps the user's edited text.
            textBoxFct.Text = keepFct;
        }

        /// <summary>
        /// Copies the definition text of the chosen function into textBoxFct, so the expression is
        /// integrated rather than the function name. Index 0 is the placeholder and is ignored. The
        /// lookup uses string.Compare without options, which is case-sensitive and culture-aware.
        /// </summary>
        private void comboBoxFct_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            try
            {
                if ( comboBoxFct.SelectedIndex > 0 && ( comboBoxFct.SelectedItem != null ) )
                {
                    string fctName = comboBoxFct.SelectedItem.ToString();
                    MCFct f = localFctList.Find( x => string.Compare( x.name, fctName ) == 0 );
                    if ( f == null )
                    {
                        MessageBox.Show( "Die ausgewählte Funktion konnte nicht gefunden werden!", "Datenfehler!" );
                        return;
                    }
                    textBoxFct.Text = f.fctStr;
                }
            }
            catch ( Exception excp )
            {
                MessageBox.Show( "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + excp.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation );
            }
        }

        /// <summary>
        /// Applies the selected function again, for example after the user has edited the text box.
        /// Passing null for the event args works because the handler never reads them.
        /// </summary>
        private void comboBoxFct_MouseDoubleClick( object sender, MouseButtonEventArgs e )
        {
            comboBoxFct_SelectionChanged( sender, null );
        }

        /// <summary>
        /// Opens a definition dialog for the name shown in the variable box. Functions listed
        /// there, which are the abstract ones, get the function dialog, and every other name gets
        /// the scalar dialog. Both dialogs edit the local lists directly, and the boxes are rebuilt
        /// only when the dialog returns true.
        /// </summary>
        private void comboBoxVariable_MouseDoubleClick( object sender, MouseButtonEventArgs e )
        {
            try
            {
                if ( questionForCancellation() )
                {
                    return;
                }
                string name = comboBoxVariable.Text; // selected item not valid here!                
                Window dlg = null;
                if ( this.localFctList.Find( x => string.Compare( x.name, name ) == 0 ) != null )
                {
                    dlg = new MCWindowDefFct( this.localScalarList, this.localMatList, this.localFctList, name );
                }
                else
                {
                    dlg = new MCWindowDefScalar( this.localScalarList, this.localMatList, this.localFctList, name );
                }
                // ShowDialog returns a nullable bool. Once a modal WPF window has closed it holds
                // true or false, so the cast gets a value.
                if ( dlg != null && ( bool ) dlg.ShowDialog() )
                {
                    fillComboBoxen();
                }
            }
            catch ( Exception excp )
            {
                MessageBox.Show( "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + excp.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation );
            }
        }

        /// <summary>
        /// Builds the label that precedes the result. A definite integral with bounds 0 and 1 over
        /// x gives the form Int(f,x)[0,1] =, and an indefinite one gives Int(f,x) =. The function
        /// text is passed through limitedOnEPSL with a limit of 32, and the bounds use the display
        /// precision.
        /// </summary>
        private void fillLabelIntegral( MCIntegrationParameters cp )
        {
            MCOptions mcOpt = MCOptions.getMainOptionElement();
            if ( cp.isBestimmt )
            {
                labelIntegral.Content = "Int(" + MCExpression.limitedOnEPSL( cp.mcFct.fctStr, 32 ) + ","
                    + cp.variable.name + ")[" + cp.a.getValueAsStringToShow( MCOptions.MCPrecision.DISPLAY, true ) + ","
                    + cp.b.getValueAsStringToShow( MCOptions.MCPrecision.DISPLAY, true ) + "] =";
            }
            else
            {
                labelIntegral.Content = "Int(" + MCExpression.limitedOnEPSL( cp.mcFct.fctStr, 32 ) + ","
                    + cp.variable.name + ") =";
            }
        }

        /// <summary>
        /// Builds a fresh parameter set from the controls. It collects every problem into one
        /// message instead of stopping at the first, and returns true only when the message is
        /// empty. As a side effect, an abstract function chosen as variable is removed from
        /// localFctList and replaced by a real intermediate scalar of the same name.
        /// transferBackAbstractFct undoes this swap, both on failure and after the calculation.
        /// </summary>
        private bool getDataItem( out MCIntegrationParameters cp )
        {
            string mess = string.Empty;
            MCSymTab mcSymTab = null;
            string str;
            int cnt = 0;

            cp = new MCIntegrationParameters();
            // The numeric settings are copied from mcIntParaForMethod, so later edits in the
            // numeric-parameters dialog reach only the next run.
            cp.getNumericOptionParametersFrom( mcIntParaForMethod );

            // prepare Fct
            cp.mcFct = new MCFct( "IntFct", MCExpression.prepareForProcessing( textBoxFct.Text ) );

            // The function is wrapped as IntFct after prepareForProcessing, and validationCheck
            // later requires it to be of the substitutable kind. The variable comes from
            // SelectedItem. With the placeholder chosen, its text matches no scalar or function,
            // which is reported as no valid variable.
            string varName = comboBoxVariable.SelectedItem == null ? string.Empty : comboBoxVariable.SelectedItem.ToString();
            cp.variable = localScalarList.Find( x => string.Compare( x.name, varName ) == 0 );
            if ( cp.variable == null )
            {
                // try abstract functions
                cp.mcAbFct = localFctList.Find( x => string.Compare( x.name, varName ) == 0 );
                if ( cp.mcAbFct == null )
                {
                    mess += "- ungültige oder keine Variable ausgewählt.\r\n";
                }
                else
                {
                    // Swap for the duration of the calculation: the evaluator then treats the name
                    // as a plain scalar variable.
                    localFctList.Remove( cp.mcAbFct );
                    cp.variable = new MCScalar( varName, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL );
                    localScalarList.Add( cp.variable );
                }
            }
            // A scalar that reports a fixed value is switched by setToUsableVariable before it
            // serves as the integration variable. Only the local copy is changed.
            if ( cp.variable?.isFixValue() ?? false )
            {
                cp.variable.setToUsableVariable();
            }
            // prepare bounds
            str = MCExpression.prepareForProcessing( textBoxLowerBound.Text );
            // An empty bound increases cnt, which the symbolic branch below uses to decide between
            // a definite and an indefinite integral. With the numeric method selected, an empty
            // bound is an error.
            if ( str.Length > 0 )
            {
                try
                {
                    // eval throws on text it cannot read, and the catch turns that into a message
                    // line. A readable result must also be a real scalar.
                    mcSymTab = mcExpressionEval.eval( str, 0 );
                    if ( !mcSymTab.isRealScalar() )
                    {
                        mess += "- untere Grenze ist kein reeller Skalar.\r\n";
                    }
                    else
                    {
                        cp.a = mcSymTab.mcScalar.getCopy();
                        // The bound keeps a string value taken from the typed text through
                        // assignStrValue, alongside the evaluated number.
                        cp.a.str_value = MCIntegrationParameters.assignStrValue( str );
                    }
                }
                catch
                {
                    mess += "- untere Grenze nicht lesbar.\r\n";
                }
            }
            else
            {
                if ( checkBoxNumeric.IsChecked ?? false )
                {
                    mess += "- Es ist ein numerisches Verfahren angewählt, aber keine untere Grenze eingegeben.\r\n";
                }
                // Counts the missing lower bound.
                ++cnt;
            }
            str = MCExpression.prepareForProcessing( textBoxUpperBound.Text );
            if ( str.Length > 0 )
            {
                try
                {
                    mcSymTab = mcExpressionEval.eval( str, 0 );
                    if ( !mcSymTab.isRealScalar() )
                    {
                        mess += "- obere Grenze ist kein reeller Skalar.\r\n";
                    }
                    else
                    {
                        cp.b = mcSymTab.mcScalar.getCopy();
                        cp.b.str_value = MCIntegrationParameters.assignStrValue( str );
                    }
                }
                catch
                {
                    mess += "- obere Grenze nicht lesbar.\r\n";
                }
            }
            else
            {
                if ( checkBoxNumeric.IsChecked ?? false )
                {
                    mess += "- Es ist ein numerisches Verfahren angewählt, aber keine obere Grenze eingegeben.\r\n";
                }
                // Counts the missing upper bound.
                ++cnt;
            }
            // numeric or symbolic now
            if ( checkBoxNumeric.IsChecked == false )
            {
                // The symbolic choice depends on cnt. With 0, both bounds are given and isBestimmt
                // keeps the value set by the MCIntegrationParameters constructor. With 1, for
                // example lower 0 and upper empty, the intent is unclear and an error is reported.
                // With 2, isBestimmt is set false and the integral is indefinite. The numeric
                // branch has already reported missing bounds above.
                cp.method = MCIntegrationParameters.MCIntegrationMethod.symbolisch;
                if ( cnt == 1 )
                {
                    mess += "- Es ist nicht klar, ob das Integral symbolisch mit oder ohne Grenzen berechnet werden soll! Es ist nur eine Grenze angegeben.\r\n";
                }
                else if ( cnt == 2 )
                {
                    cp.isBestimmt = false;
                }
            }
            if ( mess.Length > 0 )
            {
                MessageBox.Show( "Bitte prüfen Sie Ihre Eingaben! :\r\nEs konnten nicht alle Felder fehlerfrei eingelesen werden! :\r\n\r\n" + mess, "Fehler" );
            }
            // On false, the caller has to undo the abstract-function swap, since it may already
            // have happened.
            return mess.Length == 0;
        }

        /// <summary>
        /// Checks the parameter set before a run, for symbolic runs as well. The interval count
        /// must lie between 1 and 1024, and the method must be valid; only then is n adjusted. The
        /// function must be non-empty and substitutable, and a variable must exist. All problems
        /// are shown together, and the result is false when any was found or an exception occurred.
        /// </summary>
        private bool validationCheck( MCIntegrationParameters mcIntPara )
        {
            string mess = string.Empty;
            bool res = true;

            try
            {
                if ( mcIntPara.n < 1 )
                {
                    mess += "- Die Anzahl der Intervalle ist zu klein! - das Minimum ist [" + 1.ToString() + "].\r\n";
                }
                if ( mcIntPara.n > 1024 )
                {
                    mess += "- Die Anzahl der Intervalle ist zu groß!- das Maximum ist [" + 1024.ToString() + "].\r\n";
                }
                if ( !mcIntPara.hasValidMethod() )
                {
                    mess += "- Fehler in der angewählten Integrationsmethode! - es wurde [" + mcIntPara.method.ToString() + "] angewählt.\r\n";
                }
                // no mess means number of intervals ok!
                if ( mess.Length == 0 )
                {
                    // n is passed by ref, so the parameter set is changed in place to a count that
                    // alterIntervalsToCorrectValue accepts for the chosen method. This happens
                    // only after the range and method checks have passed.
                    MCIntegrationParameters.alterIntervalsToCorrectValue( mcIntPara.method, ref mcIntPara.n );
                }
                // functions and scalars
                if ( mcIntPara.mcFct == null || mcIntPara.mcFct.fctStr.Length == 0 || mcIntPara.mcFct.mcFctAbstract != MCFct.MCFctAbstract.DO_SUBSTITUTE )
                {
                    mess += "- Die Funktion ist ungültig!\r\n";
                }
                // Null here means no scalar and no abstract function matched the chosen name in
                // getDataItem.
                if ( mcIntPara.variable == null )
                {
                    mess += "- Die angewählte Integrationsvariable ist ungültig!\r\n";
                }
                // throw mess
                if ( mess.Length > 0 )
                {
                    MessageBox.Show( "Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + mess, "Fehler" );
                    res = false;
                }
            }
            catch ( Exception excp )
            {
                MessageBox.Show( "Exception aufgetreten!\r\n\r\n[" + excp.Message + "]", "Fehler" );
                // An exception counts as a failed check, so the calculation is not started.
                return false;
            }

            return res;
        }

        /// <summary>
        /// Reverses the swap made in getDataItem: the abstract function goes back into localFctList
        /// and the temporary scalar is removed. A null parameter set or a set without a swapped
        /// function does nothing. Both fields are cleared, so a second call on the same object has
        /// no effect, and after a swapped run mcLocalIntPara.variable is null.
        /// </summary>
        private void transferBackAbstractFct( MCIntegrationParameters mcIntPara )
        {
            if ( mcIntPara?.mcAbFct != null )
            {
                localFctList.Add( mcIntPara.mcAbFct );
                localScalarList.Remove( mcIntPara.variable );
                mcIntPara.mcAbFct = null;
                mcIntPara.variable = null;
            }
        }

        /// <summary>
        /// The dialog edits mcIntParaForMethod in place. Its values are copied into the parameter
        /// set at the next press of the action button.
        /// </summary>
        private void buttonNumericParameters_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                if ( questionForCancellation() )
                {
                    return;
                }
                MCWindowOpFctIntNumericParameters dlg = new MCWindowOpFctIntNumericParameters( mcIntParaForMethod );
                dlg.ShowDialog();
            }
            catch ( Exception excp )
            {
                MessageBox.Show( excp.Message, "Exception!" );
            }
        }

        /// <summary>
        /// Opens the function definition dialog for the selected entry's text, which is the
        /// placeholder text when nothing has been chosen. The boxes are rebuilt when the dialog
        /// returns true.
        /// </summary>
        private void buttonDefFct_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                if ( questionForCancellation() )
                {
                    return;
                }
                string fctName = comboBoxFct.SelectedItem == null ? string.Empty : comboBoxFct.SelectedItem.ToString();
                MCWindowDefFct dlg = new MCWindowDefFct( this.localScalarList, this.localMatList, this.localFctList, fctName );
                if ( dlg != null && ( bool ) dlg.ShowDialog() )
                {
                    fillComboBoxen();
                }
            }
            catch ( Exception excp )
            {
                MessageBox.Show( "Exception aufgetreten!\r\n\r\n[" + excp.Message + "]", "Fehler" );
            }
        }

        /// <summary>
        /// mcMatResult is set only by vector or matrix results, numeric or symbolic, so a scalar
        /// result leaves nothing to show here.
        /// </summary>
        private void buttonViewResult_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                if ( questionForCancellation() )
                {
                    return;
                }
                if ( mcMatResult != null )
                {
                    MCWindowDefMatrixData dlg = new MCWindowDefMatrixData( this.localScalarList, this.localMatList, this.localFctList, mcMatResult );
                    dlg.ShowDialog();
                    dlg.Dispose();
                }
                else
                {
                    MessageBox.Show( "Es liegen noch keine Daten vor!", "Hinweis!" );
                }
            }
            catch ( Exception excp )
            {
                MessageBox.Show( "Exception aufgetreten!\r\n\r\n[" + excp.Message + "]", "Fehler" );
            }
        }

        /// <summary>
        /// numDataResultArray is set only after a successful numeric run. The null-conditional
        /// index treats a null array as having no data.
        /// </summary>
        private void buttonViewDataResult_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                if ( questionForCancellation() )
                {
                    return;
                }
                if ( numDataResultArray?[0] != null )
                {
                    // here Romberg has to do a check no triangle can yet be displayed
                    if ( mcLocalIntPara.method == MCIntegrationParameters.MCIntegrationMethod.Romberg && numDataResultArray[0].GetLength( 0 ) != numDataResultArray[0].GetLength( 1 ) )
                    {
                        MessageBox.Show( "Die Daten des Romberg-Verfahrens können nicht angezeigt werden. Das Dreiecksschema ist noch nicht berechnet worden!", "Hinweis!" );
                        return;
                    }
                    MCWindowOpFctIntNumericOverview dlg = new MCWindowOpFctIntNumericOverview( mcLocalIntPara, numDataResultArray );
                    dlg.ShowDialog();
                    dlg.Dispose();
                }
                else
                {
                    MessageBox.Show( "Es liegen noch keine Daten einer numerischen Berechnung vor!", "Hinweis!" );
                }
            }
            catch ( Exception excp )
            {
                MessageBox.Show( "Exception aufgetreten!\r\n\r\n[" + excp.Message + "]", "Fehler" );
            }
        }

        /// <summary>
        /// Locks the main input boxes and shows the wait cursor during a calculation. The other
        /// buttons stay clickable and are guarded by questionForCancellation instead. Each call
        /// also resets MCTask's cancellation source and token, and the task started right after
        /// dialogIsEnabled(false) receives the token read after this reset.
        /// </summary>
        private void dialogIsEnabled( bool isEn )
        {
            comboBoxFct.IsEnabled = isEn;
            comboBoxVariable.IsEnabled = isEn;
            checkBoxNumeric.IsEnabled = isEn;
            this.Cursor = isEn ? orgCursor : Cursors.Wait;
            MCTask.resetCtsAndToken();
        }

        /// <summary>
        /// Returns true when the requested action must not go on. The numeric task is asked first
        /// with an empty message. Because of the short-circuit, the symbolic task and its message
        /// are consulted only when that first call does not return true.
        /// </summary>
        private bool questionForCancellation()
        {
            string message = "Angewählter Vorgang nicht möglich! Symbolische Berechnung dauert noch an!\r\n\r\nSoll die Berechnung abgebrochen werden?";
            return MCTask.questionForCancellation( numericActionWorker_Task, string.Empty ) == true || MCTask.questionForCancellation( symbolicActionWorker_Task, message ) == true;
        }

        /// <summary>
        /// Starts a calculation. Inputs are read and checked first; on failure the cursor is
        /// restored and any abstract-function swap is undone. Only valid input replaces
        /// mcLocalIntPara and clears the old results and result controls. The worker receives a
        /// copy of the parameter set while mcLocalIntPara stays with the UI thread.
        /// </summary>
        private void buttonAction_Click( object sender, RoutedEventArgs e )
        {
            MCOptions mcOpt = MCOptions.getMainOptionElement();
            string exceptionStr = string.Empty;
            MCIntegrationParameters newIntPara = null;
            try
            {
                if ( questionForCancellation() )
                {
                    return;
                }
                if ( !getDataItem( out newIntPara ) || !validationCheck( newIntPara ) )
                {
                    // getDataItem may already have swapped an abstract function even when it
                    // reports an error, so the swap is undone here.
                    this.Cursor = orgCursor;
                    transferBackAbstractFct( newIntPara );
                    return;
                }
                mcLocalIntPara = newIntPara;
                mcMatResult = null;
                numDataResultArray = null;
                fillLabelIntegral( mcLocalIntPara );
                labelEqualResult.Visibility = System.Windows.Visibility.Hidden;
                buttonViewResult.Visibility = System.Windows.Visibility.Hidden;
                buttonViewDataResult.Visibility = System.Windows.Visibility.Hidden;
                labelViewResult.Visibility = System.Windows.Visibility.Hidden;
                labelViewResult.Content = string.Empty;
                // Only an explicit true selects the numeric worker. An unchecked or indeterminate
                // box runs the symbolic worker.
                if ( checkBoxNumeric.IsChecked == true )
                {
                    MCNumericObjPassed mcObjPassed = new MCNumericObjPassed();
                    mcObjPassed.mcIntPara = mcLocalIntPara.getCopy();
                    // different thread and not UI
                    dialogIsEnabled( false );
                    // The worker runs on a thread-pool thread. Its result comes back to the UI
                    // thread through Dispatcher.Invoke at the end of numericActionWorker.
                    numericActionWorker_Task = Task.Factory.StartNew
                        ( () => numericActionWorker( mcObjPassed ), MCTask.cancellationToken );
                }
                else
                {
                    MCSymbolicObjPassed mcObjPassed = new MCSymbolicObjPassed();
                    mcObjPassed.mcIntPara = mcLocalIntPara.getCopy();
                    // different thread and not UI
                    dialogIsEnabled( false );
                    symbolicActionWorker_Task = Task.Factory.StartNew
                        ( () => symbolicActionWorker( mcObjPassed ), MCTask.cancellationToken );
                }
            }
            catch ( Exception excp )
            {
                // If starting fails, the dialog is unlocked again and the swap is undone, because
                // no result handler will run to do it.
                dialogIsEnabled( true );
                transferBackAbstractFct( newIntPara );
                MessageBox.Show( "Exception aufgetreten!\r\n\r\n[" + excp.Message + "]", "Fehler" );
            }
        }

        private delegate void showNumericActionWorkerResultDelegate( MCNumericObjPassed objPassed );
        /// <summary>
        /// Transfer object written by the numeric worker thread and read on the UI thread after
        /// Dispatcher.Invoke. rc stays UNDEF until the integration or the catch sets it.
        /// </summary>
        class MCNumericObjPassed
        {
            public MCIntegrationParameters mcIntPara;
            public double[][,] numDataResultArray;
            public MCMat numResult;
            public MCIntegration.MCIntegrationReturnCode rc;
            public string excStr;
            public MCNumericObjPassed()
            {
                mcIntPara = null;
                numDataResultArray = null;
                numResult = null;
                rc = MCIntegration.MCIntegrationReturnCode.UNDEF;
                excStr = string.Empty;
            }
        }
        /// <summary>
        /// Runs on the UI thread after the numeric worker has finished. It always unlocks the
        /// dialog and undoes the abstract-function swap first. On NO_ERROR, a one-row result is
        /// shown as a scalar and a result with more rows becomes mcMatResult. Any other code gives
        /// a message, and excStr tells a plain error code apart from an exception or cancellation.
        /// </summary>
        private void showNumericActionWorkerResult( MCNumericObjPassed mcObjPassed )
        {
            string exceptionStr = string.Empty;

            try
            {
                dialogIsEnabled( true );
                transferBackAbstractFct( mcLocalIntPara );
                MCOptions mcOpt = MCOptions.getMainOptionElement();

                if ( mcObjPassed.rc == MCIntegration.MCIntegrationReturnCode.NO_ERROR ) // no exception
                {
                    // The data tables are kept only for a successful run, which is what
                    // buttonViewDataResult relies on.
                    numDataResultArray = mcObjPassed.numDataResultArray; // prepare for view

                    // A 1x1 result matrix is shown as a number. For example, the integral of x
                    // over [0,2] gives rows == 1 and m[0,0] == 2.
                    if ( mcObjPassed.numResult.rows == 1 )
                    {
                        MCScalar rScal = new MCScalar( mcObjPassed.numResult.m[0, 0] );
                        textBoxIntegral.Text = rScal.getValueAsStringToShow( MCOptions.MCPrecision.DISPLAY, false );
                        buttonViewDataResult.Visibility = System.Windows.Visibility.Visible;
                        labelEqualResult.Visibility = System.Windows.Visibility.Visible;
                        labelViewResult.Visibility = System.Windows.Visibility.Visible;
                        labelViewResult.Content = rScal.getValueAsStringToShow( MCOptions.MCPrecision.DISPLAY, false );
                        // With a target name, the scalar is checked by MCVarious.validationCheck
                        // against all three lists. It is then added, or copied into an existing
                        // scalar of that name. Function and matrix entries of the same name are
                        // removed, so the name ends up in one list only.
                        if ( textBoxTarget.Text.Length > 0 ) // result name given
                        {
                            rScal.name = textBoxTarget.Text;
                            if ( MCVarious.validationCheck( this.localScalarList, this.localMatList, this.localFctList, rScal ) )
                            {
                                MCScalar s = localScalarList.Find( x => ( string.Compare( x.name, rScal.name ) == 0 ) );
                                if ( s == null ) // not fond insert new entry
                                {
                                    this.localScalarList.Add( rScal );
                                }
                                else // overwrite existing entry
                                {
                                    rScal.copyTo( s );
                                }
                                // Remove is given a new object that carries only the name. Which
                                // entry it matches depends on the Equals implementation of MCFct
                                // and MCMat.
                                localFctList.Remove( new MCFct( rScal.name ) );
                                localMatList.Remove( new MCMat( rScal.name ) );
                                fillComboBoxen();
                            }
                        }
                    }
                    else if ( mcObjPassed.numResult.rows > 1 )
                    {
                        // More than one row means a vector or matrix. It is kept in mcMatResult
                        // for the view button and stored under the target name in the same way as
                        // a scalar.
                        MCMat rMat = new MCMat( mcObjPassed.numResult );
                        mcMatResult = rMat;
                        textBoxIntegral.Text = "Ergebnis ist ein" + ( ( rMat.isVector() ) ? " Vektor." : "e Matrix." );
                        buttonViewResult.Visibility = System.Windows.Visibility.Visible;
                        buttonViewResult.Content = "num. Ergebnis...";
                        buttonViewDataResult.Visibility = System.Windows.Visibility.Visible;
                        if ( textBoxTarget.Text.Length > 0 ) // result name given
                        {
                            rMat.name = textBoxTarget.Text;
                            if ( MCVarious.validationCheck( this.localScalarList, this.localMatList, this.localFctList, rMat ) )
                            {
                                MCMat m = localMatList.Find( x => ( string.Compare( x.name, rMat.name ) == 0 ) );
                                if ( m == null ) // not found insert new entry
                                {
                                    this.localMatList.Add( rMat );
                                }
                                else // overwrite existing entry
                                {
                                    rMat.copyTo( m );
                                }
                                localScalarList.Remove( new MCScalar( rMat.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL ) );
                                localFctList.Remove( new MCFct( rMat.name ) );
                                fillComboBoxen();
                            }
                        }
                    }
                }
                else if ( mcObjPassed.excStr.Length == 0 ) // no exception code error
                {
                    // A return code other than NO_ERROR with no exception text is reported as an
                    // error code. Cancellation and exceptions both carry excStr and take the next
                    // branch.
                    MessageBox.Show( "Numerische Integralberechnung kehrt mit Fehlercode zurück!\r\n[ rc = " + mcObjPassed.rc.ToString() + "]", "Fehler aufgetreten!" );
                }
                else // exception
                {
                    MessageBox.Show( "Exception aufgetreten!\r\n\r\n[" + mcObjPassed.excStr + "]\r\nrc=[" + mcObjPassed.rc.ToString() + "]", "Fehler" );
                }
            }
            catch ( Exception excp )
            {
                MessageBox.Show( "Exception aufgetreten!\r\n\r\n[" + excp.Message + "]", "Fehler" );
            }
        }

        private delegate void showSymbolicActionWorkerResultDelegate( MCSymbolicObjPassed objPassed );
        /// <summary>
        /// Transfer object of the symbolic worker. rcList gets one code for a scalar integration or
        /// one code per vector component, and the catch may append one more. At most one of the
        /// scalar and vector results is filled.
        /// </summary>
        class MCSymbolicObjPassed
        {
            public MCIntegrationParameters mcIntPara;
            public MCIntegrationResult mcIntegrationScalarResult;
            public MCMat mcIntegrationVectorResult;
            public List<MCIntegration.MCIntegrationReturnCode> rcList;
            public string excStr;
            public MCSymbolicObjPassed()
            {
                mcIntPara = null;
                mcIntegrationScalarResult = null;
                mcIntegrationVectorResult = null;
                rcList = new List<MCIntegration.MCIntegrationReturnCode>();
                excStr = string.Empty;
            }
        }
        /// <summary>
        /// Runs on the UI thread after the symbolic worker. After unlocking the dialog and undoing
        /// the swap, it checks in a set order. Cancellation ends with a message, then an exception
        /// in any component does the same. After that comes the scalar result, then the vector
        /// result. When neither yields a usable code, hasResult stays false and all codes are
        /// listed.
        /// </summary>
        private void showSymbolicActionWorkerResult( MCSymbolicObjPassed mcObjPassed )
        {
            string exceptionStr = string.Empty;
            try
            {
                dialogIsEnabled( true );
                transferBackAbstractFct( mcLocalIntPara );
                MCOptions mcOpt = MCOptions.getMainOptionElement();
                MCIntegration.MCIntegrationReturnCode rcSum;
                bool hasResult = false;
                // Checked before everything else, so a cancelled run never shows partial results.
                if ( mcObjPassed.rcList.Contains( MCIntegration.MCIntegrationReturnCode.CANCELLED_BY_USER ) )
                {
                    MessageBox.Show( "Symbolische Integralberechnung kehrt mit Fehlercode rc=["
                        + MCIntegration.MCIntegrationReturnCode.CANCELLED_BY_USER.ToString() + "] zurück!", "Fehler aufgetreten!" );
                    return;
                }
                if ( mcObjPassed.rcList.Contains( MCIntegration.MCIntegrationReturnCode.EXCEPTION ) ) // exception
                {
                    MessageBox.Show( "Symbolische Integralberechnung kehrt "
                        + ( ( mcObjPassed.mcIntegrationVectorResult != null ) ? "in mindestens einer Komponente " : string.Empty )
                        + "mit Fehlercode rc=[" + MCIntegration.MCIntegrationReturnCode.EXCEPTION.ToString()
                        + "] zurück!\r\n\n" + mcObjPassed.excStr, "Exception!", MessageBoxButton.OK, MessageBoxImage.Exclamation );
                    return;
                }
                if ( mcObjPassed.mcIntegrationScalarResult != null ) // result scalar
                {
                    hasResult = true;
                    MCIntegrationResult res = mcObjPassed.mcIntegrationScalarResult;
                    // The definite result string is shown when bounds were given, and the
                    // indefinite one otherwise.
                    string resStr = mcObjPassed.mcIntPara.isBestimmt ? res?.bestimmtesIntegralResultStr : res?.integralResultStr;
                    // A scalar run adds exactly one code, so the first entry stands for the whole
                    // result. An empty list gives UNDEF, which ends in the no-result branch.
                    rcSum = ( mcObjPassed.rcList.Count > 0 ) ? mcObjPassed.rcList[0] : MCIntegration.MCIntegrationReturnCode.UNDEF;
                    textBoxIntegral.Text = resStr;
                    // Both codes mean that only the indefinite integral was found and inserting
                    // the bounds gave no real number. The shown text is then stored as a function
                    // under the target name, provided the name is non-empty and passes
                    // validationCheck.
                    if ( rcSum == MCIntegration.MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR || rcSum == MCIntegration.MCIntegrationReturnCode.VALUE_NOT_VALID )
                    {
                        MCFct intResultFct = new MCFct( textBoxTarget.Text, resStr );
                        if ( textBoxTarget.Text.Length > 0 && MCVarious.validationCheck( this.localScalarList, this.localMatList, this.localFctList, intResultFct ) )
                        {
                            MCFct f = localFctList.Find( x => ( string.Compare( x.name, intResultFct.name ) == 0 ) );
                            if ( f == null ) // not found!
                            {
                                localFctList.Add( intResultFct );
                            }
                            else // overwrite
                            {
                                intResultFct.copyTo( f );
                            }
                            localScalarList.Remove( new MCScalar( intResultFct.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL ) );
                            localMatList.Remove( new MCMat( intResultFct.name ) );
                            fillComboBoxen();
                        }
                        // Tells the user which of the two cases occurred: a complex value or an
                        // evaluation error.
                        if ( rcSum == MCIntegration.MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR )
                        {
                            MessageBox.Show( "Das Integral konnte symbolisch nur als unbestimmtes Integral gelöst werden!" +
                                "\r\nDie Lösung des bestimmten Integral (mit eingesetzten Grenzen) liefert jedoch einen komplexen Wert, sodass kein reeller Zahlen-Wert als Ergebnis angegeben werden kann."
                                + "\r\n\nrc = [" + rcSum.ToString() + "]" );
                        }
                        else if ( rcSum == MCIntegration.MCIntegrationReturnCode.VALUE_NOT_VALID )
                        {
                            MessageBox.Show( "Das Integral konnte symbolisch nur als unbestimmtes Integral gelöst werden!" +
                                "\r\nDie Lösung des bestimmten Integral (mit eingesetzten Grenzen) liefert jedoch einen Fehler, sodass kein Zahlen-Wert angegeben werden kann."
                                + "\r\n\nrc = [" + rcSum.ToString() + "]" );
                        }

                    }
                    else if ( rcSum == MCIntegration.MCIntegrationReturnCode.NO_ERROR || rcSum == MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION )
                    {
                        // The integral stays partly unsolved. The text is still shown, and numeric
                        // integration is suggested for definite integrals.
                        if ( rcSum == MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION )
                        {
                            MessageBox.Show( "Das Integral konnte symbolisch ganz oder teilweise nicht gelöst werden!" +
                                "\r\nDie Lösung beinhaltet daher noch unberechnete Integrale. Für bestimmte Integrale mit oberen und unteren Grenzen schafft im Allgemeinen eine numerische Integration Abhilfe!"
                                + "\r\n\nrc = [" + rcSum.ToString() + "]" );
                        }
                        // The numeric value of the scalar result. It is displayed and stored only
                        // for a definite integral that returned NO_ERROR.
                        MCScalar rScal = new MCScalar( res.resultValue );
                        if ( mcObjPassed.mcIntPara.isBestimmt && rcSum == MCIntegration.MCIntegrationReturnCode.NO_ERROR )
                        {
                            labelEqualResult.Visibility = System.Windows.Visibility.Visible;
                            labelViewResult.Visibility = System.Windows.Visibility.Visible;
                            labelViewResult.Content = rScal.getValueAsStringToShow( MCOptions.MCPrecision.DISPLAY, false );
                        }
                        if ( textBoxTarget.Text.Length > 0 ) // result name given
                        {
                            // With a target name, an indefinite result is stored as a function
                            // built from its text. A fully solved definite result is stored as a
                            // scalar, overwriting an existing scalar of that name. A definite
                            // result that is only partly solved is not stored.
                            if ( !mcObjPassed.mcIntPara.isBestimmt )
                            {
                                MCFct intResultFct = new MCFct( textBoxTarget.Text, resStr );
                                if ( MCVarious.validationCheck( this.localScalarList, this.localMatList, this.localFctList, intResultFct ) )
                                {
                                    MCFct f = localFctList.Find( x => ( string.Compare( x.name, intResultFct.name ) == 0 ) );
                                    if ( f == null ) // not found!
                                    {
                                        localFctList.Add( intResultFct );
                                    }
                                    else // overwrite
                                    {
                                        intResultFct.copyTo( f );
                                    }
                                    localScalarList.Remove( new MCScalar( intResultFct.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL ) );
                                    localMatList.Remove( new MCMat( intResultFct.name ) );
                                    fillComboBoxen();
                                }
                            }
                            else if ( mcObjPassed.mcIntPara.isBestimmt && rcSum == MCIntegration.MCIntegrationReturnCode.NO_ERROR ) // not for bestimmt with partially no solution
                            {
                                rScal.name = textBoxTarget.Text;
                                if ( MCVarious.validationCheck( this.localScalarList, this.localMatList, this.localFctList, rScal ) )
                                {
                                    MCScalar s = localScalarList.Find( x => ( string.Compare( x.name, rScal.name ) == 0 ) );
                                    if ( s == null ) // not fond insert new entry
                                    {
                                        this.localScalarList.Add( rScal );
                                    }
                                    else // overwrite existing entry
                                    {
                                        rScal.copyTo( s );
                                    }
                                    localFctList.Remove( new MCFct( rScal.name ) );
                                    localMatList.Remove( new MCMat( rScal.name ) );
                                    fillComboBoxen();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other code counts as no result and leads to the code listing below.
                        hasResult = false;
                    }
                }
                else if ( mcObjPassed.mcIntegrationVectorResult != null ) // result vector
                {
                    hasResult = true;
                    MCIntegrationResult mcIntegrationScalarResult = mcObjPassed.mcIntegrationScalarResult;
                    List<MCIntegration.MCIntegrationReturnCode> rcList = mcObjPassed.rcList;
                    // The vector result becomes mcMatResult for the view button, holding one
                    // component per row with its value and result text.
                    MCMat rMat = new MCMat( mcObjPassed.mcIntegrationVectorResult );
                    mcMatResult = rMat;
                    textBoxIntegral.Text = "Ergebnis ist ein" + ( ( rMat.isVector() ) ? " Vektor." : "e Matrix." );
                    buttonViewResult.Visibility = System.Windows.Visibility.Visible;
                    buttonViewResult.Content = "sym. Ergebnis...";
                    // A vector is stored when at least one component returned a code that carries
                    // a symbolic text. A message then follows for each kind of partial failure,
                    // with its count. For example, the codes NO_ERROR, VALUE_NOT_VALID and
                    // VALUE_NOT_VALID store the vector and give one message naming 2 components.
                    if ( rcList.Contains( MCIntegration.MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR ) || rcList.Contains( MCIntegration.MCIntegrationReturnCode.VALUE_NOT_VALID ) || rcList.Contains( MCIntegration.MCIntegrationReturnCode.NO_ERROR ) || rcList.Contains( MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION ) ) // symbolic result exists
                    {
                        rMat.name = textBoxTarget.Text;
                        if ( textBoxTarget.Text.Length > 0 && MCVarious.validationCheck( this.localScalarList, this.localMatList, this.localFctList, rMat ) )
                        {
                            MCMat m = localMatList.Find( x => ( string.Compare( x.name, rMat.name ) == 0 ) );
                            if ( m == null ) // not found insert new entry
                            {
                                this.localMatList.Add( rMat );
                            }
                            else // overwrite existing entry
                            {
                                rMat.copyTo( m );
                            }
                            localScalarList.Remove( new MCScalar( rMat.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL ) );
                            localFctList.Remove( new MCFct( rMat.name ) );
                            fillComboBoxen();
                        }
                        if ( rcList.Contains( MCIntegration.MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR ) )
                        {
                            MessageBox.Show( "Das Integral konnte in [" + rcList.Count( x => x == MCIntegration.MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR ).ToString() +
                                "] Vektorkomponenten symbolisch nur als unbestimmtes Integral gelöst werden!" +
                                "\r\nDie Lösung des bestimmten Integral (mit eingesetzten Grenzen) liefert jedoch einen komplexen Wert, sodass kein reeller Zahlen-Wert als Ergebnis angegeben werden kann."
                                + "\r\n\nrc = [" + MCIntegration.MCIntegrationReturnCode.SOLUTION_NO_REAL_SCALAR.ToString() + "]" );
                        }
                        if ( rcList.Contains( MCIntegration.MCIntegrationReturnCode.VALUE_NOT_VALID ) )
                        {
                            MessageBox.Show( "Das Integral konnte in [" + rcList.Count( x => x == MCIntegration.MCIntegrationReturnCode.VALUE_NOT_VALID ).ToString() +
                                "] Vektorkomponenten symbolisch nur als unbestimmtes Integral gelöst werden!" +
                                "\r\nDie Lösung des bestimmten Integral (mit eingesetzten Grenzen) liefert jedoch einen Fehler, sodass kein Zahlen-Wert angegeben werden kann."
                                + "\r\n\nrc = [" + MCIntegration.MCIntegrationReturnCode.VALUE_NOT_VALID.ToString() + "]" );
                        }
                        if ( rcList.Contains( MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION ) )
                        {
                            MessageBox.Show( "Das Integral konnte in [" + rcList.Count( x => x == MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION ).ToString() +
                                "] Vektorkomponenten symbolisch ganz oder teilweise nicht gelöst werden!" +
                                "\r\nDie Lösung beinhaltet daher noch unberechnete Integrale. Für bestimmte Integrale mit oberen und unteren Grenzen schafft im Allgemeinen eine numerische Integration Abhilfe!"
                                + "\r\n\nrc = [" + MCIntegration.MCIntegrationReturnCode.PARTIALLY_OR_COMPLETELY_NO_SOLUTION.ToString() + "]" );
                        }
                    }
                    else
                    {
                        // No component has a usable code, so the codes are listed below.
                        hasResult = false;
                    }
                }
                // Lists every return code with its index, or shows the exception text when there
                // is one.
                if ( !hasResult )
                {
                    if ( mcObjPassed.excStr.Length == 0 ) // no exception code error
                    {
                        string cStr = string.Empty;
                        for ( int i = 0; i < mcObjPassed.rcList.Count; ++i )
                        {
                            cStr += "\trc[" + i.ToString() + "] = " + mcObjPassed.rcList[i].ToString() + "\r\n";
                        }
                        MessageBox.Show( "Symbolische Integralberechnung kehrt mit [" + mcObjPassed.rcList.Count.ToString() + "] Fehlercodes zurück!\r\n\r\n" + cStr, "Fehler aufgetreten!" );
                    }
                    else // exception
                    {
                        MessageBox.Show( "Exception aufgetreten!\r\n\r\n" + mcObjPassed.excStr + "\r\n", "Fehler" );
                    }
                }
            }
            catch ( Exception excp )
            {
                MessageBox.Show( "Exception aufgetreten!\r\n\r\n[" + excp.Message + "]", "Fehler" );
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It refreshes the evaluator's symbols from the local lists
        /// and integrates with the worker's own copy of the parameters. The tables and the result
        /// matrix are written straight into the transfer object.
        /// </summary>
        private void numericActionWorker( object obj_para )
        {
            MCNumericObjPassed mcObjPassed = obj_para as MCNumericObjPassed;
            try
            {
                mcExpressionEval.fillSymbolList( this.localScalarList, this.localMatList, this.localFctList );
                mcObjPassed.rc = MCIntegration.doNumericIntegration( mcExpressionEval, mcObjPassed.mcIntPara, out mcObjPassed.numDataResultArray, out mcObjPassed.numResult );
            }
            catch ( Exception excp )
            {
                // A cancellation that MCTask recognises becomes CANCELLED_BY_USER, and any other
                // exception becomes EXCEPTION. In both cases the message is kept for the result
                // handler.
                mcObjPassed.rc = MCTask.isOperationCanceledException( excp ) ? MCIntegration.MCIntegrationReturnCode.CANCELLED_BY_USER : MCIntegration.MCIntegrationReturnCode.EXCEPTION;
                mcObjPassed.excStr = excp.Message;
            }
            // Placed after the try/catch so that the result handler, which unlocks the dialog,
            // runs in every case. Dispatcher.Invoke blocks this thread until the handler has
            // finished on the UI thread.
            this.Dispatcher.Invoke( new showNumericActionWorkerResultDelegate( showNumericActionWorkerResult ), mcObjPassed );
        }

        /// <summary>
        /// Simplifies the function first to learn whether it yields a scalar or a matrix. A scalar
        /// gets one symbolic integration. A vector has each component integrated separately with
        /// its own return code, and a matrix that is not a vector throws, which ends as EXCEPTION.
        /// If the simplified result is neither a scalar nor a matrix, rcList stays empty and the
        /// handler reports zero codes.
        /// </summary>
        private void symbolicActionWorker( object obj_para )
        {
            MCSymbolicObjPassed mcObjPassed = obj_para as MCSymbolicObjPassed;
            try
            {
                mcExpressionEval.fillSymbolList( this.localScalarList, this.localMatList, this.localFctList );
                MCSymTab scalarOrMatrix = ( new MCExpressionSimplify( mcExpressionEval ) ).simplify( mcObjPassed.mcIntPara.mcFct.fctStr, 0 );
                MCIntegration.MCIntegrationReturnCode rc;
                if ( scalarOrMatrix.isScalar() )
                {
                    rc = MCIntegration.doSymbolicIntegration( new MCExpressionIntegration( mcExpressionEval ), mcObjPassed.mcIntPara, out mcObjPassed.mcIntegrationScalarResult );
                    mcObjPassed.rcList.Add( rc );
                }
                else if ( scalarOrMatrix.isMatrix() )
                {
                    if ( !scalarOrMatrix.mcMat.isVector() )
                    {
                        throw new Exception( "Die Integrations-Funktion [" + MCExpression.limitedOnEPSL( mcObjPassed.mcIntPara.mcFct.fctStr, 64 ) + "] liefert eine Matrix (und keinen Vektor oder eine Skalar-Funktion) und kann nicht integriert werden!\r\n" );
                    }
                    // The result has the same shape as the simplified vector, and emptyFill
                    // prepares its entries before each row is assigned.
                    mcObjPassed.mcIntegrationVectorResult = new MCMat( string.Empty, scalarOrMatrix.mcMat.rows, scalarOrMatrix.mcMat.columns, scalarOrMatrix.mcMat.is3dVector );
                    MCMat.emptyFill( mcObjPassed.mcIntegrationVectorResult );
                    // A 3D vector gives three components. Otherwise the row count is used, so a
                    // vector with 4 rows is integrated in 4 passes.
                    int dimVector = scalarOrMatrix.mcMat.is3dVector ? 3 : scalarOrMatrix.mcMat.rows;
                    MCExpressionPlausibility mcPlb = new MCExpressionPlausibility( mcExpressionEval, MCExpressionPlausibility.MCPlbPurpose.INTEGRATION );
                    for ( int row = 0; row < dimVector; ++row )
				    {
                        // Each component's display string goes through the plausibility check for
                        // integration and replaces mcFct in the worker's copy of the parameters.
                        // mcLocalIntPara on the UI side stays unchanged.
                        mcObjPassed.mcIntPara.mcFct = new MCFct( "IntegrationFct", mcPlb.checkPlausibility( scalarOrMatrix.mcMat.m[row, 0].getStringValue( MCOptions.MCPrecision.DISPLAY ) ) );
                        MCIntegrationResult mcIntRes;
                        rc = MCIntegration.doSymbolicIntegration( new MCExpressionIntegration( mcExpressionEval ), mcObjPassed.mcIntPara, out mcIntRes );
                        mcObjPassed.mcIntegrationVectorResult.m[row, 0] = mcIntRes.resultValue;
                        // Each component keeps the definite or indefinite result text as its
                        // string value, matching what the scalar case shows.
                        mcObjPassed.mcIntegrationVectorResult.m[row, 0].str_value = ( mcObjPassed.mcIntPara.isBestimmt ) ? mcIntRes.bestimmtesIntegralResultStr : mcIntRes.integralResultStr;
                        mcObjPassed.rcList.Add( rc );
                    }
                }
            }

            catch ( Exception excp )
            {
                // The code is appended after any component codes already present, so the handler's
                // Contains checks also catch a failure in a later component.
                mcObjPassed.rcList.Add( MCTask.isOperationCanceledException( excp ) ? MCIntegration.MCIntegrationReturnCode.CANCELLED_BY_USER : MCIntegration.MCIntegrationReturnCode.EXCEPTION );
                mcObjPassed.excStr = excp.Message;
            }
            this.Dispatcher.Invoke( new showSymbolicActionWorkerResultDelegate( showSymbolicActionWorkerResult ), mcObjPassed );
        }

        /// <summary>
        /// Writes copies of the local lists into the caller's lists and keeps the dialog open.
        /// Copies are used because the dialog keeps editing its local objects afterwards.
        /// dialogDataChanged makes a later Cancel or close still report true.
        /// </summary>
        private void buttonApply_Click( object sender, RoutedEventArgs e )
        {

            try
            {
                if ( questionForCancellation() )
                {
                    return;
                }
                this.pOrgFctList.Clear();
                this.pOrgMatList.Clear();
                this.pOrgScalarList.Clear();
                foreach ( MCFct f in localFctList )
                {
                    pOrgFctList.Add( f.getCopy() );
                }
                foreach ( MCMat m in localMatList )
                {
                    pOrgMatList.Add( m.getCopy() );
                }
                foreach ( MCScalar s in localScalarList )
                {
                    pOrgScalarList.Add( s.getCopy() );
                }
                dialogDataChanged = true;
            }
            catch
            {
                MessageBox.Show( "Bitte überprüfen Sie Ihre Eingaben!", "Fehler" );
            }
        }

        /// <summary>
        /// Discards the local working copies, which leaves the caller's objects untouched.
        /// DialogResult is true only if Apply was used before, because the caller's lists have
        /// changed in that case. Escape also comes here, with null event args.
        /// </summary>
        private void buttonCancel_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                if ( questionForCancellation() )
                {
                    return;
                }
                this.localFctList.Clear();
                this.localMatList.Clear();
                this.localScalarList.Clear();
                this.DialogResult = dialogDataChanged ? true : false;
                this.Close();
            }
            catch ( Exception excp )
            {
                MessageBox.Show( "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + excp.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation );
            }
        }

        /// <summary>
        /// Hands the local objects themselves to the caller without copying, since the dialog ends
        /// here. Clearing the local lists afterwards empties only those lists; the caller's lists
        /// keep the objects.
        /// </summary>
        private void buttonOk_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                if ( questionForCancellation() )
                {
                    return;
                }
                this.pOrgFctList.Clear();
                this.pOrgMatList.Clear();
                this.pOrgScalarList.Clear();
                foreach ( MCFct f in localFctList )
                {
                    pOrgFctList.Add( f );
                }
                foreach ( MCMat m in localMatList )
                {
                    pOrgMatList.Add( m );
                }
                foreach ( MCScalar s in localScalarList )
                {
                    pOrgScalarList.Add( s );
                }
                localFctList.Clear();
                localMatList.Clear();
                localScalarList.Clear();
                this.DialogResult = true;
                this.Close();
            }
            catch
            {
                MessageBox.Show( "Bitte überprüfen Sie Ihre Eingaben!", "Fehler" );
            }
        }

        /// <summary>
        /// F1 opens the compiled help file at the keyword Integrieren through the Windows Forms
        /// help API. Escape behaves like the Cancel button.
        /// </summary>
        private void Window_KeyDown( object sender, KeyEventArgs e )
        {
            if ( e.Key == Key.F1 )
            {
                System.Windows.Forms.Help.ShowHelp( null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Integrieren" );
            }
            else if ( e.Key == Key.Escape )
            {
                buttonCancel_Click( sender, null );
            }
        }

        /// <summary>
        /// Keeps the window open when a calculation is running and the user does not cancel it. A
        /// close by other means, such as the title bar, still reports true when Apply has already
        /// changed the caller's lists.
        /// </summary>
        private void Window_Closing( object sender, CancelEventArgs e )
        {
            try
            {
                if ( questionForCancellation() )
                {
                    e.Cancel = true;
                    return;
                }
                if ( dialogDataChanged )
                {
                    this.DialogResult = true;
                }
            }
            catch ( Exception excp )
            {
                MessageBox.Show( "Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + excp.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation );
            }
        }
        #endregion
    }
}
