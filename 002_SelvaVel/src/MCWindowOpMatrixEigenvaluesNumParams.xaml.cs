/*
 * Edits the numeric settings for eigenvalue computation held in the localOpt of an MCEvsParameters
 * object passed in by the caller: tolerance, step limit and percentage for the QR method, and
 * tolerance and step limit for the polynomial-root method. The constructor keeps the caller's
 * object and works on the object returned by getCopy, which fillData shows in text boxes. On OK,
 * getDataItem parses every box back into that working object and validationCheck tests the ranges.
 * Only when both succeed does copyTo write it into the caller's object, before the window closes.
 * Cancel, Escape and the close box write nothing back.
 */
using System;
using System.Linq;
using System.Windows;
using SelvaVel;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Forms;

namespace SelvaVel
{
    public partial class MCWindowOpMatrixEigenvaluesNumParams : Window
    {
        // das Original vom aufrufenden Programm
        private MCWindowOpMatrixEigenvalues.MCEvsParameters pOrgEvsParameters;
        // die Kopie, die im Dialog geändert wird
        private MCWindowOpMatrixEigenvalues.MCEvsParameters localEvsParameters;

        /// <summary>
        /// The parameter must not be null, because getCopy is called on it at once.
        /// </summary>
        public MCWindowOpMatrixEigenvaluesNumParams(MCWindowOpMatrixEigenvalues.MCEvsParameters pOEP)
        {
            InitializeComponent();

            // The icon is taken from an application resource through a pack URI, so it does not
            // depend on the working directory.
            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);

            this.pOrgEvsParameters = pOEP;
            // All edits go to this working object. The caller's object is written only in
            // buttonOk_Click, so closing without OK discards whatever was typed.
            this.localEvsParameters = pOrgEvsParameters.getCopy();
            fillData(this.localEvsParameters);
        }

        /// <summary>
        /// displays the content of the EvsParameters structure into the windows controls
        /// </summary>
        /// <param name="mcPara"></param>
        private void fillData(MCWindowOpMatrixEigenvalues.MCEvsParameters mcPara)
        {
            // Every value, including the integer step counts, is formatted with the main options'
            // display precision, so step counts go through the same getValueString path as the
            // tolerances.
            MCOptions opt = MCOptions.getMainOptionElement();

            this.textBoxToleranceEvsQR.Text = MCExpression.getValueString(mcPara.localOpt.toleranceForQREigenvalues, opt.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            this.textBoxEvsStepsQR.Text = MCExpression.getValueString(mcPara.localOpt.qrSteps, opt.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            this.textBoxQrPercentage.Text = MCExpression.getValueString(mcPara.localOpt.qrDeltaPercentage, opt.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));

            this.textBoxToleranceEvsPol.Text = MCExpression.getValueString(mcPara.localOpt.toleranceForPolynomEvs, opt.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            this.textBoxEvsStepsPol.Text = MCExpression.getValueString(mcPara.localOpt.maxPolynomEvsSteps, opt.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
        } // fillData

        /// <summary>
        /// gets all required data from the window data fields into the Evs structure 
        /// </summary>
        /// <param name="mcPara"></param>
        /// <returns></returns>
        private bool getDataItem(MCWindowOpMatrixEigenvalues.MCEvsParameters mcPara)
        {
            // d is reused for every field and receives whatever getDoubleFromString leaves in its
            // out value, including after a failed parse.
            double d;
            string retString = String.Empty;

            // Each box is parsed and stored even when an earlier one failed, so one message can
            // list every unreadable field. A failed box still writes d into the working object,
            // and the false return keeps buttonOk_Click from copying it to the caller.
            try
            {
                if (!MCExpression.getDoubleFromString(this.textBoxToleranceEvsQR.Text, out d)) retString += "- nicht lesbare Toleranz für QR-Eigenwertberechnung.\r\n";
                mcPara.localOpt.toleranceForQREigenvalues = d;

                if (!MCExpression.getDoubleFromString(this.textBoxEvsStepsQR.Text, out d)) retString += "- nicht lesbare maximale Schrittanzahl des QR-Alg's.\r\n";
                // The cast truncates toward zero, so 150.9 becomes 150 and -0.5 becomes 0; a
                // fractional entry is therefore validated as its whole part.
                mcPara.localOpt.qrSteps = (int)d;

                if (!MCExpression.getDoubleFromString(this.textBoxQrPercentage.Text, out d)) retString += "- nicht lesbare prozentuale Genauigkeit des QR-Alg's.\r\n";
                mcPara.localOpt.qrDeltaPercentage = d;


                

                if (!MCExpression.getDoubleFromString(this.textBoxToleranceEvsPol.Text, out d)) retString += "- nicht lesbare Toleranz für Polynom-Nullstellen-Eigenwertberechnung.\r\n";
                mcPara.localOpt.toleranceForPolynomEvs = d;

                if (!MCExpression.getDoubleFromString(this.textBoxEvsStepsPol.Text, out d)) retString += "- nicht lesbare maximale Schrittanzahl für Polynom-Nullstellen-Eigenwertberechnung.\r\n";
                mcPara.localOpt.maxPolynomEvsSteps = (int)d;


                // All read errors are shown in one message box, and the method then returns false
                // below.
                if (retString.Length > 0)
                    System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n" +
                        "Es konnten nicht alle Felder fehlerfrei eingelesen werden!\r\n\r\n" + retString, "Fehler");
            }
            catch (Exception exc)
            {
                // An exception ends reading at once, and the fields already stored stay in the
                // working object.
                System.Windows.MessageBox.Show("Exception aufgetreten!\r\n\r\n" +
                        "[" + exc.Message + "]", "Fehler");
                return false;
            }
            // True only when every box was readable.
            return (retString.Length == 0);
        } // getDataItem

        /// <summary>
        /// checks, wether all thresholds and settings are in ranges accepted by the system
        /// </summary>
        /// <param name="mcPara"></param>
        /// <returns></returns>
        private bool validationCheck(MCWindowOpMatrixEigenvalues.MCEvsParameters mcPara)
        {
            // Every failed rule adds a line, so the user sees all range errors in one box instead
            // of only the first.
            string retString = String.Empty;
            bool retVal = true;

            try
            {
                if (mcPara.localOpt.toleranceForQREigenvalues < 0.0)
                    retString += "- Die Toleranz für Eigenwerte mit dem QR-Algorithmus liegt unterhalb des zulässigen Werts [0.0].\r\n";

                if (mcPara.localOpt.qrSteps < 0)
                    retString += "- Die Anzahl der QR-Eigenwertschritte ist kleiner [0].\r\n";
                // Step counts must lie in 0..199: 199 passes and 200 is rejected. The polynomial
                // step count below uses the same limits.
                if (mcPara.localOpt.qrSteps >= 200)
                    retString += "- Die Anzahl der QR-Eigenwertschritte ist zu groß. Das Maximum wurde auf [199] festgelegt.\r\n";

                // The percentage must lie within 0..100 inclusive, so 100.0 passes and 100.01
                // fails. The tolerances only have the lower bound 0.
                if ((mcPara.localOpt.qrDeltaPercentage < 0.0) || (mcPara.localOpt.qrDeltaPercentage > 100.0))
                    retString += "- Die prozentuale Genauigkeit der Eigenwerte-Bestimmung im QR-Algorithmus liegt außerhalb des zulässigen Bereichs.\r\n";



                if (mcPara.localOpt.toleranceForPolynomEvs < 0.0)
                    retString += "- Die Toleranz für Eigenwerte mit dem Polynom-Nullstellen-Verfahren liegt unterhalb des zulässigen Werts [0.0].\r\n";

                if (mcPara.localOpt.maxPolynomEvsSteps < 0)
                    retString += "- Die Anzahl der Polynom-Eigenwertschritte ist kleiner [0].\r\n";
                if (mcPara.localOpt.maxPolynomEvsSteps >= 200)
                    retString += "- Die Anzahl der Polynom-Eigenwertschritte ist zu groß. Das Maximum wurde auf [199] festgelegt.\r\n";


                if (retString.Length > 0)
                {
                    System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + retString, "Fehler");
                    retVal = false;
                }
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Exception aufgetreten!\r\n\r\n" +
                        "[" + exc.Message + "]", "Fehler");
                retVal = false;
            }
            return retVal;
        } // validationCheck

        /// <summary>
        /// loads the default values for the parameters
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the values of a parameter object built from a freshly constructed
                // MCOptions. Neither the working object nor the caller's object changes, so the
                // defaults take effect only if OK is then pressed, which reads them back from the
                // boxes.
                MCWindowOpMatrixEigenvalues.MCEvsParameters defEvsPara = new MCWindowOpMatrixEigenvalues.MCEvsParameters(new MCOptions());
                fillData(defEvsPara);
            }
            catch (Exception exc)
            {
                // The OK/Cancel result of this box is not used, and the window stays open either
                // way.
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                    "Message: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }   // buttonDefault_Click

        /// <summary>
        /// closes the window. Ignores any changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }   // buttonCancel_Click

        /// <summary>
        /// checks the usr entered data and transfers it back into the original 
        /// variable coming from the calling program
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // getDataItem must fill the working object before validationCheck tests it. On
                // either false return the window stays open with the typed text, so the user can
                // correct it and press OK again.
                if (!getDataItem(this.localEvsParameters)) return;
                if (!validationCheck(this.localEvsParameters)) return;

                // only here, the original var with all array settings is overwritten
                this.localEvsParameters.copyTo(this.pOrgEvsParameters);
                

                // Closing happens only after a successful copyTo, so a failed copy keeps the
                // dialog open.
                this.Close();
            }
            catch (Exception exc)
            {
                // Exceptions from copyTo or Close end up here and leave the window open.
                System.Windows.MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n\n" +
                    "Message: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
            return;
       } // buttonOk_Click

        /// <summary>
        /// Keyboard callback for Window_KeyDown - requests help or closes the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 opens the compiled help file at the keyword-index entry for matrix
                // eigenvalues and eigenvectors, the same topic the eigenvector settings dialog
                // opens.
                Help.ShowHelp(null, "MCAnaHelp.chm", HelpNavigator.KeywordIndex, "Eigenwerte und -vektoren einer Matrix");
            }
            else if (e.Key == Key.Escape)
            {
                // Escape reuses the Cancel handler, which never reads its arguments, so passing
                // null for them has no effect.
                this.buttonCancel_Click(sender, null);
            }
        }   // Window_KeyDown

        /// <summary>
        /// Callback function executed when the window is about to close
        /// </summary>
        /// <param name="sender"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }   // Window_Closing


    }   // class
}   // namespace
