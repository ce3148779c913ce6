using System.Windows;

namespace SelvaVel
{
    /// <summary>
    /// Logik für App.xaml: starts the main window (StartupUri) and hands the application's
    /// message boxes to the core, which shows none itself.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            MCTask.showMessage = UXAppMessages.showMessage;
            MCTask.askQuestion = UXAppMessages.askQuestion;
            base.OnStartup(e);
        }
    }
}
