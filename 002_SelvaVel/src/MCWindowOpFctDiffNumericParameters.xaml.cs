/*
 * A WPF dialog for editing the evaluation point and step size of up to two variables of a numeric
 * derivative. The constructor works on a copy of the caller's parameter object and fills the text
 * boxes from it. The Calc button only evaluates the entries and shows the results in labels,
 * storing nothing. OK parses every field into the copy through getDataItem; only if all fields are
 * real scalars does transferData write the values and steps back into the caller's object, and
 * DialogResult becomes true. Cancel or Escape close without touching the caller's object; when
 * both variables share a name, the second value and step k are hidden and ignored.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Forms;

using SelvaVel;

namespace SelvaVel
{
    /// <summary>
    /// Interaction logic for MCWindowOpFctDiffNumericParameters.xaml
    /// </summary>
    public partial class MCWindowOpFctDiffNumericParameters : Window
    {
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;
        /// <summary>
        /// Working copy that getDataItem fills from the text boxes; a failed OK leaves partial
        /// results only here.
        /// </summary>
        private MCNumericDerivativeParameters local_mcParameters;
        /// <summary>
        /// The caller's object, written only by transferData after every field has passed
        /// validation; it is also the source of the variable names that are kept.
        /// </summary>
        private MCNumericDerivativeParameters pOrg_mcParameters;
        /// <summary>
        /// Evaluator built over the caller's scalar, matrix and function lists, so the entered
        /// expressions can refer to those objects.
        /// </summary>
        MCExpressionEval mcExpressionEval;

        public MCWindowOpFctDiffNumericParameters(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, MCNumericDerivativeParameters pONDP)
        {
            InitializeComponent();

            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(iconUri);

            pOrgScalarList = pOSL;
            pOrgMatList = pOML;
            pOrgFctList = pOFL;
            pOrg_mcParameters = pONDP;

            // Editing a copy keeps the caller's parameters unchanged when input is invalid or the
            // dialog is cancelled.
            local_mcParameters = pOrg_mcParameters.getCopy();

            // Each of the four input boxes is loaded with both the small and the capital Greek
            // letter set.
            textBoxFirstVarValue.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxFirstVarValue.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            textBoxSecondVarValue.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxSecondVarValue.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            textBoxhValue.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxhValue.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            textBoxkValue.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.SMALL);
            textBoxkValue.fillGreek(MCExpression.MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);

            mcExpressionEval = new MCExpressionEval(pOSL, pOML, pOFL);

            // Runs last, after the controls and the copy exist, so the boxes show the incoming
            // values.
            fillData(local_mcParameters);

        }

        // Daten in die Controls eintragen
        //------------------
        private void fillData(MCNumericDerivativeParameters mcParameters)
        {
            MCOptions mcOptions = MCOptions.getMainOptionElement();

            // The result labels are filled only by evaluation, so they start empty.
            labelFirstValue.Content = string.Empty;
            labelSecondValue.Content = string.Empty;
            labelhValue.Content = string.Empty;
            labelkValue.Content = string.Empty;


            // n is the number of derivative variables; with n == 0 the first row shows "-" and
            // empty boxes, and every later read skips it.
            if (mcParameters.n > 0) // 1
            {
                labelFirstVarName.Content = "1.: " + mcParameters.getVarName(0);

                textBoxFirstVarValue.Text = mcParameters.m[0].diffVarScalar.getValueAsReadableString(MCOptions.MCPrecision.DISPLAY, false);

                // The step h is a plain number, so it is formatted with the display-precision
                // format instead of being read from a scalar.
                textBoxhValue.Text = MCExpression.getValueString(mcParameters.m[0].h, mcOptions.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));

            } // end 1
            else
            {
                labelFirstVarName.Content = "1.: -";
                textBoxFirstVarValue.Text = string.Empty;
                // h...
                textBoxhValue.Text = string.Empty;
            }

            if (mcParameters.n > 1) // 2
            {
                labelSecondVarName.Content = "2.: " + mcParameters.getVarName(1);
                // With equal names only the first value and step h are used, so the second value,
                // k and their result labels are hidden. getDataItem, transferData and
                // buttonCalc_Click skip those fields by the same test.
                if (mcParameters.hasEqualVarNames())
                {
                    textBoxSecondVarValue.Visibility = System.Windows.Visibility.Hidden;
                    labelSecondValueEqual.Visibility = System.Windows.Visibility.Hidden;
                    labelSecondValue.Visibility = System.Windows.Visibility.Hidden;

                    textBoxkValue.Visibility = System.Windows.Visibility.Hidden;
                    labelkValue.Visibility = System.Windows.Visibility.Hidden;
                    labelkValueEqual.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    textBoxSecondVarValue.Text = mcParameters.m[1].diffVarScalar.getValueAsReadableString(MCOptions.MCPrecision.DISPLAY, false);
                    textBoxkValue.Text = MCExpression.getValueString(mcParameters.m[1].h, mcOptions.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));

                } // end else
            } // end 2
            else
            {
                labelSecondVarName.Content = "2.: -";

                textBoxSecondVarValue.Text = string.Empty;

                textBoxkValue.Text = string.Empty;

            }


        } // end fillData


        // Daten aus den Controls holen
        //-----------------
        private bool getDataItem(MCNumericDerivativeParameters cp)
        {
            MCSymTab symTab;
            bool isOk = true;
            MCOptions mcOptions = MCOptions.getMainOptionElement();


            // Messages are collected so that all invalid fields are reported in one message box,
            // not just the first.
            string error = string.Empty;

            // 1.
            //--------------------
            labelFirstValue.Content = string.Empty;
            labelSecondValue.Content = string.Empty;
            labelhValue.Content = string.Empty;
            labelkValue.Content = string.Empty;

            if (cp.n > 0) // 1
            {
                // Each field is prepared, evaluated by the shared evaluator and accepted only if
                // the result is a real scalar; a complex or non-scalar result adds an error line
                // instead.
                symTab = mcExpressionEval.eval(MCExpression.prepareForProcessing(textBoxFirstVarValue.Text), 0);
                if (symTab.isRealScalar())
                {
                    cp.m[0].diffVarScalar = symTab.mcScalar.getCopy();
                    // The evaluated scalar carries whatever name the expression produced, so the
                    // original variable's name is restored on the copy.
                    cp.m[0].diffVarScalar.name = pOrg_mcParameters.m[0].diffVarScalar.name; // Namen sind heilig...
                    labelFirstValue.Content = symTab.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                }
                else
                {
                    error += "\t-Der Wert der 1. Variablen ist kein reeller Skalar!\r\n";
                }
            } // end 1

            // Skipped under the same equal-name rule that hid these boxes in fillData, so hidden
            // fields are never parsed.
            if (cp.n > 1 && !pOrg_mcParameters.hasEqualVarNames()) // 2
            {
                symTab = mcExpressionEval.eval(MCExpression.prepareForProcessing(textBoxSecondVarValue.Text), 0);
                if (symTab.isRealScalar())
                {
                    cp.m[1].diffVarScalar = symTab.mcScalar.getCopy();
                    cp.m[1].diffVarScalar.name = pOrg_mcParameters.m[1].diffVarScalar.name; // Namen sind heilig...
                    labelSecondValue.Content = symTab.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                }
                else
                {
                    error += "\t-Der Wert der 2. Variablen ist kein reeller Wert!\r\n";
                }
            } // end 2

            if (cp.n > 0) // 1
            {
                symTab = mcExpressionEval.eval(MCExpression.prepareForProcessing(textBoxhValue.Text), 0);
                if (symTab.isRealScalar())
                {
                    // Only the numeric d_value of the result is kept as the step; the scalar
                    // itself is discarded.
                    cp.m[0].h = symTab.mcScalar.d_value;
                    labelhValue.Content = symTab.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                }
                else
                {
                    error += "\t-Der Wert der 1. Schrittweite h ist kein reeller Wert!\r\n";
                }
            } // end 1

            if (cp.n > 1 && !pOrg_mcParameters.hasEqualVarNames()) // 2
            {
                symTab = mcExpressionEval.eval(MCExpression.prepareForProcessing(textBoxkValue.Text), 0);
                if (symTab.isRealScalar())
                {
                    cp.m[1].h = symTab.mcScalar.d_value;
                    labelkValue.Content = symTab.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                }
                else
                {
                    error += "\t-Der Wert der 2. Schrittweite k ist kein reeller Wert!\r\n";
                }
            } // end 2


            // Returns false after showing the collected errors, which leaves cp partly updated
            // with the fields that were valid. The second MessageBox argument is the window
            // caption.
            if (error.Length > 0)
            {
                System.Windows.MessageBox.Show(error, "Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n");
                isOk = false;
            }

            return isOk;
        } // end getDataItem

        // Daten aus dem local_mcParameters in den pOrg_mcParameters-Parameter  transferieren...
        private void transferData(MCNumericDerivativeParameters local, MCNumericDerivativeParameters pOrg)
        {
            // Only the value and step are taken from local. A new INTERMEDIATE scalar with the
            // original name and local's d_value is copied into the scalar that pOrg already holds,
            // instead of assigning a new object to pOrg.
            if (pOrg.n > 0) // 1
            {
                int m1 = 0;
                MCScalar tempScalar = new MCScalar(pOrg.m[m1].diffVarScalar.name, local.m[m1].diffVarScalar.d_value, MCScalar.MCScalarType.INTERMEDIATE);                
                tempScalar.copyTo(pOrg.m[m1].diffVarScalar);
                pOrg.m[m1].h = local.m[m1].h;
            } // end 1

            // The second variable is transferred only under the same condition that getDataItem
            // used to parse it, so its value is never taken from an unread field.
            if (pOrg.n > 1 && !pOrg_mcParameters.hasEqualVarNames()) // 2
            {
                int m2 = 1;
                MCScalar tempScalar = new MCScalar(pOrg.m[m2].diffVarScalar.name, local.m[m2].diffVarScalar.d_value, MCScalar.MCScalarType.INTERMEDIATE);                
                tempScalar.copyTo(pOrg.m[m2].diffVarScalar);
                pOrg.m[m2].h = local.m[m2].h;
            } // end 2

        } // end transferData


        // 'Berechnen-Button' geklickt... <Enter>...öfters...
        //------------------
        private void buttonCalc_Click(object sender, RoutedEventArgs e)
        {
            MCOptions mcOptions = MCOptions.getMainOptionElement();
            MCSymTab symTab;

            // Records which of the four fields (1 = first value, 2 = second value, 3 = h, 4 = k)
            // is being evaluated, so the exception caption can name the failing field.
            int editControl = 0;

            try
            {
                labelFirstValue.Content = string.Empty;
                labelSecondValue.Content = string.Empty;
                labelhValue.Content = string.Empty;
                labelkValue.Content = string.Empty;

                editControl = 1;
                if (local_mcParameters.n > 0) // 1
                {
                    symTab = mcExpressionEval.eval(MCExpression.prepareForProcessing(textBoxFirstVarValue.Text), 0);
                    // Uses the looser isScalar test than getDataItem, and writes nothing to the
                    // copy; this is only a preview in the labels. A non-scalar result leaves the
                    // label empty without any message.
                    if (symTab.isScalar())
                    {
                        labelFirstValue.Content = symTab.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                    }

                } // end 1

                editControl = 2;
                if (local_mcParameters.n > 1 && !local_mcParameters.hasEqualVarNames()) // 2
                {
                    symTab = mcExpressionEval.eval(MCExpression.prepareForProcessing(textBoxSecondVarValue.Text), 0);
                    if (symTab.isScalar())
                    {
                        labelSecondValue.Content = symTab.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                    }
                } // end 2
    
                editControl = 3;
                if (local_mcParameters.n > 0) // 1
                {
                    symTab = mcExpressionEval.eval(MCExpression.prepareForProcessing(textBoxhValue.Text), 0);
                    if (symTab.isScalar())
                    {
                        labelhValue.Content = symTab.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                    }

                } // end 1
    
                editControl = 4;
                if (local_mcParameters.n > 1 && !local_mcParameters.hasEqualVarNames()) // 2
                {
                    symTab = mcExpressionEval.eval(MCExpression.prepareForProcessing(textBoxkValue.Text), 0);
                    if (symTab.isScalar())
                    {
                        labelkValue.Content = symTab.mcScalar.getValueAsStringToShow(MCOptions.MCPrecision.DISPLAY, false);
                    }

                } // end 2

            } // try
            catch (Exception ex)
            {
                // One bad field stops the preview: the fields after it stay unevaluated and their
                // labels stay empty.
                System.Windows.MessageBox.Show(ex.Message, "Exception im Feld [" + editControl.ToString() + "] von 4!");
            } // catch

        } // end buttonCalc_Click


        // 'Cancel'-Button geklickt...
        //-------------
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so a modal ShowDialog call returns false and
            // the caller's parameters are untouched.
            Close();
        }

        // 'OK'-Button geklickt...
        //-------------
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Exceptions thrown while evaluating the fields or transferring the values are caught
            // below, and the dialog stays open.
            try
            {
                // Alle Elemente wieder aus der Form holen:
                if (getDataItem(local_mcParameters))
                {
                    // Runs only when getDataItem found no errors, so the caller's object is never
                    // left half updated by invalid input.
                    transferData(local_mcParameters, pOrg_mcParameters);

                    this.DialogResult = true;
                    Close();
                }

            } // end try
            catch (Exception ex)
            {
                // The OK/Cancel choice in this box is ignored; either way the dialog stays open
                // for correction.
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\nMessage: [" + ex.Message + "]\r\n",
                                               "Exception!",
                                               MessageBoxButton.OKCancel,
                                               MessageBoxImage.Warning);
            } // end catch

        } // end buttonOk_Click


        // Hilfe...
        //-------------------
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F1 opens the keyword index of the compiled help file at the given keyword, with no
            // parent control.
            if (e.Key == Key.F1)
            {
                // Das Fenster HelpIndex öffnen
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Differenzieren");
            }
            else if (e.Key == Key.Escape)
            {
                // Escape reuses the Cancel handler; the null event args are safe because that
                // handler ignores its parameters.
                buttonCancel_Click(sender, null);
            }
        }


    } // end MCWindowOpFctDiffNumericParameters
} // end NSP
