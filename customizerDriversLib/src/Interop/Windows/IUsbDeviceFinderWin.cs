using System;

namespace customizerDriversLib.Interop.Windows
{
    /// <summary>
    /// Selects the USB devices of one device interface class by their interface path.
    /// </summary>
    public interface IUsbDeviceFinderWin
    {
        /// <summary>
        /// The device interface GUID, used for notifications and enumeration.
        /// </summary>
        Guid ClassGuid { get; }

        bool Match(string info);
    }
}
