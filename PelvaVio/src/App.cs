using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using PelvaVio.GUI.Manager;
using PelvaVio.Library;
using PelvaVio.Main.AppEntry;
using PelvaVio.Main.AppEntry.CmdArgs;
using WindowsRecipes.TaskbarSingleInstance;
using ZenteVel;
using ZenteVel.FileAccess;
using ZenteVel.Logging;
using ZenteVel.Notification;

namespace PelvaVio
{
    /// <summary>
    /// The program. App.xaml holds the application resources.
    /// </summary>
    public partial class App : Application
    {
        private const string APP_ID = "PelvaVio";
        // How long the UI thread may not answer before it counts as hung, in ms.
        private const int HANG_TIME = 5000;

        [STAThread]
        public static void Main(string[] args)
        {
            // .NET reads App.config's trace sources only once this is registered.
            TraceConfiguration.Register();
            Log.SetLogger(new Logger());
            FileSystemAccess.Init(AppPaths.GetInterface());
            // The log file's folder; a trace listener whose folder is missing stays silent.
            Directory.CreateDirectory(Log.LogsFolder);

            // A later instance hands its arguments to the first one and ends here.
            SingleInstanceManager instance = SingleInstanceManager.Initialize(new SingleInstanceManagerSetup(APP_ID)
            {
                ArgumentsHandler = CmdLineArgsHandler.SecondInstanceOnly,
                ArgumentsHandlerInvoker = new ApplicationDispatcherInvoker()
            });
            if (instance == null)
            {
                return;
            }

            using (instance)
            {
                // A command for a running instance (/cn) has none to go to.
                if (CmdLineArgsHandler.IsSecondInstanceCommand(args))
                {
                    return;
                }
                CmdLineArgsHandler.FirstInstance(args);

                App app = new App();
                app.InitializeComponent();
                app.DispatcherUnhandledException += (s, e) => new ErrorReporting().ShowCrash(e.Exception);
                // The UI thread's crash was shown above; only another thread's is shown here.
                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                {
                    if (!app.Dispatcher.CheckAccess())
                    {
                        app.Dispatcher.Invoke(() => new ErrorReporting().ShowCrash((Exception)e.ExceptionObject));
                    }
                };
                app.Exit += (s, e) => GuiMng.Cleanup();
                app.Startup += (s, e) => Start(args);
                app.Run();
            }
        }

        /// <summary>
        /// On the UI thread: the start-up services, then the switch's window; no switch or an
        /// unknown one opens the main window.
        /// </summary>
        private static void Start(string[] args)
        {
            UiContext.Init();
            GuiMng.Create();

            IGuiView view;
            if (!CmdLineArgsHandler.Regular(args, out view))
            {
                CmdLineArgsHandler.Regular(new[] { "/so" }, out view);
            }

            // Popups reach the view through GuiMng.
            GuiMng.Get.AttachView(view);
            WatchForHangs(Dispatcher.CurrentDispatcher);
        }

        /// <summary>
        /// From a background thread, asks the UI thread every second to answer. When it answers
        /// after HANG_TIME ms or more, the hang report is shown on the UI thread with the time it
        /// hung, once per hang. The watch ends when the dispatcher shuts down, or with the program.
        /// </summary>
        private static void WatchForHangs(Dispatcher Ui)
        {
            Thread watch = new Thread(() =>
            {
                while (!Ui.HasShutdownStarted)
                {
                    Stopwatch answer = Stopwatch.StartNew();
                    DispatcherOperationStatus status = Ui.BeginInvoke(new Action(() => { })).Wait();
                    int hung = (int)answer.ElapsedMilliseconds;
                    if (status == DispatcherOperationStatus.Completed && hung >= HANG_TIME)
                    {
                        Ui.BeginInvoke(new Action(() => new ErrorReporting().ShowHang(hung)));
                    }
                    Thread.Sleep(1000);
                }
            });
            watch.IsBackground = true;
            watch.Start();
        }
    }
}
