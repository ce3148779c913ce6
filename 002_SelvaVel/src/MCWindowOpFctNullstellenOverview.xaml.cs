/*
 * Shows, read-only, the table of values recorded by a zero-detection run. The constructor keeps
 * the data array, stores the method in a static field and picks the window title. When the window
 * loads and there is data, getDataSet builds a DataTable of strings with a column set chosen per
 * method, and the table becomes the grid's DataContext. A static reference to the grid lets
 * ConvertNullstellenItemToIndexOfDataGridRow find a row's position for its "R(n)" label; closing
 * clears that reference. Dispose drops the row and column references and releases the DataSet.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace SelvaVel
{
    /// <summary>
    /// Interaktionslogik für MCWindowOpFctNullstellenOverview.xaml
    /// Anzeige der Funktionswerttabelle für die Funktion bei der 
    /// Nullstellenberechnung
    /// </summary>
    public partial class MCWindowOpFctNullstellenOverview : Window, IDisposable
    {
        /// <summary>
        /// Jagged array with one inner array per table row; the column count is taken from row 0,
        /// and null cells are shown as empty text.
        /// </summary>
        private MCScalar[][] localDataField;
        /// <summary>
        /// Created in getDataSet and released in Dispose; rw and col keep the generated rows and
        /// columns so Dispose can drop them.
        /// </summary>
        private DataSet ds;
        private DataRow[] rw;
        private DataColumn[] col;

        // Daten aus der Nullstellenberechnung
        public static MCZeroDetection.MCDetectionMethod mcMethod;

        // Datatable auf dem Fenster
        public static DataGrid st_dataGridMatrixVariable;

        // Ressourcen, die dispose benötigen
        private Boolean disposed = false;

        /// <summary>
        /// Implements IDisposable
        /// </summary>
        public void Dispose()
        {
            // The flag makes a second Dispose call do nothing.
            if (!disposed)
            {
                Dispose(true);
                // Cleanup is already done, so the finalizer does not need to run.
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }

        /// <summary>
        /// Implements Dispose
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            // A call from the finalizer passes false and does nothing, because managed objects may
            // already have been finalized at that point.
            if (disposing)
            {
                // This is true only after getDataSet has run successfully; with ds null the
                // null-conditional makes the test fail instead of throwing.
                if (rw != null && col != null && ds?.Tables != null)
                { 
                    // Only the array entries are cleared; the arrays themselves stay assigned.
                    for (Int32 r = rw.Length-1; r >= 0; r--)
                    {
                        rw[r] = null;
                    }
                    for (Int32 c = col.Length-1; c >= 0; c--)
                    {
                        col[c] = null;
                    }
                    //
                    ds.Tables.Clear();  // remove tables
                    // The tables are removed first, then the DataSet itself is released.
                    ds.Dispose();
                    ds = null;          //... and dataset
                }
            }
        }

        /// <summary>
        /// Implements Destructor
        /// </summary>
        ~MCWindowOpFctNullstellenOverview()
        {
            // false restricts cleanup to what is valid during finalization.
            Dispose(false);
        }

        /// <summary>
        /// Konstruktor des Fensters.
        /// Funktionswerte aus der Nullstellenberechnung als 2-dim Array.
        /// </summary>
        /// <param name="mcZeroParams">Parameter und Datenreihe der Nullstellenberechnung</param>
        public MCWindowOpFctNullstellenOverview(MCNumericZeroParameters mcZeroParams)
        {
            this.InitializeComponent();
            // Icon-Bitmap in der Titelleiste anzeigen lassen.
            Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
            // statisches Objekt füllen
            st_dataGridMatrixVariable = this.dataGridMatrix;

            this.ds = null;
            // getDataSet reads this static field to choose the columns, so it must be set before
            // the window loads.
            MCWindowOpFctNullstellenOverview.mcMethod = mcZeroParams.mcMethod;

            // Only the array reference is stored; the rows are turned into strings later, when the
            // window loads.
            this.localDataField = mcZeroParams.data;
            // Both Bairstow methods share title and columns; interval halving and regula falsi
            // get the six x1..f(x3) columns in getDataSet.
            switch (mcMethod)
            {
                case MCZeroDetection.MCDetectionMethod.INTERVALL: 
                    this.Title = "Datenreihe des Intervallschachtelungs-Verfahrens:";
                    break;
                case MCZeroDetection.MCDetectionMethod.REGULA_FALSI: 
                    this.Title = "Datenreihe der Regula falsi:";
                    break;
                case MCZeroDetection.MCDetectionMethod.SECANT: 
                    this.Title = "Datenreihe des Sekanten-Verfahrens:";
                    break;
                case MCZeroDetection.MCDetectionMethod.NEWTON: 
                    this.Title = "Datenreihe des Newton-Verfahrens:";
                    break;
                case MCZeroDetection.MCDetectionMethod.BAIRSTOW: 
                case MCZeroDetection.MCDetectionMethod.BAIRSTOW_ALL:
                    this.Title = "Datenreihe des Bairstow-Verfahrens:";
                    break;
                default: 
                    // An unknown method also falls into the six-column x1..f(x3) branch in
                    // getDataSet.
                    this.Title = "Datenreihe unbekannten Verfahrens!";
                    break;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null array gives null, and null > 0 is false, so a null or empty array leaves
                // the grid without data.
                if (this.localDataField?.Length > 0)
                {
                    this.ds = getDataSet();
                    // The DataSet holds exactly one table, so index 0 is the one that was built.
                    this.dataGridMatrix.DataContext = this.ds.Tables[0];
                }
            }
            catch (Exception exc)
            {   // Allgemeine Fehlerbehandlung
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" +
                                "\nMessage: [" + exc.Message + "]\r\n", "Exception!",
                                MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Allocates col from row 0's length and fills a fixed set of columns per method: 6 for
        /// both Bairstow methods, 3 for Newton, 2 for secant and 6 otherwise. The cell loop writes
        /// col.Length cells per row, so each row needs at least that many entries. On an exception
        /// the message is shown and the current ds is returned, which is null if the failure came
        /// before the DataSet was created.
        /// </summary>
        private DataSet getDataSet()
        {
            try
            {
                DataTable dt = new DataTable();

                this.col = new DataColumn[this.localDataField[0].Length];
                this.rw = new DataRow[this.localDataField.Length];

                // die Optionen einlesen wg. der Genauigkeit
                MCOptions ieo = MCOptions.getMainOptionElement();

                if (mcMethod == MCZeroDetection.MCDetectionMethod.BAIRSTOW || mcMethod == MCZeroDetection.MCDetectionMethod.BAIRSTOW_ALL)
                {
                    this.col[0] = dt.Columns.Add("p", typeof(System.String));
                    this.col[1] = dt.Columns.Add("q", typeof(System.String));                
                    this.col[2] = dt.Columns.Add("x1", typeof(System.String));
                    this.col[3] = dt.Columns.Add("x2", typeof(System.String));
                    this.col[4] = dt.Columns.Add("f(x1)", typeof(System.String));
                    this.col[5] = dt.Columns.Add("f(x2)", typeof(System.String));
                }
                else if (mcMethod == MCZeroDetection.MCDetectionMethod.NEWTON)
                {
                    this.col[0] = dt.Columns.Add("xn", typeof(System.String));                
                    this.col[1] = dt.Columns.Add("f(xn)", typeof(System.String));
                    this.col[2] = dt.Columns.Add("f'(xn)", typeof(System.String));
                }
                else if (mcMethod == MCZeroDetection.MCDetectionMethod.SECANT)
                {
                    this.col[0] = dt.Columns.Add("xn", typeof(System.String));                
                    this.col[1] = dt.Columns.Add("f(xn)", typeof(System.String));
                }
                else
                {
                    this.col[0] = dt.Columns.Add("x1", typeof(System.String));                
                    this.col[1] = dt.Columns.Add("x2", typeof(System.String));                
                    this.col[2] = dt.Columns.Add("x3", typeof(System.String));                
                    this.col[3] = dt.Columns.Add("f(x1)", typeof(System.String));
                    this.col[4] = dt.Columns.Add("f(x2)", typeof(System.String));
                    this.col[5] = dt.Columns.Add("f(x3)", typeof(System.String));
                }

                for (Int32 ri = 0; ri < this.rw.Length; ri++)
                {   // instatiiere die 'speicherhungrigen' Row/Column-Objekte erst direkt vor der Anzeige
                    // Each row is created from dt so that it carries the table's schema before its
                    // cells are set.
                    this.rw[ri] = dt.NewRow();
                    for (Int32 ci = 0; ci < this.col.Length; ci++)
                    {
                        // Each cell becomes a string at display precision; a null MCScalar turns
                        // into an empty string through ?. and ??.
                        this.rw[ri][ci] = this.localDataField[ri][ci]?.getValueAsReadableString(MCOptions.MCPrecision.DISPLAY, false) ??
                                          String.Empty;
                    }
                    // The row is added only after all its cells are filled.
                    dt.Rows.Add(this.rw[ri]);
                }
                this.ds = new DataSet();
                this.ds.Tables.Add(dt);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Exception aufgetreten!\r\n\r\n[" + exc.Message + "]", "Fehler");
            }
            return this.ds;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing is this window's only action; it has no data to write back.
                this.Close();
            }
            catch (Exception exc)
            {   // Allgemeine Fehlerbehandlung
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" +
                                "\nMessage: [" + exc.Message + "]\r\n", "Exception!",
                                MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {   // Display Help file if help topic found in index.
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", 
                                System.Windows.Forms.HelpNavigator.KeywordIndex, "Nullstellen");
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {   // als würde man 'Cancel' drücken...
                // Escape uses the OK handler, because closing is the only action available.
                this.buttonOk_Click(sender, null);
            }
        }

        private void dataGridMatrix_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {

        }
        /// <summary>
        /// Afterwards the converter's lookup through st_dataGridMatrixVariable throws and falls
        /// back to "R(xxx) ".
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // immer - egal wie - die statische Referenz auf die Tabelle löschen
            st_dataGridMatrixVariable = null;
        }
    }

    /// <summary>
    /// Wandelt eine Tabellenzeile in ihre Zeilenbezeichnung "R(n)" um.
    /// </summary>
    public class ConvertNullstellenItemToIndexOfDataGridRow : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Looks up the row's zero-based position in the grid's Items and adds 1; for example the
        /// third row gives "R(3) ". A row that is not found gives -1 and so "R(0) ".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                System.Data.DataRowView row = (System.Data.DataRowView)value;

                Int32 pos = MCWindowOpFctNullstellenOverview.st_dataGridMatrixVariable.Items.IndexOf(row);

                String i = "R(" + (pos + 1).ToString() + ") ";
                //
                return i;
            }
            catch
            {   // wenn selektierte Zeile=NULL ist, eine Exception wird geworfen. Das Zielobjekt wird deshalb nicht gesetzt...
                return "R(xxx) ";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The row label is display-only, so converting back is never supported.
            throw new System.NotSupportedException();
        }
    }

}
