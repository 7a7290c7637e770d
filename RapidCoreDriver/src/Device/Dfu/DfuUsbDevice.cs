/*
 * Represents a device in DFU mode as a UsbDevice that only stores its sDeviceInfo. Its add,
 * existing-add and removal hooks only write a log entry, and Terminate has nothing to release.
 */
using RapidCoreDriver.Device;
using RapidCoreDriver.Device_Factory;
using RapidCoreDriver.Main.Logging;
using ZenteVel.Logging;

namespace RapidCoreDriver.Device.Dfu
{
    internal class DfuUsbDevice : UsbDevice
    {
        public DfuUsbDevice(sDeviceInfo DeviceInfo)
        {
            _Info = DeviceInfo;
        }

        /// <summary>
        /// Reports true for every DFU device, as no check is made.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return true;
            }
        }

        public override void Terminate()
        {
            // Nothing to terminate on a DFU device
        }

        public override void UsbAdded()
        {            
            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "DfuUsbDevice>UsbAdded: Enter.");
        }

        public override void UsbAddedExisted()
        {
            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "DfuUsbDevice>UsbAddedExisted: Enter.");
        }

        public override void UsbRemoved()
        {            
            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "DfuUsbDevice>UsbRemoved: Enter.");
        }
    }
}
