/*
 * Splits a USB device instance id into its vendor id, product id and serial, and returns nulls
 * when the id does not follow the expected shape.
 */
using System;
using System.Globalization;

namespace customizerDriversLib.Interop.Windows
{
    public static class Win32StringParse
    {
        /// <summary>
        /// For example, USB\VID_1234&amp;PID_00FF\SN01 gives (4660, 255, "SN01"). The id must have
        /// exactly three backslash parts with USB first, and the middle part must have exactly two
        /// ampersand parts. So an id whose middle is VID_1234&amp;PID_00FF&amp;MI_00 yields all
        /// nulls, as does any non-hex digit.
        /// </summary>
        public static (int? vid, int? pid, string serial) ParseDeviceInstanceId(string instanceId)
        {
            int? vid = null;
            int? pid = null;
            string serial = null;
            if (instanceId != null)
            {
                var parts = instanceId.Split('\\');
                if (parts.Length == 3 && parts[0].Equals("USB", StringComparison.OrdinalIgnoreCase))
                {
                    var midParts = parts[1].Split('&');
                    if (midParts.Length == 2 && midParts[0].StartsWith("VID_", StringComparison.OrdinalIgnoreCase) && midParts[1].StartsWith("PID_", StringComparison.OrdinalIgnoreCase))
                    {
                        var vidString = midParts[0].Replace("VID_", "", StringComparison.OrdinalIgnoreCase);
                        var pidString = midParts[1].Replace("PID_", "", StringComparison.OrdinalIgnoreCase);
                        // Values are assigned only when both numbers parse, so the result has
                        // either all three parts or none.
                        if (int.TryParse(vidString, NumberStyles.HexNumber,
                           CultureInfo.InvariantCulture, out var parsedVid)
                           && int.TryParse(pidString, NumberStyles.HexNumber,
                           CultureInfo.InvariantCulture, out var parsedPid))
                        {
                            vid = parsedVid;
                            pid = parsedPid;
                            serial = parts[2];
                        }
                    }
                }
            }
            return (vid, pid, serial);
        }
    }
}
