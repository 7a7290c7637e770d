using System;
using System.Runtime.InteropServices;

namespace customizerDriversLib.Interop.Windows.Win32
{
    /// <summary>
    /// user32 device-notification registration.
    /// </summary>
    internal static class WinUser
    {
        [DllImport("user32.dll", SetLastError = true, EntryPoint = "RegisterDeviceNotificationW")]
        internal static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, uint flags);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool UnregisterDeviceNotification(IntPtr handle);
    }
}
