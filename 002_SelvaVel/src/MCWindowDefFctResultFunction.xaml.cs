/*
 * Shows a given text in a read-only window. The constructor only stores the string and sets the
 * icon; the visible content is built in Window_Loaded, which replaces the window content with a
 * scroll viewer holding a flow document with one centered paragraph that wraps the text. F1 opens
 * the help file, and Escape or a plain Return closes the window.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace SelvaVel
{
    /// <summary>
    /// Interaction logic for MCWindowDefFctResultFunction.xaml
    /// </summary>
    public partial class MCWindowDefFctResultFunction : Window
    {
        /// <summary>
        /// Set once by the constructor and read only by Window_Loaded.
        /// </summary>
        private String fctResultStr = string.Empty;

        #region Konstruktoren

        /// <summary>
        /// Konstruktor
        /// </summary>
        public MCWindowDefFctResultFunction(String str)
        {
            InitializeComponent();

            Uri resourceLocater = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            Icon = BitmapFrame.Create(resourceLocater);

            this.fctResultStr = str;
        }
        #endregion Konstruktoren

        #region Private Methoden
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FlowDocumentScrollViewer v = new FlowDocumentScrollViewer();
                FlowDocument document = new FlowDocument();
                v.Document = document;
                // Assigning Content discards whatever content the XAML defined, so the viewer
                // becomes the only visible element.
                Content = v;

                Paragraph paragraph = new Paragraph();
                paragraph.TextAlignment = TextAlignment.Center;
                paragraph.FontSize = 12;
                paragraph.FontFamily = new FontFamily("Segoe UI");
                paragraph.Padding = new Thickness(10);

                // Adding a UIElement to Inlines wraps it in an inline container, and the
                // TextBlock's own wrapping breaks long text within the viewer's width.
                TextBlock t = new TextBlock();
                t.TextWrapping = TextWrapping.Wrap;

                t.Inlines.Add(new Run(this.fctResultStr));

                paragraph.Inlines.Add(t);

                document.Blocks.Add(paragraph);
            }
            catch (Exception ex)
            {
                // The OK/Cancel answer is ignored, so the window stays open in either case.
                MessageBox.Show("Unbekannte unerwartete Exception!\r\n\r\n" + ex.Message, "Exception!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }
        }
        #endregion Private Methoden

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Oeffnet Hilfedatei durch Drücken der F1 Taste
            if (e.Key == Key.F1)
            {
                Help.ShowHelp(null, "MCAnaHelp.chm");
            }
            else if (e.Key == Key.Escape)
            {
                this.Close();
            }
            else if (e.Key == Key.Return)
            {
                // Return closes only when no modifier is held; Shift, Ctrl or Alt with Return does
                // nothing.
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    this.Close();
                }

            }

        }
    }
}
