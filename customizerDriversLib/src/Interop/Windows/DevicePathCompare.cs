/*
 * Compares Windows device identifiers: an instance id against an interface path by their shared id
 * fields, and an instance id against a set of finders. A null argument that is checked throws
 * ArgumentNullException.
 */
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
            // The first two '&' fields of the segment after the first '#', and the next '#'
            // segment, must equal the first two '&' fields after the first '\' and the third '\'
            // segment of the instance id, ignoring case. Example: "USB\VID_1&PID_2\SN" matches
            // "\\?\USB#VID_1&PID_2#SN#x". An input with too few parts throws
            // IndexOutOfRangeException.
            string[] pathParts = deviceInterfacePath.Split('#');
            string[] pathIds = pathParts[1].Split('&');
            string[] instanceParts = deviceInstanceId.Split('\\');
            string[] instanceIds = instanceParts[1].Split('&');
            if (string.Equals(instanceIds[0], pathIds[0], StringComparison.OrdinalIgnoreCase) &&
                string.Equals(instanceIds[1], pathIds[1], StringComparison.OrdinalIgnoreCase) &&
                string.Equals(instanceParts[2], pathParts[2], StringComparison.OrdinalIgnoreCase))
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
                    // Stops at the first finder that matches, so later finders are not asked.
                    break;
                }
            }

            return match;
        }
    }
}
