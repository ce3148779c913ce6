/*
 * Edits the tolerances used when deriving eigenvectors and judging eigenvalues: integer rounding
 * of eigenvalues, equality of eigenvalues as a percentage, the GJP and pseudo-inverse
 * computations, null-vector detection and linear independence. They are held in the localOpt of
 * the same MCEvsParameters type the eigenvalue dialog edits. The constructor keeps the caller's
 * object and shows the object returned by getCopy through fillData. On OK, getDataItem reads all
 * six boxes into that working object, validationCheck requires each value to be at least 0, and
 * only then does copyTo overwrite the caller's object and the window close. Other ways of closing
 * write nothing back.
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
    public partial class MCWindowOpMatrixEigenvectorNumParams : Window
    {
        // das Original vom aufrufenden Programm
        private MCWindowOpMatrixEigenvalues.MCEvsParameters pOrgEvsParameters;
        // die Kopie, die im Dialog geändert wird
        private MCWindowOpMatrixEigenvalues.MCEvsParameters localEvsParameters;

        /// <summary>
        /// getCopy is called on the argument immediately, so a null argument fails during
        /// construction.
        /// </summary>
        public MCWindowOpMatrixEigenvectorNumParams(MCWindowOpMatrixEigenvalues.MCEvsParameters pOEP)
        {
            InitializeComponent();

            // The icon comes from an application resource addressed by a pack URI.
            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);

            this.pOrgEvsParameters = pOEP;
            // Only the working object receives edits. Fields of localOpt that this dialog does not
            // show pass back through copyTo with whatever values getCopy gave them.
            this.localEvsParameters = pOrgEvsParameters.getCopy();
            fillData(this.localEvsParameters);
        }

        /// <summary>
        /// displays the content of the EvsParameters structure into the windows controls
        /// </summary>
        /// <param name="mcPara"></param>
        private void fillData(MCWindowOpMatrixEigenvalues.MCEvsParameters mcPara)
        {
            // All six values are doubles and are shown with the main options' display precision,
            // so a value finer than that format may show rounded. Pressing OK then stores the
            // rounded text.
            MCOptions opt = MCOptions.getMainOptionElement();

            this.textBoxeigenvaluesGanzzahlTolerance.Text = MCExpression.getValueString(mcPara.localOpt.eigenvaluesGanzzahlTolerance, opt.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            this.textBoxeigenvaluesDifferencePercentage.Text = MCExpression.getValueString(mcPara.localOpt.eigenvaluesDifferencePercentage, opt.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));

            this.textBoxToleranceEVecGJP.Text = MCExpression.getValueString(mcPara.localOpt.toleranceForEigenvectorsGJP, opt.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            this.textBoxToleranceEVecPseudoInv.Text = MCExpression.getValueString(mcPara.localOpt.toleranceForEigenvectorsPseudoInv, opt.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));

            this.textBoxNullvektorTolerance.Text = MCExpression.getValueString(mcPara.localOpt.toleranceForEigenvectorsIsNullvector, opt.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            this.textBoxLinearIndependenceTolerance.Text = MCExpression.getValueString(mcPara.localOpt.toleranceForEigenvectorsLinearIndependence, opt.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));

        } // fillData

        /// <summary>
        /// gets all required data from the window data fields into the Evs structure 
        /// </summary>
        /// <param name="mcPara"></param>
        /// <returns></returns>
        private bool getDataItem(MCWindowOpMatrixEigenvalues.MCEvsParameters mcPara)
        {
            // d takes the out value of getDoubleFromString for each box in turn, including after a
            // failed parse.
            double d;
            string retString = String.Empty;

            // All six boxes are read even after a failure, so one message can name every
            // unreadable field. The value of a failed box is still stored in the working object,
            // but the false return stops buttonOk_Click before copyTo.
            try
            {
                if (!MCExpression.getDoubleFromString(this.textBoxeigenvaluesGanzzahlTolerance.Text, out d)) retString += "- nicht lesbare Ganzzahl-Toleranz für Eigenwerte.\r\n";
                // No cast is applied here: every field in this dialog is a double and is stored
                // exactly as parsed.
                mcPara.localOpt.eigenvaluesGanzzahlTolerance = d;

                if (!MCExpression.getDoubleFromString(this.textBoxeigenvaluesDifferencePercentage.Text, out d)) retString += "- nicht lesbare Toleranz für Gleichheit von Eigenwerten.\r\n";
                mcPara.localOpt.eigenvaluesDifferencePercentage = d;


                if (!MCExpression.getDoubleFromString(this.textBoxToleranceEVecGJP.Text, out d)) retString += "- nicht lesbare Toleranz für Eigenvektorberechnung mit dem GJP-Verfahren.\r\n";
                mcPara.localOpt.toleranceForEigenvectorsGJP = d;

                if (!MCExpression.getDoubleFromString(this.textBoxToleranceEVecPseudoInv.Text, out d)) retString += "- nicht lesbare Toleranz für Eigenvektorberechnung mit Pseudoinverser.\r\n";
                mcPara.localOpt.toleranceForEigenvectorsPseudoInv = d;


                if (!MCExpression.getDoubleFromString(this.textBoxNullvektorTolerance.Text, out d)) retString += "- nicht lesbare Toleranz für Nullvektoren.\r\n";
                mcPara.localOpt.toleranceForEigenvectorsIsNullvector = d;

                if (!MCExpression.getDoubleFromString(this.textBoxLinearIndependenceTolerance.Text, out d)) retString += "- nicht lesbare Toleranz für lineare Unabhängigkeit von Eigenvektoren.\r\n";
                mcPara.localOpt.toleranceForEigenvectorsLinearIndependence = d;


                // One message box lists every read error, and the return below then gives false.
                if (retString.Length > 0)
                    System.Windows.MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n" +
                        "Es konnten nicht alle Felder fehlerfrei eingelesen werden!\r\n\r\n" + retString, "Fehler");
            }
            catch (Exception exc)
            {
                // An exception stops reading where it occurred, and earlier fields remain set in
                // the working object.
                System.Windows.MessageBox.Show("Exception aufgetreten!\r\n\r\n" +
                        "[" + exc.Message + "]", "Fehler");
                return false;
            }
            // True only when all six boxes were readable.
            return (retString.Length == 0);
        } // getDataItem

        /// <summary>
        /// checks, whether all thresholds and settings are in ranges accepted by the system
        /// </summary>
        /// <param name="mcPara"></param>
        /// <returns></returns>
        private bool validationCheck(MCWindowOpMatrixEigenvalues.MCEvsParameters mcPara)
        {
            // Every failed rule adds its own line, and all of them appear together in one message.
            string retString = String.Empty;
            bool retVal = true;

            try
            {
                // Each of the six values only needs to be at least 0: 0.0 passes and -0.001 fails.
                // None of them has an upper bound.
                if (mcPara.localOpt.eigenvaluesGanzzahlTolerance < 0.0)
                    retString += "- Die Ganzzahl-Toleranz für Eigenwerte liegt unterhalb des zulässigen Werts [0.0].\r\n";

                // Unlike the QR percentage in the eigenvalue dialog, this percentage is not capped
                // at 100, so 150 is accepted.
                if (mcPara.localOpt.eigenvaluesDifferencePercentage < 0.0)
                    retString += "- Die Toleranz für Gleichheit von Eigenwerten liegt unterhalb des zulässigen Werts [0.0].\r\n";



                if (mcPara.localOpt.toleranceForEigenvectorsGJP < 0.0)
                    retString += "- Die Toleranz für Eigenvektoren-Berechnung mit GJP-Verfahren liegt unterhalb des zulässigen Werts [0.0].\r\n";

                if (mcPara.localOpt.toleranceForEigenvectorsPseudoInv < 0.0)
                    retString += "- Die Toleranz für Eigenvektor-Berechnung mit Pseudoinverser liegt unterhalb des zulässigen Werts [0.0].\r\n";



                if (mcPara.localOpt.toleranceForEigenvectorsIsNullvector < 0.0)
                    retString += "- Die Toleranz für Nullvektoren liegt unterhalb des zulässigen Werts [0.0].\r\n";

                if (mcPara.localOpt.toleranceForEigenvectorsLinearIndependence < 0.0)
                    retString += "- Die Toleranz für lineare Unabhängigkeit von Eigenvektoren liegt unterhalb des zulässigen Werts [0.0].\r\n";


                // Any collected line makes the whole check fail, so copyTo cannot run with a
                // negative tolerance.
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
                // Displays the values of a parameter object built from a new MCOptions without
                // touching the working or caller's object. They only become effective when OK
                // parses them back out of the boxes.
                MCWindowOpMatrixEigenvalues.MCEvsParameters defEvsPara = new MCWindowOpMatrixEigenvalues.MCEvsParameters(new MCOptions());
                fillData(defEvsPara);
            }
            catch (Exception exc)
            {
                // The OK/Cancel choice in this box is ignored, and the dialog stays open.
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
                // Reading must come before validation, because validationCheck tests the working
                // object and not the text. A false result keeps the window open with the typed
                // text for correction.
                if (!getDataItem(this.localEvsParameters)) return;
                if (!validationCheck(this.localEvsParameters)) return;

                // only here, the original var with all array settings is overwritten
                this.localEvsParameters.copyTo(this.pOrgEvsParameters);

                // Reached only after copyTo has returned normally.
                this.Close();
            }
            catch (Exception exc)
            {
                // Exceptions from copyTo or Close are reported here, and the window stays open.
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
                // eigenvalues and eigenvectors, the topic also used by the eigenvalue dialog.
                Help.ShowHelp(null, "MCAnaHelp.chm", HelpNavigator.KeywordIndex, "Eigenwerte und -vektoren einer Matrix");
            }
            else if (e.Key == Key.Escape)
            {
                // Escape goes through the Cancel handler. It ignores sender and e, so the null
                // event argument has no effect.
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
