namespace ZenteVel.Devices
{
    /// <summary>
    /// Ready: up with a configuration; NoConfig: up without one; Dfu: in firmware-update mode;
    /// Unknown: absent or not yet read.
    /// </summary>
    public enum DeviceStatus
    {
        Unknown,
        Ready,
        NoConfig,
        Dfu
    }
}
