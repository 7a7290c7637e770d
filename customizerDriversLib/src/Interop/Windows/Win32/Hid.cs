using System;
using System.Runtime.InteropServices;

namespace customizerDriversLib.Interop.Windows.Win32
{
    internal static class Hid
    {
        [DllImport("hid.dll")]
        internal static extern void HidD_GetHidGuid(ref Guid hidGuid);
    }
}
