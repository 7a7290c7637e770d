using System.IO;
using PelvaVio.GUI.Manager;
using ZenteVel.FileAccess;
using ZenteVel.Logging;

namespace PelvaVio.Main
{
    public static class Configurator
    {
        /// <summary>
        /// Closing the main window asks first when documents are open.
        /// </summary>
        public static void ConfigureMainWindow(MainWindow Window)
        {
            Window.Closing += (s, e) => e.Cancel = GuiMng.MainWindowIsClosing();
        }

        /// <summary>
        /// Creates the app-data folder, its logs folder and the folder packages are extracted to.
        /// </summary>
        public static void CreateCommonAppDataFolders()
        {
            Directory.CreateDirectory(FileSystemAccess.FileAccessor.GetFullPath(ViewType.Root, ""));
            Directory.CreateDirectory(Log.LogsFolder);
            Directory.CreateDirectory(FileSystemAccess.FileAccessor.GetFullPath(ViewType.Extract, ""));
        }
    }
}
