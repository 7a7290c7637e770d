namespace customizerDriversLib.Interop.Stm32CubeProgrammer
{
    /// <summary>
    /// General information of the connected device.
    /// </summary>
    public class GeneralInfoParameters
    {
        public ushort DeviceId { get; set; }
    }
}
