/*
 * Holds the process-wide logger, which starts as a no-op logger until SetLogger supplies another,
 * and resolves the log folder path.
 */
using ZenteVel.FileAccess;
using static ZenteVel.FileAccess.FileSystemAccess;

namespace ZenteVel.Logging
{
    public static class Log
    {
        #region Constants
        private const string LOG_PATH = "Logs";
        #endregion

        #region Properties

        /// <summary>
        /// Resolved on each read as the Logs folder under the application data view.
        /// </summary>
        public static string LogsFolder
        {
            get { return FileAccessor.GetFullPath(ViewType.AppData, LOG_PATH); }
        }
        #endregion

        private static ILog _Logger = new DummyLogger();

        public static ILog Logger
        {
            get { return _Logger; }
        }

        public static void SetLogger(ILog Logger)
        {
            // Null is ignored, so Logger never returns null.
            if (Logger != null)
            {
                _Logger = Logger;
            }
        }
    }
}
