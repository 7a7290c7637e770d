/*
 * Device interface class GUIDs under which device paths are enumerated and change notifications
 * are registered. Most are fixed values built on each read, but Hid is requested from the system
 * HID library through HidD_GetHidGuid on every read.
 */
using System;

namespace customizerDriversLib.Interop.Windows.Win32
{
    public static class DeviceInterfaceGuids
    {
        public static Guid ComPort => new Guid("86E0D1E0-8089-11D0-9CE4-08003E301F73");

        public static Guid Hid
        {
            get
            {
                Guid hidGuid = new Guid();
                Win32.Hid.HidD_GetHidGuid(ref hidGuid);
                return hidGuid;
            }
        }

        public static Guid FtdiD2xx => new Guid("219d0508-57a8-4ff5-97a1-bd86587c6c7e");
        public static Guid DFU => new Guid("3fe809ab-fb91-4cb5-a643-69670d52366e");
        public static Guid DfuCubeProg => new Guid("010ece61-3e5f-4446-8b67-3c0f2b8cf0d9");
    }
}
