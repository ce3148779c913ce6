/*
 * Lets the user edit three numeric settings for zero detection: maximum step count, percentage
 * x-precision and f(x) tolerance. The constructor copies the caller's parameters into a private
 * working instance and shows them in the text boxes. On OK, getDataItem parses the boxes into that
 * working copy and validationCheck tests the value ranges. Only when both pass are the values
 * copied back into the caller's object and the window closed. Cancel, Escape and closing the
 * window leave the caller's object as it was.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

namespace SelvaVel
{
    /// <summary>
    /// Interaktionslogik für MCWindowOpFctNullstellenNumParams.xaml
    /// </summary>
    public partial class MCWindowOpFctNullstellenNumParams : Window
    {
        /// <summary>
        /// pOrgZeroParameters is the caller's object and is written only after a fully successful
        /// OK; localZeroParameters receives every parse attempt, so bad input never reaches the
        /// original.
        /// </summary>
        private MCNumericZeroParameters pOrgZeroParameters, localZeroParameters;

        public MCWindowOpFctNullstellenNumParams(MCNumericZeroParameters pOZP)
        {
            InitializeComponent();
            // Icon-Bitmap in der Titelleiste anzeigen lassen.
            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);

            // die Optionen einlesen wg. der Genauigkeit
            MCOptions ieo = MCOptions.getMainOptionElement();
            // die Daten liegen als Referenz sowohl original (für OK/Cancel) als auch lokal vor zur Bearbeitung.
            // Änderungen werden mit OK in Original zurückgeschrieben, Cancel bricht ab.
            pOrgZeroParameters = pOZP;
            localZeroParameters = new MCNumericZeroParameters();
            // The working copy must be filled before fillData runs, because fillData reads only
            // from the instance it is given.
            localZeroParameters.getNumericOptionParametersFrom(pOrgZeroParameters);
            fillData(localZeroParameters);
        }

        /// <summary>
        /// Formats each value with the display precision from the main options, so the boxes show
        /// what the user would see elsewhere in the program.
        /// </summary>
        private void fillData(MCNumericZeroParameters mcPara)
        {   // Prepare the user interface to get the data from '...' methods.
            MCOptions ieo = MCOptions.getMainOptionElement();
            // Eingaben
            textBoxStepsN.Text = MCExpression.getValueString(mcPara.maxSteps, ieo.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            textBoxXPrecision.Text = MCExpression.getValueString(mcPara.percentDelta, ieo.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));
            textBoxfxPrecision.Text = MCExpression.getValueString(mcPara.zeroFxTolerance, ieo.getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY));

            // für Bairstow muss 'Genauigkeit von x' disabled werden:
            if ((mcPara.mcMethod == MCZeroDetection.MCDetectionMethod.BAIRSTOW) || (mcPara.mcMethod == MCZeroDetection.MCDetectionMethod.BAIRSTOW_ALL))
            {
                // Disabling only blocks editing; getDataItem still reads this box for Bairstow, so
                // the shown value must still pass the [1e-15, 100] range check.
                this.labelXPrecision.IsEnabled = false;
                this.labelXPrecisionPercent.IsEnabled = false;
                this.textBoxXPrecision.IsEnabled = false;
            }
        }

        /// <summary>
        /// Parses all three boxes, assigning each field even after a failed parse, and collects one
        /// message line per unreadable box; returns true only when no line was collected, so a
        /// failure blocks the copy-back in buttonOk_Click.
        /// </summary>
        private bool getDataItem(MCNumericZeroParameters mcPara)
        {   // Tries to get the data from user interface
            double outValue;
            String msg = String.Empty;
            try
            {
                if (!MCExpression.getDoubleFromString(this.textBoxStepsN.Text, out outValue))
                {
                    msg += "- nicht lesbare Anzahl n von Schritten.\r\n";
                }
                // The cast truncates toward zero, so an entry of 12.7 becomes 12 steps before
                // validationCheck sees it.
                mcPara.maxSteps = (Int32)outValue;
                //
                if (!MCExpression.getDoubleFromString(this.textBoxXPrecision.Text, out outValue))
                {
                    msg += "- nicht lesbare prozentuale x-Genauigkeit.\r\n";
                }
                mcPara.percentDelta = outValue;
                //
                if (!MCExpression.getDoubleFromString(this.textBoxfxPrecision.Text, out outValue))
                {
                    msg += "- nicht lesbare Genauigkeit von f(x).\r\n";
                }
                mcPara.zeroFxTolerance = outValue;
                //
                if (msg.Length > 0)
                {
                    MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n" +
                                    "Es konnten nicht alle Felder fehlerfrei eingelesen werden!\r\n\r\n" + msg,
                                    "Fehler");
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + exc.Message + "]", "Fehler");
                // An exception also yields false, which keeps the dialog open.
                return false;
            }
            // Daten sind noch nicht auf Sinnhaftigkeit geprüft, usw...
            //
            return msg.Length == 0;
        }

        /// <summary>
        /// Range rules: maxSteps in [1, 500], percentDelta in [1e-15, 100], zeroFxTolerance at
        /// least 0 with no upper limit; for example 0 steps fails while a tolerance of 0.0 passes.
        /// </summary>
        private bool validationCheck(MCNumericZeroParameters mcPara)
        {   // Prüfe gegebenenfalls noch gegen zulässige Wertebereiche...
            String msg = String.Empty;
            bool isValidParams = true;
            try
            {   // Stützstellen muss min/max im Bereich [1,500] liegen...
                if (mcPara.maxSteps < 1 || mcPara.maxSteps > 500)
                {
                    msg += "- maximale Anzahl der Schritte nicht im Bereich [" +
                                (1).ToString() + "," + (500).ToString() + "]!\r\n";
                }
                // Prozentuale x-Genauigkeit
                if (mcPara.percentDelta < 1e-15 || mcPara.percentDelta > 100)
                {
                    // Both bounds are formatted with a null format, unlike the display-precision
                    // format used in fillData.
                    msg += "- Die prozentuale Genauigkeit von x1 zu x2 " +
                            "liegt nicht im zulässigen Bereich von [" + MCExpression.getValueString(1e-15,null) + ", " +
                                                                        MCExpression.getValueString(100.0, null) + "].\r\n";
                }
                // Genauigkeit von f(x)
                if (mcPara.zeroFxTolerance < (0.0))
                {
                    msg += "- Die Genauigkeit von f(x) liegt unterhalb des zulässigen Werts [0.0].\r\n";
                }
                //
                if (msg.Length > 0)
                {
                    MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\r\n" + msg, "Fehler");
                    // Any collected message makes the whole set invalid, even if the other fields
                    // are in range.
                    isValidParams = false;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + exc.Message + "]", "Fehler");
                isValidParams = false;
            }
            return isValidParams;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing discards the working copy; the caller's object was never touched.
            this.Close();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {   // Einlesen der Daten ist voraussetzung, Prüfung auf Validation ebenfalls...
                // The || short-circuits, so the range check runs only on values that were parsed
                // successfully; either failure returns and leaves the window open for correction.
                if (!getDataItem(localZeroParameters) ||
                    !validationCheck(localZeroParameters))
                {
                    return;
                }
                // kopiere den Satz zurück in die übergebene Referenz
                this.pOrgZeroParameters.getNumericOptionParametersFrom(this.localZeroParameters);
                // The window closes only after the copy-back succeeded.
                this.Close();
            }
            catch (Exception exc)
            {   // Allgemeine Fehlerbehandlung
                // The OK/Cancel result of this box is ignored; the window stays open either way.
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" +
                                "\nMessage: [" + exc.Message + "]\r\n", "Exception!",
                                MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F1 opens the help file's keyword index at the topic "Nullstellen".
            if (e.Key == System.Windows.Input.Key.F1)
            {   // Display Help file if help topic found in index.
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", 
                                System.Windows.Forms.HelpNavigator.KeywordIndex, "Nullstellen");
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {   // als würde man 'Cancel' drücken...
                // The cancel handler ignores its event arguments, so passing null is enough.
                this.buttonCancel_Click(sender, null);
            }
        }
        /// <summary>
        /// Nothing happens on closing, so closing through the title bar behaves like Cancel.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
