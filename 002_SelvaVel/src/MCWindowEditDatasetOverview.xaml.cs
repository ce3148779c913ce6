/*
 * Shows every row of a dataset in a five-column grid. MCDatasetOverviewItem turns one row index
 * into five strings at display precision, one from each of dataset columns 0–4. When the window
 * loads, it fills an ObservableCollection with one item per value of column 0. It labels each grid
 * header from the column's name and its real or imaginary kind, then binds the collection as
 * DataContext. The static field st_dataGridDatasetOverview lets
 * ConvertDatasetOverviewItemToIndexOfDataGridRow find an item's row position for an "R(n) " label.
 * The constructor sets that field and Window_Closing clears it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Globalization;
using MessageBox = System.Windows.MessageBox;

namespace SelvaVel
{
    /// <summary>
    /// Klasse ist das einzelne Item des DataGrid einer DatasetOverview
    /// </summary>
    public class MCDatasetOverviewItem
    {
        /// <summary>
        /// col0–col4 hold text that is already formatted, not numbers, one per grid column.
        /// </summary>
        public string col0 { get; set; }

        public string col1 { get; set; }

        public string col2 { get; set; }

        public string col3 { get; set; }

        public string col4 { get; set; }



        // Konstruktor
        public MCDatasetOverviewItem()
        {
            // Empty strings keep every property non-null for a blank row.
            this.col0 = String.Empty;
            this.col1 = String.Empty;
            this.col2 = String.Empty;
            this.col3 = String.Empty;
            this.col4 = String.Empty;
        }


        /// <summary>
        /// Konstruktor aus MCDataset und int
        /// </summary>
        public MCDatasetOverviewItem(MCDataset ds, int i)
        {
            String valueFormat;



            // The format is read from the main options for every row, so each row follows the
            // options in force when it was built.
            valueFormat = MCOptions.getMainOptionElement().getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY);


            // Needs at least five columns, and each d_value must have an index i; otherwise an
            // index exception reaches the caller.
            this.col0 = MCExpression.getValueString(ds.column[0].d_value[i], valueFormat);
            this.col1 = MCExpression.getValueString(ds.column[1].d_value[i], valueFormat);
            this.col2 = MCExpression.getValueString(ds.column[2].d_value[i], valueFormat);
            this.col3 = MCExpression.getValueString(ds.column[3].d_value[i], valueFormat);
            this.col4 = MCExpression.getValueString(ds.column[4].d_value[i], valueFormat);
        }



        // Konstruktor
        public MCDatasetOverviewItem(double d0, double d1, double d2, double d3, double d4)
        {
            String valueFormat;



            // Same formatting as the dataset constructor, for five loose values.
            valueFormat = MCOptions.getMainOptionElement().getPrecisionDisplayFormat(MCOptions.MCPrecision.DISPLAY);


            this.col0 = MCExpression.getValueString(d0, valueFormat);
            this.col1 = MCExpression.getValueString(d1, valueFormat);
            this.col2 = MCExpression.getValueString(d2, valueFormat);
            this.col3 = MCExpression.getValueString(d3, valueFormat);
            this.col4 = MCExpression.getValueString(d4, valueFormat);
        }
    }




    /// <summary>
    /// Interaktionslogik für MCWindowEditDatasetOverview.xaml
    /// </summary>
    public partial class MCWindowEditDatasetOverview : Window, IDisposable
    {
        // Deklarationen
        private MCDataset                           mcDataset;
        /// <summary>
        /// Filled in Window_Loaded and bound as the grid's DataContext.
        /// </summary>
        private ObservableCollection<MCDatasetOverviewItem> dataCollection;
        private bool                                disposed;
        /// <summary>
        /// Static, so it is shared by all instances: opening a second window overwrites it, and
        /// closing either window sets it to null.
        /// </summary>
        public static System.Windows.Controls.DataGrid st_dataGridDatasetOverview;







        // explizite Methode
        public void Dispose()
        {
            // The disposed flag makes repeated Dispose calls do nothing.
            if (this.disposed == false)
            {
                this.Dispose(true);

                // Keeps the finalizer from running Dispose(false) later.
                GC.SuppressFinalize(this);

                this.disposed = true;
            }
        }





        // explizite Methode
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false (from the finalizer) nothing is touched, because the collection
            // is a managed object.
            if (disposing == true)
            {
                if (this.dataCollection != null)
                    this.dataCollection.Clear();

                this.dataCollection = null;
            }
        }




        // Destruktor
        ~MCWindowEditDatasetOverview()
        {
            this.Dispose(false);
        }






        // Konstruktor
        public MCWindowEditDatasetOverview(MCDataset ds)
        {
            InitializeComponent();


            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute));

            // Published before Window_Loaded binds rows, so the converter can resolve row
            // positions as soon as items appear.
            st_dataGridDatasetOverview = dataGridDatasetView;


            // Parameter sichern
            this.mcDataset = ds;


            // Titel belegen
            this.Title = "Übersicht der Datenreihe " + this.mcDataset.name;

        }
















        // Window geladen...
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.dataCollection  = new ObservableCollection<MCDatasetOverviewItem>();








                // The row count comes from column 0's d_value length. A shorter array in columns
                // 1–4 throws in the item constructor, and the error goes to the catch below with
                // no DataContext set.
                if ((this.mcDataset != null) && 
                    (this.mcDataset.column != null) && 
                    (this.mcDataset.column[0] != null) && 
                    (this.mcDataset.column[0].d_value != null))
                {
                    for (int i = 0; i < this.mcDataset.column[0].d_value.Length; i++)
                        this.dataCollection.Add(new MCDatasetOverviewItem(this.mcDataset, i));





                    // Dataset column i labels grid column i, so this needs the grid to define at
                    // least as many columns as the dataset. Example: a REAL complex column named f
                    // gives "Re{ f }", a REAL non-complex one gives "f", and any other kind gives
                    // "Im{ f }".
                    for (int i = 0; i < this.mcDataset.column.Length; i++)
                        if (this.mcDataset.column[i].reOrImType == MCDatasetColumn.MCDataColReOrImType.REAL)
                        {
                            if (this.mcDataset.column[i].isComplex == true)
                                this.dataGridDatasetView.Columns[i].Header = "Re{ " + this.mcDataset.column[i].fctOrScalarName + " }";
                            else
                                this.dataGridDatasetView.Columns[i].Header = this.mcDataset.column[i].fctOrScalarName;
                        }
                        else
                            this.dataGridDatasetView.Columns[i].Header = "Im{ " + this.mcDataset.column[i].fctOrScalarName + " }";


                }





                // If the dataset is null or has no values, the grid is bound to an empty
                // collection.
                this.dataGridDatasetView.DataContext = this.dataCollection;
            }
            catch (Exception exc)
            {
                // The OK/Cancel result of this box is not used.
                MessageBox.Show("Unbekannter, unerwarteter Fehler aufgetreten!\r\n" +
                                "\nMessage: [" + exc.Message + "]\r\n", "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }

        }




        // Ok-Button wurde betätigt ...
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close raises Window_Closing, which clears the static grid reference.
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
            // Escape takes the same path as the OK button.
            if (e.Key == Key.F1)
            {
                Help.ShowHelp(null, "MCAnaHelp.chm", HelpNavigator.KeywordIndex, "Datenreihen-Ansicht");
            }
            else if (e.Key == Key.Escape)
                this.buttonOk_Click(sender, null);
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // After this, the converter's lookup throws and it returns "R(xxx) ".
            st_dataGridDatasetOverview = null;
        }
    }






    /// <summary>
    /// A one-way converter that maps a grid item to its 1-based row label through the static grid
    /// reference.
    /// </summary>
    public class ConvertDatasetOverviewItemToIndexOfDataGridRow : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                
                // A value that is not an MCDatasetOverviewItem throws InvalidCastException here
                // and gets "R(xxx) ".
                object item = (MCDatasetOverviewItem)value;


                // IndexOf is zero-based, so the third row gives "R(3) ". An item not in the grid
                // gives -1, which becomes "R(0) ".
                int itemIndex = MCWindowEditDatasetOverview.st_dataGridDatasetOverview.Items.IndexOf(item);
                return "R(" + (itemIndex + 1).ToString() + ") ";

            }
            catch
            {
                return "R(xxx) ";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only display is supported; edits are never converted back.
            throw new NotSupportedException();
        }
    }
}
