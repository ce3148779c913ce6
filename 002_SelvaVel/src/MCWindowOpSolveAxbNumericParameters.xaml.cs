/*
 * A WPF dialog for editing the parameters of an iterative Ax=b solver: the step limit, the
 * percentage accuracy and the SOR relaxation factor ω. The constructor copies the caller's
 * parameter object and shows that copy in three text boxes. OK parses the boxes into the copy with
 * getDataItem, range-checks them with validationCheck, and only then writes the copy back through
 * copyTo and sets DialogResult. Cancel or Escape closes the dialog without writing anything back.
 * F1 opens the help file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SelvaVel
{
    public partial class MCWindowOpSolveAxbNumericParameters : Window
    {
        /// <summary>
        /// Shared by the label text and the error messages, so ω is written the same way
        /// everywhere.
        /// </summary>
        readonly string omegaStr = "ω";
        
        private MCSolvingAxbIterativeParameters pOrgSolvingParameters;
        private MCSolvingAxbIterativeParameters localSolvingParameters;

        public MCWindowOpSolveAxbNumericParameters(MCSolvingAxbIterativeParameters pOSP)
        {
            this.InitializeComponent();

            Uri uri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(uri);

            this.pOrgSolvingParameters = pOSP;
            // The dialog edits this copy, so a failed parse or an invalid value leaves the
            // caller's object unchanged.
            this.localSolvingParameters = new MCSolvingAxbIterativeParameters(this.pOrgSolvingParameters);

            this.labelSorOmega.Content = this.omegaStr + " des SOR-Verfahrens:";
            this.fillData(this.localSolvingParameters);
        }

        private void fillData(MCSolvingAxbIterativeParameters mcSolvePara)
        {
            this.textBoxMaxSteps.Text = mcSolvePara.maxSteps.ToString();
            this.textBoxDeltaPercentage.Text = MCExpression.getValueString(mcSolvePara.deltaPercentage, null);
            this.textBoxSorOmega.Text = MCExpression.getValueString(mcSolvePara.sorOmega, null);
        }

        private bool getDataItem(MCSolvingAxbIterativeParameters mcSolvePara)
        {
            double aDouble;

            string message = string.Empty;

            if (!MCExpression.getDoubleFromString(this.textBoxMaxSteps.Text, out aDouble))
            {
                message += "- nicht lesbare maximale Anzahl von Schritten.\r\n";
            }
            // The cast truncates the parsed value toward zero, so an input of 12.7 becomes 12
            // steps.
            mcSolvePara.maxSteps = (int)aDouble;

            // Parses straight into the copy's field, so earlier fields may already be overwritten
            // when a later one fails; only the copy is affected.
            if (!MCExpression.getDoubleFromString(this.textBoxDeltaPercentage.Text, out mcSolvePara.deltaPercentage))
            {
                message += "- nicht lesbare prozentuale Genauigkeit.\r\n";
            }

            if (!MCExpression.getDoubleFromString(this.textBoxSorOmega.Text, out mcSolvePara.sorOmega))
            {
                message += "- nicht lesbarer Relaxations-Parameter " + this.omegaStr + ".\r\n";
            }

            if (0 < message.Length)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n" +
                    "Es konnten nicht alle Felder fehlerfrei eingelesen werden!\r\n\r\n" + message, "Fehler");
            }

            // True only if all three boxes parsed, which lets the OK handler stop before
            // validation.
            return message.Length == 0;
        }

        private bool validationCheck(MCSolvingAxbIterativeParameters mcSolvePara)
        {
            string message = string.Empty;
            bool result = true;

            // Allowed range is 1 to 200 inclusive, so 0 and 201 are rejected.
            if (mcSolvePara.maxSteps < 1 || mcSolvePara.maxSteps > 200)
            {
                message += "Die maximale Anzahl von Schritten liegt nicht im zulässigen Bereich [" +
                    (1).ToString() + ", " + (200).ToString() + "]!\r\n";
            }

            // The negated comparisons also reject NaN, because every comparison with NaN is false.
            if (!(mcSolvePara.deltaPercentage >= 0) || !(mcSolvePara.deltaPercentage <= 100))
            {
                message += "Die prozentuale Genauigkeit liegt nicht im zulässigen Bereich von [" +
                    MCExpression.getValueString(0, null) + " ," + MCExpression.getValueString(100, null) + "]!\r\n";
            }

            // The range is open at both ends: 1.5 passes, while 0, 2 and NaN fail.
            if (!(mcSolvePara.sorOmega > 0) || !(mcSolvePara.sorOmega < 2))
            {
                message += "Der zulässige Bereich des Relaxationsparameters ist [" +
                    (0).ToString() + " < " + this.omegaStr + " < " + (2).ToString() + "].\r\n";
            }

            if (0 < message.Length)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + message, "Fehler");
                result = false;
            }
            return result;
        }

        #region button event handler
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returning here keeps the window open so the user can correct the input;
                // validation runs only after parsing succeeds.
                if (this.getDataItem(this.localSolvingParameters) == false)
                    return;
                if (this.validationCheck(this.localSolvingParameters) == false)
                    return;

                // This is reached only after both checks pass, so the caller's object receives
                // only values that parsed and are in range.
                this.localSolvingParameters.copyTo(this.pOrgSolvingParameters);

                this.DialogResult = true;
                this.Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                    @"Message: [" + exc.Message + "]\r\n", "Exception!",
                     MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        #endregion

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm",
                                System.Windows.Forms.HelpNavigator.KeywordIndex, "Gleichungssystem lösen");
            }
            else if (e.Key == Key.Escape)
            {
                // Passes null for the event args, which the Cancel handler does not read;
                // DialogResult stays unset.
                this.buttonCancel_Click(sender, null);
            }
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
