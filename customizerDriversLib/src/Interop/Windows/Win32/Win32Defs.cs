namespace customizerDriversLib.Interop.Windows.Win32
{
    /// <summary>
    /// Device-notification constants (Dbt.h, WinUser.h).
    /// </summary>
    internal static class Win32Defs
    {
        internal const uint DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        internal const int DBT_DEVICEARRIVAL = 0x8000;
        internal const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
    }
}
