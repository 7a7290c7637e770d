namespace customizerDriversLib.Interop.Stm32CubeProgrammer
{
    /// <summary>
    /// Flash layout of the connected device: banks of sectors.
    /// </summary>
    public class StorageStructureHi
    {
        /// <summary>
        /// True when the layout could not be read; Banks is then empty.
        /// </summary>
        public bool Unknown { get; set; }

        public DeviceBankHi[] Banks { get; set; } = new DeviceBankHi[0];
    }

    public class DeviceBankHi
    {
        public BankSectorHi[] Sectors { get; set; } = new BankSectorHi[0];
    }

    public class BankSectorHi
    {
        public uint Index { get; set; }

        public uint Size { get; set; }

        public uint Address { get; set; }
    }
}
