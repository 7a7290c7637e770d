/*
 * Holds one process-wide IFileAccess. FileAccessor returns null until Init is called, and each
 * later Init replaces the earlier accessor.
 */
namespace ZenteVel.FileAccess
{
    public static class FileSystemAccess
    {
        private static IFileAccess _FileAccess = null;

        public static IFileAccess FileAccessor
        {
            get { return _FileAccess; }
        }

        public static void Init(IFileAccess FileAccessor)
        {
            _FileAccess = FileAccessor;
        }
    }
}
