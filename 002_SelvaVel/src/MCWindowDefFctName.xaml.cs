using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

using static SelvaVel.MCExpression;

namespace SelvaVel
{
    /// <summary>
    /// Interaction logic for MCWindowDefFctName.xaml
    /// </summary>
    public partial class MCWindowDefFctName : Window
    {
        /// <summary>
        /// These hold the main page's own lists. OK adds and removes entries in place, so the
        /// caller sees the changes after the dialog closes.
        /// </summary>
        private List<MCScalar> pOrgScalarList;
        private List<MCMat> pOrgMatList;
        private List<MCFct> pOrgFctList;

        /// <summary>
        /// Konstruktor; lädt MCWindowDefFctName.xml
        /// </summary>
        /// <param name="pOSL">Gesamte Scalarmengen Liste der Main Page</param>
        /// <param name="pOML">Gesamte Matrixmengen Liste der Main Page</param>
        /// <param name="pOFL">Gesamte Funktionsmengen Liste der Main Page</param>
        public MCWindowDefFctName(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
        {
            InitializeComponent();

            Uri resourceLocater = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            Icon = BitmapFrame.Create(resourceLocater);

            // Eigene greek Buchstaben in die ComboBox legen
            this.textBoxFctName.fillGreek(MCGreekSymbolLetter.MCGreekLetterType.CAPITAL);
            this.textBoxFctName.fillGreek(MCGreekSymbolLetter.MCGreekLetterType.SMALL);

            // Originale Mengenlisten der Mainpage sichern :
            this.pOrgScalarList = pOSL;
            this.pOrgMatList = pOML;
            this.pOrgFctList = pOFL;
        }

        /// <summary>
        /// Validiert die eingegebenen Daten der Funktion auf ihre Richtigkeit.
        /// </summary>
        private bool validationCheck(MCFct mcFct)
        {
            string errString = string.Empty;

            // Teste Namenseingabe auf RichtigKEIT
            if (MCExpression.isValidName(mcFct.name, ref errString, null, (int)MCOptions.MCForbiddenNames.KEYWORDS) != MCOptions.MCCheckIdentifierError.NONE)
            {
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n" +
                                "\n" + errString, "Fehler");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Funktionsdaten im Dialog anzeigen.
        /// </summary>
        /// <param name="mcFct">Referenz auf Funktions-Datenstruktur</param>
        private void fillData(MCFct mcFct)
        {
            this.textBoxFctName.Text = mcFct.name;
        }

        /// <summary>
        /// Funktionsdaten aus den Eingabedaten extrahieren.
        /// </summary>
        /// <returns>Referenz auf Funktions-Datenstruktur</returns>
        private MCFct getDataItem()
        {
            MCFct mcFct = new MCFct();
            // The name is prepared before validation, so the check, the duplicate search and the
            // stored entry all use the same form.
            mcFct.name = MCExpression.getPreparedNameString(this.textBoxFctName.Text);
            return mcFct;
        }

        /// <summary>
        /// Via Button oder ESC Taste
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Via Button oder Enter Taste
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            MCFct mcFct;
            try
            {
                // Any exception while reading, checking or storing lands in the catch below and
                // keeps the dialog open.
                mcFct = this.getDataItem();
                if (this.validationCheck(mcFct))
                {
                    // A function already listed under this name is kept as it is. No duplicate is
                    // added, yet the dialog still reports success.
                    if (this.pOrgFctList.Find(x => string.Compare(x.name, mcFct.name) == 0) == null)
                    {
                        this.pOrgFctList.Add(mcFct);
                    }
                    // Drops a scalar and a matrix of the same name, so a name stands for one kind
                    // only. List.Remove drops at most the first element that Equals the probe.
                    this.pOrgScalarList.Remove(new MCScalar(mcFct.name, MCScalar.MCScalarType.INTERMEDIATE, MCScalar.MCScalarValueType.REAL));
                    this.pOrgMatList.Remove(new MCMat(mcFct.name));

                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch
            {
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Oeffnet Hilfedatei durch Drücken der F1 Taste
            if (e.Key == Key.F1)
            {
                Help.ShowHelp(null, "MCAnaHelp.chm", HelpNavigator.KeywordIndex, "Funktionen definieren");
            }
            else if (e.Key == Key.Escape)
            {
                this.buttonCancel_Click(sender, null);
            }
            else if (e.Key == Key.Return)
            {
                // Enter confirms only without modifiers, so Shift+Enter or Ctrl+Enter do nothing
                // here.
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    this.buttonOk_Click(sender, null);
                }
                
            }

        }
    }
}
