/*
 * Registers one window for device-change notifications on each of a fixed set of interface GUIDs
 * and later releases them. Register stores one handle per GUID, and Unregister releases every
 * stored handle, so Register must run before Unregister. WinDetect calls both from its pump
 * thread, one before and one after the message loop.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using customizerDriversLib.Interop.Windows.Win32;

namespace customizerDriversLib.Interop.Windows
{
    internal class WinDeviceNotification
    {
        readonly IReadOnlyCollection<Guid> _guids;
        /// <summary>
        /// One slot per GUID; a failed registration leaves IntPtr.Zero in its slot.
        /// </summary>
        IntPtr[] _notificationHandles;

        public WinDeviceNotification(IReadOnlyCollection<Guid> deviceInterfaceGuids)
        {
            _guids = deviceInterfaceGuids;
        }

        public void Register(IntPtr winHandle)
        {
            // The array is sized from the GUID count, and slots are filled in the order the
            // collection yields its GUIDs.
            _notificationHandles = new IntPtr[_guids.Count];
            var counter = 0;
            foreach (var guid in _guids)
            {
                RegisterForDeviceNotifications(winHandle, guid, out _notificationHandles[counter]);
                counter++;
            }
        }

        public void Unregister()
        {
            foreach (var handle in _notificationHandles)
            {
                UnRegisterDeviceNotifications(handle);
            }
        }

        /// <summary>
        /// Builds a device-interface filter for one GUID in unmanaged memory and passes it to
        /// RegisterDeviceNotification; returns false when no handle comes back.
        /// </summary>
        private static bool RegisterForDeviceNotifications(IntPtr formHandle, Guid deviceInterfaceGuid, out IntPtr deviceNotificationHandle)
        {
            Win32.Dbt.DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new Win32.Dbt.DEV_BROADCAST_DEVICEINTERFACE();
            IntPtr ptrDevBroadcastDeviceInterface = IntPtr.Zero;
            try
            {
                int devBroadcastDeviceInterfaceSize = Marshal.SizeOf(devBroadcastDeviceInterface);

                // dbcc_size must hold the marshaled struct size for the filter to be accepted.
                devBroadcastDeviceInterface.dbcc_size = devBroadcastDeviceInterfaceSize;
                devBroadcastDeviceInterface.dbcc_devicetype = Win32.Dbt.DBT_DEVTYP_DEVICEINTERFACE;
                devBroadcastDeviceInterface.dbcc_reserved = 0;
                devBroadcastDeviceInterface.dbcc_classguid = deviceInterfaceGuid;
                ptrDevBroadcastDeviceInterface = Marshal.AllocHGlobal(devBroadcastDeviceInterfaceSize);
                Marshal.StructureToPtr(devBroadcastDeviceInterface, ptrDevBroadcastDeviceInterface, true);

                deviceNotificationHandle = WinUser.RegisterDeviceNotification(
                   formHandle,
                   ptrDevBroadcastDeviceInterface,
                   Win32Defs.DEVICE_NOTIFY_WINDOW_HANDLE
                );
                Marshal.PtrToStructure(ptrDevBroadcastDeviceInterface, devBroadcastDeviceInterface);
                if (deviceNotificationHandle == IntPtr.Zero)
                    return false;
                return true;
            }
            finally
            {
                // The filter memory is freed whatever the outcome, even if the registration call
                // throws.
                if (ptrDevBroadcastDeviceInterface != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptrDevBroadcastDeviceInterface);
            }
        }

        private static void UnRegisterDeviceNotifications(IntPtr deviceNotificationHandle)
        {
            WinUser.UnregisterDeviceNotification(deviceNotificationHandle);
        }
    }
}
