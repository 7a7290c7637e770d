using System;

namespace PelvaVio.GUI.Manager
{
    /// <summary>
    /// The device statuses a DeviceCollection offers for selection.
    /// </summary>
    [Flags]
    public enum DeviceSelectionStates
    {
        None = 0,
        Ready = 1,
        NoConfig = 2
    }
}
