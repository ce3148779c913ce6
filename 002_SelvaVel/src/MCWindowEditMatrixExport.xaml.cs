/*
 * Exports one chosen matrix to a tab-separated text file. The constructor fills local lists with
 * getCopy of each scalar, matrix and function, so the matrix-definition dialog opened by
 * double-clicking the combo box edits only these copies. The combo box lists the local matrix
 * names, and selecting one sets mcMatA. The View button shows mcMatA and the Save button writes it
 * row by row, formatted by two radio buttons. OK replaces the contents of the caller's lists with
 * the local entries, while Cancel or Escape discards them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;

namespace SelvaVel
{
    /// <summary>
    /// Interaktionslogik für MCWindowEditMatrixExport.xaml
    /// </summary>
    public partial class MCWindowEditMatrixExport : Window
    {
        // Deklaration
        private List<MCScalar>          pOrgScalarList;
        /// <summary>
        /// The caller's lists, held by reference; only buttonOk_Click changes them.
        /// </summary>
        private List<MCMat>             pOrgMatList;
        private List<MCFct>             pOrgFctList;






        /// <summary>
        /// Working copies made in the constructor; the matrix dialog and the combo box work on
        /// these.
        /// </summary>
        private List<MCScalar>          localScalarList;
        private List<MCMat>             localMatList;
        private List<MCFct>             localFctList;


        /// <summary>
        /// The matrix chosen in the combo box. View and Save do nothing while it is null.
        /// </summary>
        private MCMat                   mcMatA;





        // Konstruktor
        public MCWindowEditMatrixExport(List<MCScalar> pOSL, List<MCMat> pOML, List<MCFct> pOFL)
        {
            InitializeComponent();

            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute));


            this.pOrgFctList    = pOFL;
            this.pOrgMatList    = pOML;
            this.pOrgScalarList = pOSL;


            this.localScalarList = new List<MCScalar>();
            this.localMatList    = new List<MCMat>();
            this.localFctList    = new List<MCFct>();

            mcMatA = null;


            // A null original list leaves the matching local list empty.
            if (this.pOrgScalarList != null)
                foreach (MCScalar mcS in this.pOrgScalarList)
                    this.localScalarList.Add(mcS.getCopy());

            if (this.pOrgMatList != null)
                foreach (MCMat mcS in this.pOrgMatList)
                    this.localMatList.Add(mcS.getCopy());

            if (this.pOrgFctList != null)
                foreach (MCFct mcS in this.pOrgFctList)
                    this.localFctList.Add(mcS.getCopy());


            // UI-Felder vorbelegen
            this.radioButtonSymbol.IsChecked = true;
            // Defaults for the two formatting options that buttonSave_Click reads.
            this.radioButtonGerman.IsChecked = true;
        }





        // Load
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Items must exist before SelectedIndex is set; setting it raises
                // SelectionChanged, which fills mcMatA.
                updateComboBoxMatrix();

                this.comboBoxMatrix.SelectedIndex = 0;
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" +
                                "\nMessage: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }








        // aktualisiert die comboBoxMatrix
        private void updateComboBoxMatrix()
        {
            String                  str;





            // Items.Clear drops the selection, so the current name is saved and then reassigned to
            // reselect it. If that name is gone, nothing is selected.
            str = (this.comboBoxMatrix.SelectedItem == null) ? String.Empty : this.comboBoxMatrix.SelectedItem.ToString();

            // Clearing fires SelectionChanged with a null item, which returns early, so mcMatA
            // keeps its previous object until a new item is selected.
            this.comboBoxMatrix.Items.Clear();

            foreach (MCMat mScalar in this.localMatList)
                this.comboBoxMatrix.Items.Add(mScalar.name);

            this.comboBoxMatrix.SelectedItem = str;

        }





        // comboBoxMatrix_MouseDoubleClick
        private void comboBoxMatrix_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                String                  str;
                MCWindowDefMatrix       mcWindowDefMatrix;




                str = (this.comboBoxMatrix.SelectedItem == null) ? String.Empty : this.comboBoxMatrix.SelectedItem.ToString();


                // The dialog gets the local lists and the selected name, so any edits stay in the
                // copies until OK.
                mcWindowDefMatrix = new MCWindowDefMatrix(this.localScalarList, this.localMatList, this.localFctList, str);



                // The list is rebuilt only when the dialog reports true.
                if (mcWindowDefMatrix.ShowDialog() == true)
                    updateComboBoxMatrix();

            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" +
                                "\nMessage: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }







        private void comboBoxMatrix_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.comboBoxMatrix.SelectedItem == null)
                return;


            String                  s;


            try
            {
                s = this.comboBoxMatrix.SelectedItem.ToString();

                // Case-sensitive lookup by name; no match sets mcMatA to null.
                this.mcMatA = this.localMatList.Find(x => String.Compare(x.name, s) == 0);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" +
                                "\nMessage: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }




        // buttonViewMatrix_Click
        private void buttonViewMatrix_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.mcMatA != null)
                {
                    MCWindowDefMatrixData       mcWindowDefMatrixData;


                    // Passes the original scalar and function lists with the local matrix list and
                    // the chosen matrix.
                    mcWindowDefMatrixData = new MCWindowDefMatrixData(this.pOrgScalarList, this.localMatList, this.pOrgFctList, this.mcMatA);

                    mcWindowDefMatrixData.ShowDialog();
                    // Dispose is called only after the modal dialog has closed.
                    mcWindowDefMatrixData.Dispose();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" +
                                "\nMessage: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }






        // buttonSave_Click
        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            if (this.mcMatA == null)
                return;


            // The wait cursor is set before the file dialog and restored on both the success and
            // error paths.
            System.Windows.Input.Cursor oldCursor = this.Cursor;
            this.Cursor = System.Windows.Input.Cursors.Wait;


            MCOptions mcOption = MCOptions.getMainOptionElement();

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Text-Dateien|*.txt";



            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // CreateText overwrites an existing file.
                    StreamWriter    streamWriter = File.CreateText(saveFileDialog.FileName);

                    // Each matrix row becomes one line, with cells joined by tabs and no trailing
                    // tab. For example, a 2×3 matrix gives two lines, each with three cells and
                    // two tabs.
                    for (int r = 0; r < this.mcMatA.rows; r++)
                    {
                        String sOut = "";

                        for (int c = 0; c < this.mcMatA.columns; c++)
                        {
                            // IsChecked is a nullable bool; comparing with true treats an unset
                            // button as false.
                            sOut += this.mcMatA.m[r, c].getValueAsReadableString(MCOptions.MCPrecision.DISPLAY, this.radioButtonSymbol.IsChecked == true);
                            if (c < this.mcMatA.columns - 1)
                                sOut += "\t";
                        }

                        // The order matters: commas become semicolons first, then dots become
                        // commas, so decimal commas never mix with separators. For example,
                        // "1.5,2" becomes "1,5;2". Tabs are left untouched.
                        if (this.radioButtonGerman.IsChecked == true)
                            sOut = sOut.Replace(',', ';').Replace('.', ',');

                        streamWriter.WriteLine(sOut);

                    }







                    // Closing the writer flushes the buffered lines to the file.
                    streamWriter.Close();
                }
                catch (Exception exc)
                {
                    // The cursor is restored before the message box because the return skips the
                    // restore at the end.
                    this.Cursor = oldCursor;


                    MessageBox.Show(exc.Message, "Exception!");
                    return;
                }
            }


            this.Cursor = oldCursor;
        }




        // Cancel-Button wurde betätigt ...
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the copies are cleared; the caller's lists stay as they were, and
                // DialogResult is not set to true.
                this.mcMatA = null;

                this.localScalarList.Clear();
                this.localMatList.Clear();
                this.localFctList.Clear();


                this.Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" +
                                "\nMessage: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }




        // Ok-Button wurde betätigt ...
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The caller's lists are cleared and refilled in place, so the caller keeps the
                // same list objects, now holding the local entries.
                this.pOrgScalarList.Clear();
                this.pOrgMatList.Clear();
                this.pOrgFctList.Clear();


                foreach (MCScalar s in this.localScalarList)
                    this.pOrgScalarList.Add(s);

                foreach (MCMat s in this.localMatList)
                    this.pOrgMatList.Add(s);

                foreach (MCFct s in this.localFctList)
                    this.pOrgFctList.Add(s);

                // Clearing the local lists empties only those containers; the entries stay in the
                // caller's lists.
                this.localScalarList.Clear();
                this.localMatList.Clear();
                this.localFctList.Clear();


                // Signals to the caller of ShowDialog that the changes were committed.
                this.DialogResult = true;

                this.mcMatA = null;

                this.Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" +
                                "\nMessage: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }






        // Key-Down-Event wurde ausgelöst
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape discards the copies through the Cancel path; F1 opens the help file at the
            // export entry.
            if (e.Key == Key.F1)
            {
                Help.ShowHelp(null, "MCAnaHelp.chm", HelpNavigator.KeywordIndex, "Export Matrizen");
            }
            else if (e.Key == Key.Escape)
                this.buttonCancel_Click(sender, null);
        }



    }
}
