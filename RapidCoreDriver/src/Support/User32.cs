using System;
using System.Runtime.InteropServices;

namespace RapidCoreDriver.Support
{
    /// <summary>
    /// The Win32 device-notification declarations UsbDetection uses. The structures are classes,
    /// as Marshal.PtrToStructure fills an existing object.
    /// </summary>
    internal static class User32
    {
        public const int WmDeviceChange = 0x0219;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        public enum DEV_TYPE { DBT_DEVTYP_DEVICEINTERFACE = 5 }

        public enum DEVICE_NOTIFY { DEVICE_NOTIFY_WINDOW_HANDLE = 0 }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, int Flags);

        [DllImport("user32.dll")]
        public static extern bool UnregisterDeviceNotification(IntPtr Handle);

        [StructLayout(LayoutKind.Sequential)]
        public class DEV_BROADCAST_HDR
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
        }

        /// <summary>
        /// The registration filter. The trailing short stands for the empty name, so the size is
        /// the native 32 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        /// <summary>
        /// An arrival or removal notice with the interface path (up to 255 characters).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class DEV_BROADCAST_DEVICEINTERFACE_W
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] dbcc_classguid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public char[] dbcc_name;
        }
    }
}
