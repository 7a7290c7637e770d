/*
 * Turns Windows device-interface arrival and removal broadcasts into calls to a caller-supplied
 * handler. UsbDetection starts a background thread that creates a hidden Win form, registers that
 * form's window for notifications on each given interface class GUID, and runs a message loop on
 * it. The form's WndProc hands each WM_DEVICECHANGE message back to UsbDetection. UsbDetection
 * reads the device path from the broadcast and reports removals at once. It holds arrivals for one
 * second, so an arrival followed by a removal inside that window is never reported. Stop
 * unregisters the notifications and closes the form, which ends the message loop and the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using RapidCoreDriver.Support;
using System.Windows.Forms;
using System.Threading;

using RapidCoreDriver.Main.Logging;
using System.Threading.Tasks;
using RapidCoreDriver.Main;
using ZenteVel.Logging;

namespace RapidCoreDriver.AddRemove_Detection
{
    internal class UsbDetection
    {
        /// <summary>
        /// Called with true and the device path once an arrival has lasted through the one-second
        /// hold, and with false as soon as a removal arrives.
        /// </summary>
        internal delegate void DeviceDetect(bool DeviceArrived, string DevicePath);

        DeviceDetect _Handler;

        Thread _DetectThread;
        /// <summary>
        /// Milliseconds an arrival waits in _NewlyAdded before the handler is told about it.
        /// </summary>
        const int ADDED_DELAY = 1000;
        Win _UsbDet = new Win();

        /// <summary>
        /// Holds one registration handle per GUID passed to the constructor, in the same order; it
        /// is filled on the detection thread and released by Stop.
        /// </summary>
        IntPtr[] _Ptr_notification;
        /// <summary>
        /// Device paths whose arrival was seen but not yet reported; a path leaves the list when it
        /// is reported or when its removal arrives first.
        /// </summary>
        List<string> _NewlyAdded = new List<string>();

        internal UsbDetection(Guid[] DeviceInstanceGuids, DeviceDetect Handler)
        {
            RcDLog.Logger.LogEvent(LogEventType.Verbose, 0, "UsbDetection>UsbDetection: Start.");

            this._Handler = Handler;

            // The form must know this instance before its message loop starts, since WndProc calls
            // back into it without a null check.
            _UsbDet.SetUsbDetectionInstance(this);
            _DetectThread = new Thread(Thread_Detect);
            _DetectThread.IsBackground = true;
            _DetectThread.Priority = ThreadPriority.AboveNormal;
            _DetectThread.Name = "USB_Detect";
            // The GUID array travels through Thread.Start as an object and is cast back in
            // Thread_Detect.
            _DetectThread.Start(DeviceInstanceGuids);
        }

        /// <summary>
        /// Runs on the detection thread inside the form's WndProc, so the removal path and
        /// FilterAddedDevices touch _NewlyAdded from that one thread.
        /// </summary>
        internal void OnDeviceChange(Message m)
        {
            // DBT_DEVICEARRIVAL = 0x8000 = 32768
            // DBT_DEVICEREMOVECOMPLETE = 0x8004 = 32772
            if (m.WParam.ToInt32() == User32.DBT_DEVICEARRIVAL || m.WParam.ToInt32() == User32.DBT_DEVICEREMOVECOMPLETE)
            {
                // Create structure for message and get it.

                User32.DEV_BROADCAST_HDR DevBState = new User32.DEV_BROADCAST_HDR();
                // Only the common header is read first, to learn the broadcast type before the
                // larger interface structure is read.
                Marshal.PtrToStructure(m.LParam, DevBState);

                //Is the broadcast message device-related (DEV_BROADCAST_DEVICEINTERFACE)?            
                if (DevBState.dbch_devicetype == (int)User32.DEV_TYPE.DBT_DEVTYP_DEVICEINTERFACE)
                {
                    // Extract associated device path UID from message
                    string DevicePath = GetDevicePathFromWinMessage(m.LParam);

                    if (m.WParam.ToInt32() == User32.DBT_DEVICEARRIVAL)
                    {
                        RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "UsbDetection>OnDeviceChange: USB Device Added Detected - {0}.", DevicePath);

                        FilterAddedDevices(DevicePath);
                    }
                    else
                    {
                        RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "UsbDetection>OnDeviceChange: USB Device Removed Detected - {0}.", DevicePath);

                        // Dropping the path here cancels a pending arrival: if a device is
                        // unplugged within the one-second hold, AddedDelay finds nothing and the
                        // handler sees only the removal.
                        _NewlyAdded.Remove(DevicePath);

                        // Notify of the change
                        _Handler(false, DevicePath);
                    }
                }
            }
        }

        internal void Stop()
        {
            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "UsbDetection>Stop: Started.");

            // Each handle stored by Thread_Detect is released before the form is asked to close.
            foreach (IntPtr notification in _Ptr_notification)
            {
                UnRegisterDeviceNotifications(notification);
            }

            // Close is posted to the form's own thread because the window belongs to the detection
            // thread; closing the form passed to Application.Run ends that loop.
            _UsbDet.BeginInvoke(new Action(() => _UsbDet.Close()));
        }

        /// <summary>
        /// A repeated arrival for a path already waiting is ignored, so two arrival messages for
        /// one device within a second start one timer and give one report.
        /// </summary>
        void FilterAddedDevices(string DevicePath)
        {
            if (_NewlyAdded.IndexOf(DevicePath) < 0)
            {
                _NewlyAdded.Add(DevicePath);
                // FromCurrentSynchronizationContext captures the WinForms context of the detection
                // thread, so AddedDelay runs back on that thread, in step with OnDeviceChange.
                Delay.Start(ADDED_DELAY).ContinueWith(task => AddedDelay(DevicePath), TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        void AddedDelay(string DevicePath)
        {
            // A removal during the wait has already taken the path out, in which case nothing is
            // reported.
            if (_NewlyAdded.IndexOf(DevicePath) > -1)
            {
                RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "OnDeviceChange>AddedDelay: USB Device Added Event executed for {0}.", DevicePath);

                _Handler(true, DevicePath);

#pragma warning disable IDE0059 // Unnecessary assignment of a value
                _ = _NewlyAdded.Remove(DevicePath);
#pragma warning restore IDE0059 // Unnecessary assignment of a value
            }
        }

        /// <summary>
        /// Body of the USB_Detect thread; it returns only once the form is closed.
        /// </summary>
        void Thread_Detect(object DeviceInstanceGuids)
        {
            Guid[] Guids = (Guid[])DeviceInstanceGuids;

            _Ptr_notification = new IntPtr[Guids.Length];

            // Registration of Guids and their associated handles
            int i = 0;
            foreach (Guid guid in Guids)
            {
                // Reading Handle creates the form's window on this thread, which ties the window
                // and its messages to this thread's loop; a zero handle is stored if registration
                // fails.
                RegisterForDeviceNotifications(_UsbDet.Handle, guid, out _Ptr_notification[i]);
                i++;
            }

            // Zero opacity, together with hiding in Win_Activated, keeps the form from showing
            // while Application.Run displays it.
            _UsbDet.Opacity = 0;
            Application.Run(_UsbDet);

            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "OnDeviceChange>Thread_Detect: Exiting.");
        }

        /// <summary>
        /// Returns null when the broadcast is not a device interface. For example, dbch_size 100
        /// gives (100 − 32) / 2 = 34 characters. The array of 35 leaves room for the terminating
        /// zero, and the returned string keeps only the first 34.
        /// </summary>
        string GetDevicePathFromWinMessage(IntPtr ptr)
        {
            int size;

            User32.DEV_BROADCAST_DEVICEINTERFACE_W DevB = new User32.DEV_BROADCAST_DEVICEINTERFACE_W();
            User32.DEV_BROADCAST_HDR DevBState = new User32.DEV_BROADCAST_HDR();

            Marshal.PtrToStructure(ptr, DevBState);
            if (DevBState.dbch_devicetype == (int)User32.DEV_TYPE.DBT_DEVTYP_DEVICEINTERFACE)
            {
                // UID size is the size of the full structure minus size of the device type marker (size is size to each char of the UID)
                size = (DevBState.dbch_size - 32) / 2;

                // UID holder (null terminate at point 0 of UID)
                DevB.dbcc_name = new char[size + 1];

                // Get the device path UID
                Marshal.PtrToStructure(ptr, DevB);

                // New string removing the extra 0
                return (new string(DevB.dbcc_name, 0, size));
            }
            else
                return null;
        }

        /// <summary>
        /// Registers formHandle to receive arrival and removal broadcasts for interfaces of
        /// classGuid, and returns false when Windows hands back a zero handle.
        /// </summary>
        bool RegisterForDeviceNotifications(IntPtr formHandle, Guid classGuid, out IntPtr deviceNotificationHandle)
        {
            // Notification are sent out for device arrivals and removals of this guid type.

            // To perform notification the context, device guid type, and notification structure
            // needed to be determined.

            IntPtr NotificationBufferPtr = IntPtr.Zero;

            try
            {
                User32.DEV_BROADCAST_DEVICEINTERFACE DevBuffer = new User32.DEV_BROADCAST_DEVICEINTERFACE();

                // dbcc_size is set to the marshalled size of the structure, the same size later
                // used for the unmanaged copy.
                int DevBufferSize = Marshal.SizeOf(DevBuffer);
                DevBuffer.dbcc_size = DevBufferSize;
                DevBuffer.dbcc_devicetype = (int)User32.DEV_TYPE.DBT_DEVTYP_DEVICEINTERFACE;
                DevBuffer.dbcc_reserved = 0;
                DevBuffer.dbcc_classguid = classGuid;

                // Memory in unmanaged environment
                NotificationBufferPtr = Marshal.AllocHGlobal(DevBufferSize);

                // Copy Notification buffer to unmanaged memory area
                Marshal.StructureToPtr(DevBuffer, NotificationBufferPtr, true);

                deviceNotificationHandle = User32.RegisterDeviceNotification(formHandle, NotificationBufferPtr, (int)User32.DEVICE_NOTIFY.DEVICE_NOTIFY_WINDOW_HANDLE);

                Marshal.PtrToStructure(NotificationBufferPtr, DevBuffer);

                // Compares the handle with zero at the width of the current process, 8 bytes in
                // 64-bit and 4 in 32-bit.
                if ((IntPtr.Size == 8) ? (deviceNotificationHandle.ToInt64() == IntPtr.Zero.ToInt64()) : (deviceNotificationHandle.ToInt32() == IntPtr.Zero.ToInt32()))
                    return false;

                return true;
            }
            finally
            {
                // The unmanaged copy of the filter is freed on every path, including when
                // registration throws; only the returned handle is kept.
                if (NotificationBufferPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(NotificationBufferPtr);
            }
        }

        void UnRegisterDeviceNotifications(IntPtr deviceNotificationHandle)
        {
            User32.UnregisterDeviceNotification(deviceNotificationHandle);
        }
    }

    /// <summary>
    /// Hidden top-level window whose job is to own a message loop and forward WM_DEVICECHANGE to
    /// its UsbDetection.
    /// </summary>
    internal class Win : Form
    {
        UsbDetection instance;
        private System.ComponentModel.IContainer components;

        internal Win()
        {
            InitializeComponent();
        }

        internal void SetUsbDetectionInstance(UsbDetection instance)
        {
            this.instance = instance;
        }

        protected override void WndProc(ref Message m)
        {
            // Device-change messages go only to UsbDetection and are not passed to the base class;
            // every other message takes the normal Form path.
            if (m.Msg == User32.WmDeviceChange)
            {
                instance.OnDeviceChange(m);
                return;
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Hides the form whenever it becomes active, so the message window does not stay on
        /// screen.
        /// </summary>
        void Win_Activated(object sender, EventArgs e)
        {
            this.Visible = false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Win
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "Win";
            this.Text = "Win";
            this.Activated += new System.EventHandler(this.Win_Activated);
            this.ResumeLayout(false);

        }
    }
}
