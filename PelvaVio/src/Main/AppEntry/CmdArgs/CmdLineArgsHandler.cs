/*
 * Interprets command-line switches for the application. Regular handles a normal start: /so opens
 * or reuses the main window and can open a file, /edit opens the image editor, and /program opens
 * quick programming or, with -auto, programs directly. SecondInstanceOnly handles arguments handed
 * to an instance that is already running, either activating its main window or, for /cn, shutting
 * it down. IsSecondInstanceCommand tells callers that /cn is such a command.
 */
using System;

using PelvaVio.GUI.Manager;
using PelvaVio.GUI.ViewModels.FileManagement;

using ZenteVel.Logging;
using ZenteVel.Notification;


namespace PelvaVio.Main.AppEntry.CmdArgs
{
    static class CmdLineArgsHandler
    {
        /// <summary>
        /// Returns false for no arguments or an unknown switch so the caller can fall back; View is
        /// set only when /so creates a new main window or when /program opens the quick-program
        /// view.
        /// </summary>
        public static bool Regular(String[] args, out IGuiView View)
        {
            View = null;
            bool handled = true;

            if (args.Length == 0)
            {
                handled = false;
            }
            else if (args[0] == "/so")
            {
                MainWindow mainWindow = null;

                // A new main window is made only when none exists or the current one is of another
                // type; it is registered and made the application's main window before it is
                // shown.
                if ((GuiMng.GetMainWindow() == null) || (!(GuiMng.GetMainWindow() is MainWindow)))
                {
                    mainWindow = new MainWindow();
                    Configurator.ConfigureMainWindow(mainWindow);
                    GuiMng.Create().AttachWindow(mainWindow);
                    System.Windows.Application.Current.MainWindow = mainWindow;
                    mainWindow.Show();
                    mainWindow.Activate();
                }

                if (args.Length > 1)
                {
                    ConfiguratorTasks.OpenAndDisplay(args[1]);
                }

                if (mainWindow != null)
                {
                    View = GuiMng.Get;
                }
            }
            else if (args[0] == "/edit")
            {
                string path = null;

                if (args.GetLength(0) > 1)
                {
                    path = args[1];
                }

                new EditImageFileView(path).Open();
            }
            else if (args[0] == "/program")
            {
                string path = null;

                if (args.GetLength(0) > 1)
                {
                    path = args[1];
                }

                // Automatic mode needs a path and a third argument starting with -auto, as in
                // /program image.dfu -auto; otherwise the quick-program view opens, with a null
                // path when none was given.
                if ((args.GetLength(0) > 2) && (args[2].StartsWith("-auto")) && (path != null))
                {
                    CmdProgramSetOrImage.Start(path);
                }
                else
                {
                    View = new QuickProgram(path).Open();
                }
            }
            else
            {
                handled = false;
            }

            return handled;
        }

        public static void FirstInstance(String[] args)
        {
        }

        public static void SecondInstanceOnly(String[] Args)
        {
            Log.Logger.LogEvent(LogEventType.Information, 0, "SecondInstanceOnly: entered.");
            Log.Logger.LogEvent(LogEventType.Information, 0, "SecondInstanceOnly: Args: {0}", String.Join(" ", Args));

            // With no arguments, an existing main window is shown if it is not yet loaded and then
            // activated; arguments other than /cn are only logged.
            if (Args.Length == 0)
            {
                Log.Logger.LogEvent(LogEventType.Information, 0, "SecondInstanceOnly:No arguments.");

                if (GuiMng.GetMainWindow() != null)
                {
                    Log.Logger.LogEvent(LogEventType.Information, 0, "SecondInstanceOnly:Activating main window.");
                    if (!GuiMng.GetMainWindow().IsLoaded)
                    {
                        GuiMng.GetMainWindow().Show();
                    }

                    GuiMng.GetMainWindow().Activate();
                }
                else
                {
                    Log.Logger.LogEvent(LogEventType.Information, 0, "SecondInstanceOnly:Main window is not open. Exiting.");
                }
            }
            else if (Args[0] == "/cn")
            {
                Log.Logger.LogEvent(LogEventType.Information, 0, "SecondInstanceOnly: cn option entered.");
                GuiMng.Get.IsRequestClose = true;
                System.Windows.Application.Current.Shutdown();
            }

            Log.Logger.LogEvent(LogEventType.Information, 0, "SecondInstanceOnly: exiting.");
        }

        public static bool IsSecondInstanceCommand(String[] args)
        {
            // Only /cn as the first argument counts; an empty array returns false.
            if (args.Length <= 0) return false;
            if (args[0] == "/cn") return true;
            return false;
        }
    }
}
