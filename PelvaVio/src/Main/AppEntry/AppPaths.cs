/*
 * Resolves application folders for file access and hands out one lazily created instance through
 * GetInterface. The AppData root comes from the AppDataBasePath setting after environment-variable
 * expansion, and falls back to a folder under the application directory. A relative setting is
 * appended to the application base directory. GetDirectory builds on GetFullPath and returns a
 * DirectoryInfo only for folders that exist.
 */
using System;
using System.Configuration;

using PelvaVio.Utility;

using ZenteVel.FileAccess;

namespace PelvaVio.Main.AppEntry
{
    public class AppPaths : IFileAccess
    {
        public static IFileAccess GetInterface()
        {
            // Created on the first call; later calls return the same instance.
            if (_Singleton == null)
            {
                _Singleton = new AppPaths();
            }

            return _Singleton;
        }

        public static string AppPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string AppPathWithName
        {
            get { return System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName; }
        }

        private void InitAppDataPath()
        {
            string path = EnviroVarsEx.Expand(ConfigurationManager.AppSettings["AppDataBasePath"]);

            // A missing setting falls back to a relative folder that ends in a separator, because
            // GetFullPath appends relativePath directly.
            if (path == null)
            {
                path = "Program Data\\";
            }

            // Relative paths are appended to AppPath with no separator; for an AppPath of C:\App\
            // and a setting of Data\, the root becomes C:\App\Data\.
            if (!IsAbsolutePath(path))
            {
                _AppDataPath = AppPath + path;
            }
            else
            {
                _AppDataPath = path;
            }
        }

        private static bool IsAbsolutePath(string Path)
        {
            if (String.IsNullOrEmpty(Path))
            {
                return false;
            }

            // Only drive-letter paths count as absolute: D:\Data and D: return true, while a path
            // starting with backslashes is treated as relative.
            if ((Path.Length > 1) && (Path[1] == ':') && Char.IsLetter(Path[0]))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The AppData root is resolved once and cached. AppData joins relativePath with no
        /// separator, while Addons and Localization insert one. Root is the AppData folder itself
        /// and Extract its Extract folder. Any other ViewType gives null.
        /// </summary>
        public string GetFullPath(ViewType basePath, string relativePath)
        {
            if (basePath == ViewType.AppData)
            {
                if (_AppDataPath == null)
                {
                    InitAppDataPath();
                }

                return _AppDataPath + relativePath;
            }
            else if (basePath == ViewType.Addons)
            {
                return _AddonsInstallPath + "\\" + relativePath;
            }
            else if (basePath == ViewType.Localization)
            {
                return AppPath + "\\Cultures\\" + relativePath;
            }
            else if (basePath == ViewType.Root)
            {
                return GetFullPath(ViewType.AppData, relativePath);
            }
            else if (basePath == ViewType.Extract)
            {
                return GetFullPath(ViewType.AppData, "Extract\\" + relativePath);
            }

            return null;
        }

        public System.IO.DirectoryInfo GetDirectory(ViewType basePath, string relativePath)
        {
            System.IO.DirectoryInfo retVal = null;
            string path = GetFullPath(basePath, relativePath);

            // A null path or a missing folder gives null rather than an exception.
            if (System.IO.Directory.Exists(path))
            {
                retVal = new System.IO.DirectoryInfo(path);
            }

            return retVal;
        }

        /// <summary>
        /// Built from AppPath at construction and joined with an explicit separator.
        /// </summary>
        private readonly string _AddonsInstallPath = AppPath + "\\Addons";
        private static AppPaths _Singleton;

        private string _AppDataPath;
    }
}
