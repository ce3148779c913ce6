/*
 * A dialog that reads a dataset name (at most 24 characters) and appends a new dataset with that
 * name to a list it shares with its caller. OK builds the dataset, validates its name, adds it
 * unless the list already holds one with the same name, and closes with DialogResult true. Cancel
 * or Escape closes the dialog without adding anything. Return with no modifier key acts as OK, and
 * F1 opens the help file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace SelvaVel
{
    /// <summary>
    /// Interaktionslogik für MCWindowEditDatasetName.xaml
    /// </summary>
    public partial class MCWindowEditDatasetName : Window
    {


        // Deklaration
        private List<MCDataset>         pOrgDatasetList;



        // Konstruktor
        public MCWindowEditDatasetName(List<MCDataset> pODL)
        {
            // InitializeComponent creates the named controls, so it must run before
            // textBoxDatasetName is touched below.
            InitializeComponent();

            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute));

            // The caller's list is held by reference, so an entry added in buttonOk_Click is
            // visible to the caller after the dialog closes.
            this.pOrgDatasetList = pODL;



            // UI-Felder vorbelegen
            this.textBoxDatasetName.MaxLength = 24;

        }


        // Methode, checkt alle eingegebenen Daten auf Validität
        private bool validationCheck(MCDataset mcDataset)
        {
            String errorText = String.Empty;
            // isValidName fills errorText through ref; it is shown only when the check fails.
            bool   isValid   = MCDataset.isValidName(mcDataset.name, ref errorText);


            if (isValid == false)
                MessageBox.Show("Bitte prüfen Sie Ihre Eingaben! :\r\n\n" + errorText, "Fehler");


            return isValid;
        }



        // Methode liefert ein MCDataset self-Objekt
        // ohne vorhandene Column-Datasets und ohne  Size
        private MCDataset getDataItem()
        {
            MCDataset mcDataset = new  MCDataset();

            // Only the name is set, from the text box passed through getPreparedNameString; no
            // columns are assigned here.
            mcDataset.name = MCExpression.getPreparedNameString(this.textBoxDatasetName.Text);


            return mcDataset;
        }



        // Cancel-Button wurde betätigt ...
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }




        // Ok-Button wurde betätigt ...
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            MCDataset           mcDataset;


            try
            {
                mcDataset = this.getDataItem();

                if (validationCheck(mcDataset) == true)
                {
                    // The two-argument String.Compare is case-sensitive, so "Data" and "data"
                    // count as different names. If the name matches, the Add is skipped but the
                    // dialog still closes with DialogResult true.
                    if (this.pOrgDatasetList.Find(x => String.Compare(x.name, mcDataset.name) == 0) == null)
                        this.pOrgDatasetList.Add(mcDataset);

                    // DialogResult can only be set on a window opened with ShowDialog; otherwise
                    // the assignment throws and ends in the catch below.
                    this.DialogResult = true;

                    this.Close();
                }
            }
            catch
            {
                // Any exception from building, validating or adding lands here and leaves the
                // dialog open.
                MessageBox.Show("Bitte überprüfen Sie Ihre Eingaben!", "Fehler");
            }
        }





        // Key-Down-Event wurde ausgelöst
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The handlers are called with null event args, which they never read; Shift+Return
            // and other modified Return keys are ignored.
            if (e.Key == Key.F1)
            {
                Help.ShowHelp(null, "MCAnaHelp.chm", HelpNavigator.KeywordIndex, "Datenreihen exportieren");
            }

            else if (e.Key == Key.Escape)
                this.buttonCancel_Click(sender, null);

            else if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.None)
                this.buttonOk_Click(sender, null);
        }
    }
}
