/*
 * Wraps one DfuDevice as a device-level service found under a search id. Only DfuDevice is
 * supported: IsSupported checks for that exact type, and GetService throws NotSupportedException
 * for any other type argument.
 */
using customizerDriversLib.Buffer;
using customizerDriversLib.Entry.Devices.Dfu;
using System;

namespace customizerDriversLib.Entry.Devices.Services
{
    public class DfuDeviceUpdateHolder : IDeviceServices
    {
        public DfuDeviceUpdateHolder(object searchId, DfuDevice device)
            {
            _searchId = searchId;
            _device = device;
        }

        public object SearchId => _searchId;

        public DeviceServiceLevel Level => DeviceServiceLevel.Device;

        public T? GetService<T>() where T : class
        {
            // The match is exact, so a base class or interface of DfuDevice is rejected too.
            if (typeof(T) != typeof(DfuDevice))
            {
                throw new NotSupportedException();
            }

            return _device as T;
        }

        public bool IsSupported(Type service)
        {
            bool supported = false;

            if (service == typeof(DfuDevice))
            {
                supported = true;
            }

            return supported;
        }

        private readonly object _searchId;
        private readonly DfuDevice _device;
    }
}
