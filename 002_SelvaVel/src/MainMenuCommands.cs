/*
 * Four static routed commands for the main menu, each with its menu text, name, owner type and one
 * keyboard shortcut: Ctrl+N, Ctrl+O, Ctrl+S and F1.
 */
using System.Windows.Input;

namespace SelvaVel
{
    /// <summary>
    /// The routed commands of the main menu (Datei > Neu, Öffnen, Speichern; Hilfe), bound in
    /// MainWindow.Window_Loaded.
    /// </summary>
    public static class MainMenuCommands
    {
        /// <summary>
        /// The gesture makes the shortcut raise the command wherever a CommandBinding for it is in
        /// scope, and menu items bound to the command can show this text and gesture.
        /// </summary>
        public static readonly RoutedUICommand cmdFileNew = new RoutedUICommand("Neu", "cmdFileNew", typeof(MainMenuCommands),
            new InputGestureCollection { new KeyGesture(Key.N, ModifierKeys.Control) });
        public static readonly RoutedUICommand cmdFileOpen = new RoutedUICommand("Öffnen", "cmdFileOpen", typeof(MainMenuCommands),
            new InputGestureCollection { new KeyGesture(Key.O, ModifierKeys.Control) });
        public static readonly RoutedUICommand cmdFileSave = new RoutedUICommand("Speichern", "cmdFileSave", typeof(MainMenuCommands),
            new InputGestureCollection { new KeyGesture(Key.S, ModifierKeys.Control) });
        /// <summary>
        /// F1 with no modifier key.
        /// </summary>
        public static readonly RoutedUICommand cmdHelp = new RoutedUICommand("Hilfe", "cmdHelp", typeof(MainMenuCommands),
            new InputGestureCollection { new KeyGesture(Key.F1) });
    }
}
