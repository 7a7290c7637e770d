/*
 * Decides whether a device information string belongs to one USB vendor ID and, optionally, one
 * product ID, for devices in the COM port interface class.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Schema;
using customizerDriversLib.Entry;
using customizerDriversLib.Interop.Windows.Win32;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Interop.Windows
{
    public class ComPortUsbDeviceFinderWindows : IUsbDeviceFinderWin
    {
        private readonly int _vid;
        private readonly int? _pid;
        private readonly Guid _guid = DeviceInterfaceGuids.ComPort;
        public ComPortUsbDeviceFinderWindows(int vid, int? pid)
        {
            _vid = vid;
            _pid = pid;
        }

        public Guid ClassGuid => _guid;

        public bool Match(string info)
        {
            var match = false;
            if (info != null)
            {
                // Both sides are upper-cased, so matching ignores case. The ID is written as four
                // hex digits: vid 1234 becomes "VID_04D2". Null info never matches.
                if (info.ToUpperInvariant().Contains("VID_" + _vid.ToString("X4", CultureInfo.InvariantCulture).ToUpperInvariant()))
                {
                    // A null product ID accepts any product from the vendor.
                    if (_pid == null || info.ToUpperInvariant().Contains("PID_" + _pid.Value.ToString("X4", CultureInfo.InvariantCulture).ToUpperInvariant()))
                    {
                        match = true;
                    }
                }
            }

            return match;
        }
        
    }
}
