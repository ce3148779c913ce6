/*
 * Information window with the application icon: OK or Escape closes it, and F1 opens the help
 * file's keyword index at the information entry.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SelvaVel
{
  public partial class MCWindowHelpInfo : Window
  {
    public MCWindowHelpInfo()
    {
      this.InitializeComponent();
      // The icon comes from the application's own resources through a pack URI.
      Uri iconUri = new Uri("pack://application:,,,/MCAna_Icon09.png", UriKind.RelativeOrAbsolute);
      this.Icon = BitmapFrame.Create(iconUri);
    }

    private void buttonOk_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        System.Windows.Forms.Help.ShowHelp(null, "MCAnaHelp.chm", System.Windows.Forms.HelpNavigator.KeywordIndex, "Informationen");
      }
      else if (e.Key == Key.Escape)
      {
        // Escape takes the same path as the OK button.
        this.buttonOk_Click(sender, null);
      }
    }

  }
}
