using System;
using System.Collections.Generic;
using System.Text;
using customizerDriversLib.Interop.Windows.Win32;
using RapidCoreDriver.Support;

namespace RapidCoreDriver.Device.FtdiUsb
{
    /// <summary>
    /// The units FTDI's D2XX library lists now, each by the interface path Windows gives it:
    /// \\?\USB#VID_vvvv&amp;PID_pppp#serial#{D2XX interface GUID}.
    /// </summary>
    internal static class FtdiD2xxQuery
    {
        /// <summary>
        /// Sets DeviceSpecificInfo to the D2XX serial number in the unit's path when the library
        /// lists a unit with that path now, else to null.
        /// </summary>
        public static void Info(sDeviceInfo Info)
        {
            Info.DeviceSpecificInfo = null;
            foreach (string path in DevicePaths())
            {
                if (string.Equals(path, Info.DevicePath, StringComparison.OrdinalIgnoreCase))
                {
                    Info.DeviceSpecificInfo = path.Split('#')[2];
                }
            }
        }

        /// <summary>
        /// The paths of the units listed now; none when the D2XX library, which comes with FTDI's
        /// driver, cannot be loaded.
        /// </summary>
        public static List<string> DevicePaths()
        {
            List<string> paths = new List<string>();
            uint count;
            try
            {
                if (Ftd2xx.FT_CreateDeviceInfoList(out count) != Ftd2xx.FT_OK)
                {
                    return paths;
                }
            }
            catch (DllNotFoundException)
            {
                return paths;
            }

            for (uint i = 0; i < count; i++)
            {
                uint flags, type, id, locId;
                IntPtr handle;
                byte[] serial = new byte[16];
                if (Ftd2xx.FT_GetDeviceInfoDetail(i, out flags, out type, out id, out locId, serial, new byte[64], out handle) != Ftd2xx.FT_OK)
                {
                    continue;
                }

                string serialText = Encoding.ASCII.GetString(serial).Split('\0')[0];
                paths.Add(string.Format(@"\\?\USB#VID_{0:X4}&PID_{1:X4}#{2}#{3:B}", id >> 16, id & 0xFFFF, serialText, DeviceInterfaceGuids.FtdiD2xx));
            }
            return paths;
        }
    }
}
