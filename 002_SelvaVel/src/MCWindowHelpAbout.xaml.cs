/*
 * About dialog: the constructor sets the window icon from a packaged image and fills two text
 * boxes with the application title, the current version string and a feature list. The OK button
 * and the Escape and plain Return keys all end the dialog through one handler, and F1 opens the
 * help file.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Forms;
using static SelvaVel.UXAppMessages;

namespace SelvaVel
{
    /// <summary>
    /// Logik für MCWindowHelpAbout.xaml
    /// </summary>
    public partial class MCWindowHelpAbout : System.Windows.Window
    {
        public MCWindowHelpAbout()
        {
            // Must run first, because it creates the named text boxes filled below.
            InitializeComponent();
            // The pack URI addresses an image compiled into the application, not a file on disk.
            var ur = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
            Icon = BitmapFrame.Create(ur);

            textBoxAppName.Text = "\r\n" +
                "MathCalculator (MC)Analytics (Version " +
                MCUpwardPortables.mcVersionNumber_currentCode.getVersionString() + ")" + "\r\n" +
                "von" + "\r\n" +
                "Erika Mustermann, Deutschland";

            textBoxAppFeatures.Text = "             - allg. Vektoranalysis" + "\r\n" +
                "             - symbolisches Differenzieren" + "\r\n" +
                "             - symbolisches Integrieren" + "\r\n" +
                "             - div. Matrizenberechnungen" + "\r\n" +
                "             - Inverse und Pseudoinverse" + "\r\n" +
                "             - LR-Zerlegung" + "\r\n" +
                "             - Eigenwerte und Eigenvektoren" + "\r\n" +
                "             - Reihen und Summen" + "\r\n" +
                "             - komplexe Zahlen" + "\r\n" +
                "etc.";
        }

        /// <summary>
        /// Setting DialogResult only works when the window was opened with ShowDialog; WPF throws
        /// otherwise.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                // Opens the help file's keyword index at this keyword, with no owner window.
                System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", HelpNavigator.KeywordIndex, "Über");
            }
            else if (
                e.Key == System.Windows.Input.Key.Escape
                )
            {
                // Reuses the OK handler, which ignores its event arguments, so null is fine.
                buttonOk_Click(sender, null);
            }
            else if (
                e.Key == System.Windows.Input.Key.Return && e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.None
                )
            {
                // Return closes only with no modifier held, so Shift+Return or Ctrl+Return does
                // nothing.
                buttonOk_Click(sender, null);
            }

        }
    }
}
