/*
 * Immutable value pairing a device's info with a connection response, so both travel together as
 * one event. ToString prints both parts for logging.
 */
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Protocol.Responses.Connections;

namespace customizerDriversLib.Entry
{
    public readonly struct DeviceEvent
    {
        private readonly IDeviceInfo _deviceInfo;
        private readonly IConnectionResp _event;

        public DeviceEvent(IDeviceInfo deviceInfo, IConnectionResp deviceEvent)
        {
            _deviceInfo = deviceInfo;
            _event = deviceEvent;
        }

        public IDeviceInfo Info => _deviceInfo;

        public IConnectionResp Event => _event;

        public override string ToString()
        {
            // Each part is printed through its own ToString, with Info shown under the DeviceId
            // label.
            return $"{nameof(DeviceEvent)} <DeviceId: {Info}, Event: {_event}>";
        }
    }
}
