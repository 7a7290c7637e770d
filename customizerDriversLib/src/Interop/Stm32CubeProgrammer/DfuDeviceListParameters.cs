namespace customizerDriversLib.Interop.Stm32CubeProgrammer
{
    /// <summary>
    /// One DFU device as the programmer library lists it.
    /// </summary>
    public class DfuDeviceListParameters
    {
        /// <summary>
        /// The library's USB index of the device, e.g. "USB1", which Connect takes.
        /// </summary>
        public string usbindex { get; set; }
    }
}
