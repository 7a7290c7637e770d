/*
 * Acts as the single view model for the main window, holding its tabs, attached views, popup state
 * and startup work. Create builds the one instance and runs the startup tasks, and AttachWindow
 * then binds a window and seeds the start and help tabs. The static helpers find tabs by comparing
 * each tab's DataContext by reference and rely on _Singleton already existing. A popup goes to the
 * StatusMsg of the active attached view, and a close prompt appears only when document tabs are
 * open and no restart has been requested.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelvaVio.Main.Entity;
using PelvaVio.UiCore.ConfigMng;
using PelvaVio.Library.IO;
using PelvaVio.Library.AppSettings;
using ZenteVel.Culture;
using ZenteVel.Notification;
using ZenteVel.FileAccess;
using ZenteVel.GUI;
using ZenteVel.Setting;
using ZenteVel.Logging;
using ZenteVel.Units;
using System.Reflection;

namespace PelvaVio.GUI.Manager
{
    internal class GuiMng : ZenteVel.GUI.ViewBase, IGuiView, IUiPrompt
    {
        #region private declarations...

        /// <summary>
        /// Assigned only by Create; every static helper dereferences it, so Create must run before
        /// any of them.
        /// </summary>
        private static GuiMng       _Singleton;
        /// <summary>
        /// Set by AttachWindow and cleared by MainWindowIsClosing, which is why SelectSettingsView
        /// checks it for null.
        /// </summary>
        private static Window _MainWindow;
        private static AppConfig    _AppSettings;
        /// <summary>
        /// Built in AppGeneralStartupTasks; ClearCacheAndRestart later deletes its manifest.
        /// </summary>
        private static RpfMng       _RpfMng;
        private TabItem             _SelectedTabItem;
        private DeviceCollection    _Devices;
        private bool                _IsAppRequestClose;
        /// <summary>
        /// Index 0 is the start tab and index 1 the help tab, both added by AttachWindow;
        /// CreateTabView appends document tabs after them, so a count above 2 means a document tab
        /// is open.
        /// </summary>
        private readonly ObservableCollection<TabItem> _Tabs = new ObservableCollection<TabItem>();
        /// <summary>
        /// _ActiveViewIndex indexes this list, so removing a view shifts the indexes of the ones
        /// after it.
        /// </summary>
        private readonly List<IGuiView> _Views = new List<IGuiView>(2);

        #endregion

        #region internals...
        
        /// <summary>
        /// Backs both StatusWindow and StatusMsg, so setting either one changes the value the other
        /// returns.
        /// </summary>
        private object  _StatusWindow; 
        private Command _CCloseStatusGui;

        /// <summary>
        /// Can be -1 when IndexOf finds no match; PopupViewUpdate treats -1 as 0.
        /// </summary>
        private int     _ActiveViewIndex;
        private object  _PopupInViewNow;
        
        internal static GuiMng Get { get { return _Singleton; } }

        /// <summary>
        /// Only the first call builds the instance and runs startup; later calls return the same
        /// object. The instance is assigned before MainWindowIsInitializing because that method
        /// writes to _Singleton.
        /// </summary>
        public static GuiMng Create()
        {
           if (_Singleton == null)
            {
                _Singleton = new GuiMng();
                MainWindowIsInitializing();
            }

            return _Singleton;
        }

        /// <summary>
        /// The tab is added to the collection before IsSelected is set, so the selection applies to
        /// a tab that is already in the bound list.
        /// </summary>
        internal static void CreateTabView(IGuiTab Entity, bool IsSelected)
        {
            TabItem Tab = new TabItem();
            Tab.Content     = Entity;
            Tab.DataContext = Entity;

            Tab.Header      = Entity.GetTabName();
            _Singleton._Tabs.Add(Tab);

            Tab.IsSelected  = IsSelected;
        }

        /// <summary>
        /// Removes only the first tab whose DataContext is the same reference as TabView and does
        /// nothing when none matches.
        /// </summary>
        public static void RemoveTabFromList(object TabView)
        {
            TabItem RemoveMe = null;
            
            foreach (TabItem it in _Singleton._Tabs)
            {
                if (it.DataContext == TabView)
                {
                    RemoveMe = it;
                    break;
                }
            }

            if (RemoveMe != null)
                _Singleton._Tabs.Remove(RemoveMe);
        }

        /// <summary>
        /// Does nothing before the window has loaded or after MainWindowIsClosing has cleared it.
        /// </summary>
        internal static void SelectSettingsView(object TabView)
        {
            if (_MainWindow == null || !(_MainWindow.IsLoaded)) 
                    return;
                      
            foreach (TabItem it in _Singleton._Tabs)
            {
                if (it.DataContext == TabView)
                {
                    it.IsSelected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Only the first matching tab is renamed.
        /// </summary>
        internal static void SetTabName(object TabView, string Text)
        {
            foreach (TabItem it in _Singleton._Tabs)
            {
                if (it.DataContext == TabView)
                {
                    it.Header = Text;
                    break;
                }
            }
        }
        
        /// <summary>
        /// Returns true to cancel the close when the user declines. Otherwise it drops the window
        /// reference and all tabs and returns false so the close goes ahead.
        /// </summary>
        public static bool MainWindowIsClosing()
        {
            Log.Logger.LogEvent(LogEventType.Debug, 0, "GuiMng>MainWindowIsClosing: Entered Method.");

            if(!ConfirmClose())
                return true;

            _MainWindow = null;
            _Singleton._Tabs.Clear();
            _Singleton._SelectedTabItem = null;
 
            Log.Logger.LogEvent(LogEventType.Information, 0, "GuiMng>MainWindowIsClosing: Exited Method.");
            return false; // no cancel
        }

       public static void Cleanup()
        {
            DeviceEntity.TerminateDevices();
        }
        
        /// <summary>
        /// Runs the startup tasks first, then wraps the device list in the DeviceCollection exposed
        /// through DeviceViews.
        /// </summary>
        public static void MainWindowIsInitializing()
        {
            AppGeneralStartupTasks();

            _Singleton._Devices         = new DeviceCollection(DeviceEntity.DeviceList);

        }

        /// <summary>
        /// Looks up the help tab as a window resource, so it needs AttachWindow to have run first.
        /// It makes the tab visible and selects it.
        /// </summary>
        public static void GotoHelpTab()
        {
            TabItem ItHelp = _MainWindow.TryFindResource("HelpTab") as TabItem;
            ItHelp.Visibility = Visibility.Visible;
            ItHelp.IsSelected = true;
        }

        /// <summary>
        /// When the application has no main window yet, the window attached through AttachWindow is
        /// registered as the main window.
        /// </summary>
        internal static Window GetMainWindow()
        {
            if (Application.Current.MainWindow == null)
            {
                Application.Current.MainWindow = _MainWindow;
            }

            return Application.Current.MainWindow;    
        }

        /// <summary>
        /// Returns null when no window is active.
        /// </summary>
        internal static Window GetActiveWindow()
        {
            return Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
        }

        public static bool ConfirmClose()
        {
            // Example: with the start tab, the help tab and one document tab open, the count is 3
            // and the user is asked; answering No returns false. No question is asked when
            // IsRequestClose is set.
            if (_Singleton._Tabs.Count > 2 && !GuiMng.Get.IsRequestClose && MessageBox.Show(GetMainWindow(), "There are open tabs.  Are you sure you want to quit?", "Closing", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return false;

            return true;
        }

       
        /// <summary>
        /// function needed to make sure the global app data folder exist prior to calling anything using the folder
        /// </summary>
        private static void AppGeneralStartupTasks()
        {
            // The order matters. The data folders are created before AppConfig reads its file from
            // the root folder, and the settings are loaded before their PackageSearchDir is added
            // to the package folders. Units are loaded before UnitConverter gets them.
            Utility.General.AllowUrlQueryOperator();

            GUI.ViewModels.TaskNotification.TasksNotification.Init();

            Main.KeyCombo.Init();

            Units units = new Units();
            units.Load();
            UnitConverter.Init(units);

            Main.Configurator.CreateCommonAppDataFolders();
            _AppSettings    = new AppConfig(new FileIO(FileSystemAccess.FileAccessor.GetFullPath(ViewType.Root, "CommonAppSettings.xml")));
            _RpfMng         = new RpfMng(new ZipIo(), new FileIO(), new FileIO(FileSystemAccess.FileAccessor.GetFullPath(ViewType.Root, "ConfigManifest.muf")));

            _RpfMng.AddFolder(FileSystemAccess.FileAccessor.GetFullPath(ViewType.Extract, ""));
            // Both folders are registered before SearchAndLoadRpfs scans them.
            _RpfMng.AddFolder(_AppSettings.PackageSearchDir); _RpfMng.SearchAndLoadRpfs();
            
            OptionsMenu.SetWorkingCulture();
            
            DeviceBuffer.Init();
            
            SettingsFactory.SetZipObject   (new ZipIo());
        }

        #endregion

        #region class implementation (public)...
        
        /// <summary>
        /// Raised with a null sender and null arguments once the main window has loaded.
        /// </summary>
        internal event EventHandler MainWindowLoaded;

        private void OnMainWindowLoaded()
        {
            if (MainWindowLoaded != null)
                MainWindowLoaded.Invoke(null, null);
        }

        internal event KeyEventHandler KeyDown; 
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if(KeyDown != null)
                KeyDown(sender, e);
        }

        /// <summary>
        /// Builds the title from a localized name plus an optional pre-release tag. The
        /// informational version is checked in the order BETA, PREVIEW, RC, ignoring case, and the
        /// first match wins: "2.0-beta.rc1" gets the beta suffix, and a version with none of the
        /// three gets no tag.
        /// </summary>
        public string MainTitle
        {
            get
            {
                ICultureSource cs = CultureMng.Get().Factory().GetCulture();

                Assembly a = Assembly.GetExecutingAssembly();
                string name = cs.GetUserName("com.ralsanix.rapidcore.shell.gui.MainWindowName");
                string tag = "";

                string version = a.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
                if (version.ToUpperInvariant().Contains("BETA"))
                {
                    tag = " (" + cs.GetUserName("com.ralsanix.rapidcore.shell.gui.BetaPreReleaseSuffix") + ")";
                }
                else if (version.ToUpperInvariant().Contains("PREVIEW"))
                {
                    tag = " (" + cs.GetUserName("com.ralsanix.rapidcore.shell.gui.PreviewPreReleaseSuffix") + ")";
                }
                else if (version.ToUpperInvariant().Contains("RC"))
                {
                    tag = " (" + cs.GetUserName("com.ralsanix.rapidcore.shell.gui.ReleaseCandidatePreReleaseSuffix") + ")";
                }


                return name + tag;
            }
        }

        public ObservableCollection<TabItem> Tabs
        {
            get
            {
                return (_Tabs);
            }
        }

        public TabItem SelectedTabItem
        {
            get
            {
                return (_SelectedTabItem);
            }

            // A null value is ignored, so binding cannot clear the selection. A new tab is focused
            // before the change notification is raised.
            set
            {
                if (_SelectedTabItem != value)
                {
                    if (value != null)
                    {
                        _SelectedTabItem = value;
                        _SelectedTabItem.Focus();
                        NotifyPropertyChanged("SelectedTabItem");
                    }
                }
            }
        }
            
        /// <summary>
        /// Set by ClearCacheAndRestart so that ConfirmClose skips its question.
        /// </summary>
        public bool IsRequestClose
        {
            get
            {
                return (_IsAppRequestClose);
            }
            
            set
            {
                _IsAppRequestClose = value;
            }
        }
                            
        public DeviceCollection DeviceViews
        {
            get 
            {
                return _Devices;
            }
        }

        /// <summary>
        /// Raises a change for "StatusWindow" only, even though StatusMsg reads the same field.
        /// </summary>
        public object StatusWindow
        {
            get
            {
                return (_StatusWindow);
            }
            
            set
            {
                _StatusWindow = value;
                NotifyPropertyChanged("StatusWindow");
            }
        }

        public Command CCloseStatusGui
        {
            get { return _CCloseStatusGui;}
        }

        /// <summary>
        /// Must run before GotoHelpTab, MsgClosable or CCloseStatusGui are used. The start tab gets
        /// a new StartMenuView as its DataContext.
        /// </summary>
        public void AttachWindow(Window Win)
        {
            _MainWindow = Win;
            // The command exists before the window binds to it.
            _CCloseStatusGui = new Command(CmdCloseStatusGui, true);
            _MainWindow.DataContext = _Singleton;

            Win.Loaded  += MainWindow_Loaded;
            Win.KeyDown += MainWindow_KeyDown;

            TabItem ItStart  = _MainWindow.TryFindResource("StartTab") as TabItem;
            ItStart.DataContext = new StartMenuView();

            TabItem ItHelp   = _MainWindow.TryFindResource("HelpTab") as TabItem;
  
            _Singleton._Tabs.Add(ItStart);
            _Singleton._Tabs.Add(ItHelp);
            
            Win.Activated   += Win_Activated;
            Win.Closed      += Win_Closed;
        }

        /// <summary>
        /// A null view is ignored. The view added last becomes the active view, and its Activated,
        /// Closed and RequestClose events are wired back to this object.
        /// </summary>
        public void AttachView(IGuiView View)
        {
            if (View == null)
                return;

            _Views.Add(View);
            _ActiveViewIndex = _Views.IndexOf(View);

            View.Activated      += GuiMng_Activated;
            View.Closed         += GuiMng_Closed;
            View.RequestClose   += new EventHandler(GuiMng_RequestClose);
        }

        /// <summary>
        /// Clears the sender's message and the stored popup without calling PopupViewUpdate, so
        /// other views keep what they already show.
        /// </summary>
        void GuiMng_RequestClose(object sender, EventArgs e)
        {
            ((IGuiView)sender).StatusMsg = null;
            _PopupInViewNow = null;
        }

        /// <summary>
        /// The active index falls back to 0 whatever position the closed view had.
        /// </summary>
        void GuiMng_Closed(object sender, EventArgs e)
        {
            _Views.Remove((IGuiView)sender);
            ((IGuiView)sender).StatusMsg = null;
            _ActiveViewIndex = 0;
        }

        /// <summary>
        /// Moves the current popup onto the view that was just activated.
        /// </summary>
        void GuiMng_Activated(object sender, EventArgs e)
        {
            _ActiveViewIndex = _Views.IndexOf((IGuiView)sender);
            PopupViewUpdate();
        }

        /// <summary>
        /// Sets IsRequestClose first so the shutdown does not ask about open tabs. It then starts
        /// the helper program with the app path and the arguments shown, deletes the package
        /// manifest and shuts the application down.
        /// </summary>
        public void ClearCacheAndRestart()
        {
            _Singleton.IsRequestClose = true;

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = Main.AppEntry.AppPaths.AppPath + @"AppRun.exe",
                Arguments = "-f \"" + Main.AppEntry.AppPaths.AppPathWithName + "\" -d 3",
                UseShellExecute = false,
                CreateNoWindow = true
            });

            _RpfMng.DeleteManifest();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Only one popup is kept; a new one replaces any earlier one.
        /// </summary>
        public void AddPopup(object PopupViewModel)
        {
            _PopupInViewNow = PopupViewModel;
            PopupViewUpdate();
        }

        /// <summary>The popup shown now, or null.</summary>
        public object Popup
        {
            get { return _PopupInViewNow; }
        }

        public void RemovePopup()
        {
            _PopupInViewNow = null;
            PopupViewUpdate();
        }

        /// <summary>
        /// The IUiPrompt members forward to the popup methods, so prompts and popups share one
        /// slot.
        /// </summary>
        public void ShowPrompt(object ViewModel) => AddPopup(ViewModel);

        public void ClosePrompt() => RemovePopup();
        #endregion

        #region Class helper functions & events...

        /// <summary>
        /// Every view's message is cleared first and only the active view gets the popup. Example:
        /// with views A and B and index 1, B shows the popup and A shows nothing.
        /// </summary>
        private void PopupViewUpdate()
        {
            for (int i=0; i< _Views.Count; i++)
            {
                _Views[i].StatusMsg = null;
            }

            if (_Views.Count == 0)
                return;

            if (_ActiveViewIndex == -1) 
                _ActiveViewIndex = 0;

            _Views[_ActiveViewIndex].StatusMsg = _PopupInViewNow;
        }

        /// <summary>
        /// Raises this object's own RequestClose event.
        /// </summary>
        private void CmdCloseStatusGui()
        {
            OnRequestClose();
        }

        private void Win_Closed(object sender, EventArgs e)
        {
            OnClosed();
        }

        private void Win_Activated(object sender, EventArgs e)
        {
            OnActivated();
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(sender, e);
        }

        /// <summary>
        /// Selects the first document tab at index 2 when one exists, otherwise the start tab, then
        /// activates the window and raises MainWindowLoaded.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_Singleton._Tabs.Count > 2)
            {
                _Singleton._Tabs[2].IsSelected = true;
            }
            else
            {
                _Singleton._Tabs[0].IsSelected = true;
            }

            _MainWindow.Activate();

            OnMainWindowLoaded();
        }
        
        public event EventHandler Activated;
        
        private void OnActivated()
        {
            if (Activated != null)
                Activated.Invoke(this, new EventArgs());
        }

        public event EventHandler Closed;

        private void OnClosed()
        {
            if (Closed != null)
                Closed.Invoke(this, new EventArgs());
        }

        public event EventHandler RequestClose;

        private void OnRequestClose()
        {
            if (RequestClose != null)
                RequestClose.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Part of IGuiView; raises a change for "StatusMsg" and shares its field with
        /// StatusWindow.
        /// </summary>
        public object StatusMsg
        {
            get
            {
                return _StatusWindow;
            }
            set
            {
                _StatusWindow = value;
                NotifyPropertyChanged("StatusMsg");
            }
        }

        /// <summary>
        /// Reads and writes whether the close-status command can run, so it needs the command
        /// created in AttachWindow.
        /// </summary>
        public bool MsgClosable 
        {
            get
            {
                return _CCloseStatusGui.CanExecute;
            }
            set
            {
                _CCloseStatusGui.CanExecute = value;
            }

        }

        #endregion
        /// <summary>
        /// Implemented by the objects passed to CreateTabView; GetTabName gives the initial header.
        /// </summary>
        public interface IGuiTab
        {
            string GetTabName();
        }
    }
}
