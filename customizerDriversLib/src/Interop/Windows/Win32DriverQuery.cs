/*
 * Queries Windows SetupAPI for present devices. GetDeviceInterfacePaths lists the device paths of
 * all present interfaces of one interface GUID, optionally keeping only those that a set of
 * finders accepts. GetUsbDeviceInfo works the other way: it walks the present devices of a setup
 * class, finds the one whose instance id belongs to a given interface path, and collects its USB
 * ids, descriptions, install state, location and friendly name. Each public method opens a device
 * information set and destroys it in a finally block. The private helpers read the instance id and
 * single registry properties into fixed 500-unit buffers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using customizerDriversLib.Entry.Devices.Common;
using customizerDriversLib.Interop.Windows.Win32;

namespace customizerDriversLib.Interop.Windows
{
    public static class Win32DriverQuery
    {
        /// <summary>
        /// Capacity of the fixed buffers: characters for instance ids, bytes for registry
        /// properties.
        /// </summary>
        private const int BUFFER_SIZE = 500;
        /// <summary>
        /// Registry value types that GetDeviceInfo can turn into text; any other type yields null.
        /// </summary>
        private const int REG_SZ = 1;
        private const int REG_DWORD = 4;

        public static ICollection<string> GetDeviceInterfacePaths(Guid deviceInterfaceGuid)
        {
            // A null finder list means no filtering, so every present path is returned.
            return GetDeviceInterfacePaths(null, deviceInterfaceGuid);
        }

        public static ICollection<string> GetDeviceInterfacePaths(
            IEnumerable<IUsbDeviceFinderWin> devices,
            Guid deviceInterfaceGuid
        )
        {
            List<string> devicePaths = new List<string>(1);
            IntPtr hDevInfo = IntPtr.Zero;
            try
            {
                // DIGCF_DEVICEINTERFACE makes the GUID an interface class, and DIGCF_PRESENT
                // limits the set to devices currently attached.
                hDevInfo = SetupApi.SetupDiGetClassDevs(
                   ref deviceInterfaceGuid,
                   null,
                   IntPtr.Zero,
                   SetupApi.GetClassDevsFlags.DIGCF_DEVICEINTERFACE |
                   SetupApi.GetClassDevsFlags.DIGCF_PRESENT
                );
                SetupApi.SP_DEVICE_INTERFACE_DATA data = new SetupApi.SP_DEVICE_INTERFACE_DATA();
                // The API rejects the struct unless cbSize holds its own size.
                data.cbSize = Marshal.SizeOf(data);
                int index = 0; //  Device # in the set
                int bufferSize = 0;
                // Enumeration ends when the API reports no interface at the current index.
                while (SetupApi.SetupDiEnumDeviceInterfaces(
                          hDevInfo,
                          IntPtr.Zero,
                          ref deviceInterfaceGuid,
                          index,
                          ref data)
                      )
                {
                    // This first call passes no buffer; it only obtains the required size in
                    // bufferSize.
                    SetupApi.SetupDiGetDeviceInterfaceDetail(
                       hDevInfo,
                       ref data,
                       IntPtr.Zero,
                       0,
                       ref bufferSize,
                       IntPtr.Zero
                    );
                    IntPtr detailDataBuffer = Marshal.AllocHGlobal(bufferSize);

                    // The detail struct's cbSize must hold the fixed header size the API expects,
                    // not the buffer size. That is 4 plus one character (6 with Unicode) in a
                    // 32-bit process, and 8 in a 64-bit process, where padding rounds it up.
                    Marshal.WriteInt32(detailDataBuffer, (IntPtr.Size == 4) ? (4 + Marshal.SystemDefaultCharSize) : 8);

                    SetupApi.SetupDiGetDeviceInterfaceDetail(
                       hDevInfo,
                       ref data,
                       detailDataBuffer,
                       bufferSize,
                       ref bufferSize,
                       IntPtr.Zero
                    );

                    // The path string starts right after the 4-byte cbSize field.
                    string devicePath = Marshal.PtrToStringAuto(new IntPtr(detailDataBuffer.ToInt64() + 4));
                    // The buffer is freed as soon as the string is copied out, so nothing is held
                    // between iterations.
                    Marshal.FreeHGlobal(detailDataBuffer);
                    var shouldRegister = devices == null || DevicePathCompare.DeviceInstanceIdMatches(devices, devicePath);
                    if (shouldRegister)
                        devicePaths.Add(devicePath);
                    index++;
                }
                return devicePaths;
            }
            finally
            {
                SetupApi.SetupDiDestroyDeviceInfoList(hDevInfo);
            }
        }

        public static Win32DriverInfoData GetUsbDeviceInfo(string deviceInterfacePath, Guid deviceClassGuid)
        {
            IntPtr hDevInfo = IntPtr.Zero;
            try
            {
                // Without DIGCF_DEVICEINTERFACE the GUID selects a setup class, so callers pass a
                // class GUID such as those in DeviceClassGuids.
                hDevInfo = SetupApi.SetupDiGetClassDevs(
                   ref deviceClassGuid,
                   null,
                   IntPtr.Zero,
                   SetupApi.GetClassDevsFlags.DIGCF_PRESENT
                );
                SetupApi.SP_DEVINFO_DATA devInfoData = new SetupApi.SP_DEVINFO_DATA();
                devInfoData.cbSize = (uint)Marshal.SizeOf(devInfoData);
                int iterationsCount = 0;

                // Post-increment gives indices 0, 1, 2 and so on; the loop stops when the API
                // returns anything other than 1.
                while (SetupApi.SetupDiEnumDeviceInfo(hDevInfo, iterationsCount++, ref devInfoData) == 1)
                {
                    string devInstance = GetDeviceInstanceId(ref hDevInfo, ref devInfoData);
                    // The first device whose instance id matches the path is returned; if none
                    // matches, the method returns null.
                    if (DevicePathCompare.InterfacePathMatches(devInstance, deviceInterfacePath))
                    {                        
                        // VID, PID and serial are null when the instance id is not in the
                        // USB\VID_x&PID_y\serial form.
                        var (vid, pid, serial) = Win32StringParse.ParseDeviceInstanceId(devInstance);
                        return new Win32DriverInfoData()
                        {
                            UsbVid = vid,
                            UsbPid = pid,
                            UsbSerial = serial,
                            DeviceInstanceId = devInstance,
                            DeviceInterfacePath = deviceInterfacePath,
                            ManufactDesc = GetDeviceInfo(ref hDevInfo, ref devInfoData, SetupApi.SPDRP.MFG),
                            DeviceDesc = GetDeviceInfo(ref hDevInfo, ref devInfoData, SetupApi.SPDRP.DEVICEDESC),
                            InstallState = (SetupApi.DEVICE_INSTALL_STATE)Convert.ToUInt16(GetDeviceInfo(ref hDevInfo, ref devInfoData, SetupApi.SPDRP.SPDRP_INSTALL_STATE), CultureInfo.InvariantCulture),
                            Location = GetDeviceInfo(ref hDevInfo, ref devInfoData, SetupApi.SPDRP.SPDRP_LOCATION_INFORMATION),
                            FriendlyName = GetDeviceInfo(ref hDevInfo, ref devInfoData, SetupApi.SPDRP.FRIENDLYNAME)
                        };
                    }
                }
                return null;
            }
            finally
            {
                SetupApi.SetupDiDestroyDeviceInfoList(hDevInfo);
            }
        }

        private static string GetDeviceInstanceId(ref IntPtr DeviceInfoSet, ref SetupApi.SP_DEVINFO_DATA DevInfoData)
        {
            const int capacity = BUFFER_SIZE;
            int resultSize = 0;
            var buffer = new System.Text.StringBuilder(capacity);
            // Only the buffer's text is used, not the call's return value or resultSize.
            SetupApi.SetupDiGetDeviceInstanceId(DeviceInfoSet, ref DevInfoData, buffer, capacity, ref resultSize);
            return buffer.ToString();
        }

        private static string GetDeviceInfo(
           ref IntPtr deviceInfoSet,
           ref SetupApi.SP_DEVINFO_DATA devInfo,
           SetupApi.SPDRP requiredInfo)
        {
            IntPtr rawDeviceInfo = IntPtr.Zero;
            try
            {
                rawDeviceInfo = Marshal.AllocHGlobal(BUFFER_SIZE);
                // The property is read into a 500-byte buffer; if the read fails, the method
                // returns null.
                if (SetupApi.SetupDiGetDeviceRegistryProperty(
                   deviceInfoSet,
                   ref devInfo,
                   Convert.ToUInt32(requiredInfo, CultureInfo.InvariantCulture),
                   out uint regDataType,
                   rawDeviceInfo,
                   BUFFER_SIZE,
                   out uint bufferSize))
                {
                    switch (regDataType)
                    {
                        case REG_SZ:
                            // REG_SZ data is read as a null-terminated string in the platform's
                            // default character width.
                            return Marshal.PtrToStringAuto(rawDeviceInfo);

                        case REG_DWORD:
                            // REG_DWORD data becomes its signed decimal text, so a stored 4 reads
                            // as "4".
                            return Marshal.ReadInt32(rawDeviceInfo).ToString(CultureInfo.InvariantCulture);
                    }
                }
                return null;
            }
            finally
            {
                // This runs on every path, including the early returns from the switch.
                Marshal.FreeHGlobal(rawDeviceInfo);
            }
        }
    }
}
