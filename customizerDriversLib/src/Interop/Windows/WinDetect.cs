/*
 * Watches for USB device interfaces appearing and disappearing and reports each change as a
 * DeviceChange to one callback. Run starts a background thread that creates a hidden window,
 * registers it for notifications on the given interface GUIDs and reports every already-present
 * interface as Added. The thread then pumps messages so that WM_DEVICECHANGE arrivals and removals
 * reach CustomWndProc. All callbacks therefore run on that thread, with uppercased paths and
 * numbers from a counter that starts at 1. Dispose posts WM_CLOSE, which ends the pump; the
 * notifications are then unregistered on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using customizerDriversLib.Interop.Windows.Win32;

namespace customizerDriversLib.Interop.Windows
{
    public class WinDetect : IDisposable
    {
        /// <summary>
        /// RegisterClassW fails with this code when the class name is already registered in the
        /// process; that case is tolerated.
        /// </summary>
        private const int ERROR_CLASS_ALREADY_EXISTS = 1410;
        private readonly IReadOnlyCollection<Guid> _deviceInterfaceGuids;
        readonly Action<DeviceChange> _callback;
        Thread _DetectThread;
        /// <summary>
        /// Number for the next DeviceChange; only the pump thread changes it.
        /// </summary>
        int _nextChangeMsgId = 1;
        bool _disposed;
        /// <summary>
        /// Window created by the pump thread; it is zero before that thread creates it and after
        /// Dispose.
        /// </summary>
        IntPtr _hwnd;
        WndProc m_wnd_proc_delegate;
        readonly WinDeviceNotification _notification;

        public WinDetect(IReadOnlyCollection<Guid> deviceInterfaceGuids, Action<DeviceChange> callback)
        {
            _deviceInterfaceGuids = deviceInterfaceGuids;
            _callback = callback;
            _notification = new WinDeviceNotification(deviceInterfaceGuids);
        }

        ~WinDetect()
        {
            // The finalizer also posts the close request if Dispose was never called.
            Dispose(false);
        }

        /// <summary>
        /// Starts message pump thread
        /// </summary>
        public void Run()
        {
            // A background thread, so a watcher that is never disposed does not keep the process
            // alive.
            _DetectThread = new Thread(RunPrivate)
            {
                IsBackground = true,
                Priority = ThreadPriority.AboveNormal,
                Name = "USB_Detect",
            };
            _DetectThread.Start();
        }

        nint CustomWndProc(IntPtr hWnd, uint msg, IntPtr wParam, nint lParam)
        {
            if (msg == User32.WM_DEVICECHANGE)
            {
                var wpInt = wParam.ToInt64();
                // Other device-change codes, such as query-remove, fall through to the default
                // handling.
                if (wpInt == Win32Defs.DBT_DEVICEARRIVAL || wpInt == Win32Defs.DBT_DEVICEREMOVECOMPLETE)
                {
                    Win32.Dbt.DEV_BROADCAST_HDR hdr = new Win32.Dbt.DEV_BROADCAST_HDR();
                    // Only the common header is read first, to learn which broadcast struct lParam
                    // really points to.
                    Marshal.PtrToStructure(lParam, hdr);

                    if (hdr.dbch_devicetype == Win32.Dbt.DBT_DEVTYP_DEVICEINTERFACE)
                    {
                        Win32.Dbt.DEV_BROADCAST_DEVICEINTERFACE devIntf = new Win32.Dbt.DEV_BROADCAST_DEVICEINTERFACE();
                        Marshal.PtrToStructure(lParam, devIntf);
                        // Paths are uppercased here and in the startup scan, so both give the same
                        // key for one device.
                        var change = new DeviceChange(
                           devIntf.dbcc_name.ToUpperInvariant(),
                           (wParam.ToInt64() == Win32Defs.DBT_DEVICEARRIVAL) ? DeviceChangeType.Added : DeviceChangeType.Removed,
                           _nextChangeMsgId
                        );
                        _callback(change);
                        _nextChangeMsgId++;
                    }
                }
            }
            // The window's end, from the WM_CLOSE that Dispose posts, ends the pump.
            else if (msg == User32.WM_DESTROY)
            {
                User32.PostQuitMessage(0);
            }
            return User32.DefWindowProcW(hWnd, msg, wParam, lParam);
        }

        void RunPrivate()
        {

            // Create a window to listen for device events
            CreateAndRegisterWindow("windetect");
            // Notifications are registered before the scan. Messages sent in the meantime wait
            // until the pump below starts, so a device attached during the scan is not lost.
            _notification.Register(_hwnd);
            if (_deviceInterfaceGuids.Count > 0)
            {
                foreach (var guid in _deviceInterfaceGuids)
                {
                    var paths = Win32DriverQuery.GetDeviceInterfacePaths(guid);

                    foreach (var path in paths)
                    {
                        _callback(new DeviceChange(path.ToUpperInvariant(), DeviceChangeType.Added, _nextChangeMsgId));
                        _nextChangeMsgId++;
                    }
                }
            }

            // Enter message pump to listen for windows messages.
            while (true)
            {
                // GetMessage returns 0 only for WM_QUIT, which is posted on WM_DESTROY, and -1 on
                // error, which is skipped.
                var gmResult = User32.GetMessage(out var msg, IntPtr.Zero, 0, 0);
                if (gmResult == 0) // WM_QUIT
                    break;
                if (gmResult == -1) // Error
                    continue;
                // Got a message. Check DBT_DEVICEARRIVAL/DBT_DEVICEREMOVECOMPLETE
                User32.TranslateMessage(ref msg);
                // Messages for _hwnd are routed to CustomWndProc on this thread.
                User32.DispatchMessage(ref msg);
            }
            // This is reached only after WM_QUIT, so unregistering happens on the pump thread
            // after the window is gone.
            _notification.Unregister();
        }

        private void CreateAndRegisterWindow(string className)
        {
            if (string.IsNullOrEmpty(className))
                throw new ArgumentException("className is null or empty", nameof(className));
            m_wnd_proc_delegate = CustomWndProc;
            var wndClass = new User32.WNDCLASS()
            {
                lpszClassName = className,
                lpfnWndProc = Marshal.GetFunctionPointerForDelegate(m_wnd_proc_delegate),
            };
            var classAtom = User32.RegisterClassW(ref wndClass);
            var lastError = Marshal.GetLastWin32Error();
            // A zero atom is accepted when the class already exists, so several instances share
            // the class name windetect.
            if (classAtom == 0 && lastError != ERROR_CLASS_ALREADY_EXISTS)
                throw new InvalidOperationException("Could not register window class");
            // A zero-sized window with no parent and no style, so it is never shown; its handle
            // receives the notifications and WM_CLOSE.
            _hwnd = User32.CreateWindowExW(
               0,
               className,
               String.Empty,
               0,
               0, 0,
               0, 0,
               IntPtr.Zero,
               IntPtr.Zero,
               IntPtr.Zero,
               IntPtr.Zero
            );
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls, including the finalizer, close the window
            // only once.
            if (!_disposed)
            {
                _disposed = true;

                if (_hwnd != IntPtr.Zero)
                {
                    // Only the pump thread can destroy its window, so it is asked to: the default
                    // WM_CLOSE handling destroys the window there.
                    User32.PostMessageW(_hwnd, User32.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    _hwnd = IntPtr.Zero;
                }
            }
        }

        // We must keep a reference so it is not garbage collected.
        private delegate nint WndProc(IntPtr hWnd, uint msg, nint wParam, nint lParam);
    }
}
