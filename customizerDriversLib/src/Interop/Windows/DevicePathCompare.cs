using customizerDriversLib.Entry;
using customizerDriversLib.Utility;
using System;
using System.Collections.Generic;

namespace customizerDriversLib.Interop.Windows
{
    public static class DevicePathCompare
    {
        public static bool InterfacePathMatches(string deviceInstanceId, string deviceInterfacePath)
        {
            if (deviceInstanceId == null)
            {
                throw new ArgumentNullException(nameof(deviceInstanceId));
            }
            if (deviceInterfacePath == null)
            {
                throw new ArgumentNullException(nameof(deviceInterfacePath));
            }
            var match = false;
            string[] di = deviceInterfacePath.Split('#');
            string[] did = di[1].Split('&');
            string[] idd = deviceInstanceId.Split('\\');
            string[] idid = idd[1].Split('&');
            if (string.Equals(idid[0], did[0], StringComparison.OrdinalIgnoreCase) &&
                string.Equals(idid[1], did[1], StringComparison.OrdinalIgnoreCase) &&
                string.Equals(idd[2], di[2], StringComparison.OrdinalIgnoreCase))
            {
                match = true;
            }

            return match;
        }

        /// <summary>
        /// True if any finder matches. An empty sequence gives false.
        /// </summary>
        public static bool DeviceInstanceIdMatches(IEnumerable<IUsbDeviceFinderWin> desired, string deviceInstanceId)
        {
            if (desired == null)
            {
                throw new ArgumentNullException(nameof(desired));
            }
            var match = false;
            foreach (var dev in desired)
            {
                if (dev.Match(deviceInstanceId))
                {
                    match = true;
                    break;
                }
            }

            return match;
        }
    }
}
