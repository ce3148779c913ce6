using System.Windows;

namespace SelvaVel
{
    /// <summary>
    /// The message boxes of the application. The core shows no windows itself; App hands these
    /// to MCTask.showMessage and MCTask.askQuestion at the start.
    /// </summary>
    public static class UXAppMessages
    {
        public static void showMessage(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public static bool askQuestion(string text, string caption)
        {
            return MessageBox.Show(text, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
