using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

using static SelvaVel.MCExpression;

namespace SelvaVel
{
    /// <summary>
    /// Interaction logic for MCWindowDefMatrix.xaml
    /// </summary>
    public partial class MCWindowDefMatrix : Window
    {
        /// <summary>
        /// These are references to the main page's lists; applying changes them in place.
        /// </summary>
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;

        /// <summary>
        /// Konstruktor; lädt MCWindowDefMatrix.xml
        /// </summary>
        /// <param name="pOSL">Gesamte Scalarmengen Liste der Main Page</param>
        /// <param name="pOML">Gesamte Matrixmengen Liste der Main Page</param>
        /// <param name="pOFL">Gesamte Funktionsmengen Liste der Main Page</param>
        /// <param name="selectedName">Name der anzuzeigenden Matrix</param>
        public MCWindowDefMatrix(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL, string selectedName)
        {
            this.pOrgScalarList = pOSL;
            this.pOrgMatList = pOML;
            this.pOrgFctList = pOFL;

            InitializeComponent();

            Uri resourceLocater = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            Icon = BitmapFrame.Create(resourceLocater);

            // Eigene greek Buchstaben in die ComboBox legen
            this.textBoxName.fillGreek(MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            this.textBoxName.fillGreek(MCGreekSymbolLetter.MCGreekLetterType.SMALL);

            // An empty name opens a blank dialog for a new matrix. A name not found in the list
            // does the same.
            if (selectedName != string.Empty)
            {
                // Zeige die selektierte Matrixdefinition an.
                MCMat mcMat = this.pOrgMatList.Find(x => string.Compare(x.name, selectedName) == 0);
                if (mcMat != null)
                {
                    this.fillData(mcMat);
                }
            }
        }

        /// <summary>
        /// Validiert die eingegebenen Daten der Matrixdefinition auf ihre Richtigkeit.
        /// </summary>
        private bool validationCheck(MCMat mcMat)
        {
            string errString = string.Empty;

            // The result is ignored. Any text it writes to errString is collected with the checks
            // below, so all problems appear in one message.
            MCExpression.isValidName(mcMat.name, ref errString, null, (int)MCOptions.MCForbiddenNames.KEYWORDS);

            // Rows and columns must both lie in 1..200 inclusive.
            if (mcMat.rows < 1 || mcMat.columns < 1 || mcMat.rows > 200 || mcMat.columns > 200)
            {
                errString += "- Die Anzahl der Reihen und Spalten liegt nicht im Bereich " +
                             "Min=[" + 1.ToString() + "] und " +
                             "Max=[" + 200.ToString() + "]!" + "\r\n";
            }

            if (mcMat.is3dVector == true)
            {
                // A 3d vector must be one column of 3 or 4 rows: 3x1 and 4x1 pass, while 4x2 or
                // 2x1 fail.
                if (mcMat.columns != 1 ||
                    (mcMat.rows != 3 && mcMat.rows != 4))
                {
                    errString += "- Die Matrix ist als 3dVektor gekennzeichnet, ist aber keine einspaltige Matrix mit 3 oder 4 Reihen!" + "\r\n";
                }
            }

            if (errString.Length > 0)
            {
                MessageBox.Show("Überprüfen Sie Ihre Eingaben! :" + "\r\n" +
                                "\r\n" + errString, "Fehler");
            }

            return errString.Length == 0; // OK, no errors
        }


        /// <summary>
        /// Matrixdaten im Dialog anzeigen.
        /// </summary>
        /// <param name="mcMat">Referenz auf Matrix-Datenstruktur</param>
        private void fillData(MCMat mcMat)
        {
            this.textBoxName.Text = mcMat.name;
            // IsChecked goes first. Checking the box fires Checked, which writes 4 and 1, and the
            // next two lines then overwrite those with the stored size.
            this.checkBox3dVector.IsChecked = mcMat.is3dVector;
            this.textBoxRows.Text = mcMat.rows.ToString();
            this.textBoxColumns.Text = mcMat.columns.ToString();
        }

        /// <summary>
        /// Matrixdaten aus den Eingabedaten extrahieren.
        /// </summary>
        /// <returns>Referenz auf Matrix-Datenstruktur</returns>
        private MCMat getDataItem()
        {
            MCMat matrixItem = new MCMat();
            // Every non-digit is stripped before conversion. "-5" becomes 5, "1.5" becomes 15, and
            // "abc" leaves an empty string, which Convert.ToInt32 rejects with a FormatException
            // caught in buttonOk_Click.
            Regex regex = new Regex("[^0-9]");

            matrixItem.name = MCExpression.getPreparedNameString(this.textBoxName.Text);
            matrixItem.rows = Convert.ToInt32(regex.Replace(this.textBoxRows.Text, string.Empty), MCOptions.getMainOptionElement().cultureProvider);
            matrixItem.columns = Convert.ToInt32(regex.Replace(this.textBoxColumns.Text, string.Empty), MCOptions.getMainOptionElement().cultureProvider);
            // IsChecked is nullable; an indeterminate state counts as unchecked.
            matrixItem.is3dVector = this.checkBox3dVector.IsChecked == true;

            return matrixItem;
        }

        /// <summary>
        /// Kapselt die sich wiederholenden Anweisungen. Aufruf via 'Ok' Taste, sowie
        /// via 'Apply' Taste
        /// </summary>
        private bool applyData(object sender, RoutedEventArgs e)
        {
            // Daten aus der Eingabe holen
            MCMat tmpMatItem = this.getDataItem();
            if (this.validationCheck(tmpMatItem))
            {
                // Veraenderterte Matrix anlegen und mit leeren Werten anlegen :
                MCMat newMatItem = new MCMat(tmpMatItem.name, tmpMatItem.rows, tmpMatItem.columns, tmpMatItem.is3dVector);
                MCMat.emptyFill(newMatItem);

                // Wenn der Datensatz bereits in der GlobalSetList existiert, dann
                // hole die Matrix mit gleichem Namen aus der Liste
                MCMat globalListItem = this.pOrgMatList.Find
                           (delegate(MCMat mcMatItem)
                            {
                                return String.Compare(mcMatItem.name, tmpMatItem.name) == 0;
                            }
                           );

                // Wenn der Matrixdatensatz in der GlobalSetList bereits existiert, dann
                // uebernimmt man die Daten aus der GlobalSetList in newMatItem.
                if (globalListItem != null) // Die Matrix ist bereits in der GLobalSetListe enthalten
                {
                    // An existing matrix of this name is updated in place rather than replaced, so
                    // its object and list position stay the same. The new size and flag come from
                    // newMatItem.
                    newMatItem.getSharedDataFrom(globalListItem);

                    // Daten aus newMatItem in altes Globalset MatItem uebernehmen
                    newMatItem.copyTo(globalListItem);
                }
                else // Die Matrix ist noch nicht in der GLobalSetListe enthalten
                {
                    this.pOrgMatList.Add(newMatItem);
                }

                // Wenn der Matrixdatensatz eine Skalarmenge bzw. Funktionsdatensatz in der
                // ScalarSetList bzw. FctSetList besitzt, dann lösche den bestehenden
                // Skalarmengen- bzw. Funktionsdatensatz
                this.pOrgScalarList.Remove(new MCScalar(newMatItem.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                // Together with the scalar removal above, this keeps a name to one kind.
                // List.Remove drops at most the first element that Equals the probe.
                this.pOrgFctList.Remove(new MCFct(newMatItem.name));

                return true;
            }
            return false;
        }

        /// <summary>
        /// Via Button oder ESC Taste
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Via Button
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Conversion errors, such as an empty row count or one too large for an int,
                // surface here as exceptions. The message is shown and the dialog stays open.
                if (this.applyData(sender, e))
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben! :" + "\r\n" +
                                "\r\n" + ex.Message, "Exception");
            }
        }

        /// <summary>
        /// Runs only when the box becomes checked; unchecking leaves rows and columns as they are.
        /// The 4x1 it writes passes the 3d check.
        /// </summary>
        private void checkBox3dVector_Checked(object sender, RoutedEventArgs e)
        {
            textBoxRows.Text = "4";
            textBoxColumns.Text = "1";
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Oeffnet Hilfedatei durch Drücken der F1 Taste
            if (e.Key == Key.F1)
            {
                Help.ShowHelp(null, "MCAnaHelp.chm", HelpNavigator.KeywordIndex, "Matrizen definieren");
            }
            else if (e.Key == Key.Escape)
            {
                // Unlike the function dialog, Enter is not handled here, so OK needs the button.
                this.buttonCancel_Click(sender, null);
            }
        }

    }
}
