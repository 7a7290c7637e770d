namespace customizerDriversLib.Interop.Windows
{
    /// <summary>
    /// Whether a device interface arrived or was removed.
    /// </summary>
    public enum DeviceChangeType
    {
        Added,
        Removed
    }
}
