// Stand-in for AppRun, the small restart program shipped beside the application (not in the
// tree): GuiMng.ClearCacheAndRestart starts it as AppRun.exe -f "<exe path>" -d 3 and shuts down.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace AppRun
{
    static class Program
    {
        /// <summary>
        /// Waits -d seconds (none when absent), then starts the -f file.
        /// </summary>
        static int Main(string[] args)
        {
            string file = null;
            int delay = 0;

            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "-f")
                {
                    file = args[i + 1];
                }
                else if (args[i] == "-d")
                {
                    delay = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
                }
            }

            if (file == null)
            {
                Console.Error.WriteLine("usage: AppRun -f <file> [-d <seconds>]");
                return 1;
            }

            Thread.Sleep(TimeSpan.FromSeconds(delay));
            Process.Start(file).Dispose();
            return 0;
        }
    }
}
