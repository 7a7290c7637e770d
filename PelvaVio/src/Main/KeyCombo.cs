using System.Windows.Input;
using PelvaVio.GUI.Manager;

namespace PelvaVio.Main
{
    /// <summary>
    /// Keys of the main window: F1 shows the Help tab, Ctrl+Shift+R opens a report to support,
    /// Ctrl+Shift+Delete clears the package cache and restarts the program.
    /// </summary>
    public static class KeyCombo
    {
        public static void Init()
        {
            GuiMng.Get.KeyDown += KeyDown;
        }

        private static void KeyDown(object sender, KeyEventArgs e)
        {
            bool ctrlShift = Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift);

            if (e.Key == Key.F1)
            {
                GuiMng.GotoHelpTab();
            }
            else if (ctrlShift && e.Key == Key.R)
            {
                new ErrorReporting().ShowReport();
            }
            else if (ctrlShift && e.Key == Key.Delete)
            {
                GuiMng.Get.ClearCacheAndRestart();
            }
            else
            {
                return;
            }

            e.Handled = true;
        }
    }
}
