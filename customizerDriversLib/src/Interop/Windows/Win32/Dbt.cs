/*
 * Declares the device-type codes and header layouts used to marshal Windows device broadcast
 * messages. The codes are compared against dbch_devicetype in the common header. The
 * device-interface layout adds a class GUID and an inline name.
 */
using System;
using System.Runtime.InteropServices;

namespace customizerDriversLib.Interop.Windows.Win32
{
    //https://www.pinvoke.net/default.aspx/user32/RegisterDeviceNotification.html
    //https://learn.microsoft.com/en-us/windows/win32/api/dbt/

    internal static class Dbt
    {
        internal const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        internal const int DBT_DEVTYP_HANDLE = 6;
        internal const int DBT_DEVTYP_OEM = 0;
        internal const int DBT_DEVTYP_PORT = 3;
        internal const int DBT_DEVTYP_VOLUME = 2;

        /// <summary>
        /// Declared as classes with sequential layout, so they marshal by reference and their
        /// fields keep declaration order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class DEV_BROADCAST_HDR
        {
            internal int dbch_size;
            internal int dbch_devicetype;
            internal int dbch_reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal class DEV_BROADCAST_DEVICEINTERFACE {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            /// <summary>
            /// Marshalled inline as a fixed 255-character buffer; with CharSet.Auto the character
            /// width follows the platform default.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string dbcc_name;
        }
    }
}
