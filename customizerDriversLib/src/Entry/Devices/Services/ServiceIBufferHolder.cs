/*
 * Wraps one IBuffer as a buffer-level service keyed by a search id. Only the exact IBuffer type is
 * accepted, and GetService throws NotSupportedException for anything else.
 */
using customizerDriversLib.Buffer;
using System;

namespace customizerDriversLib.Entry.Devices.Services
{
    public class ServiceIBufferHolder : IDeviceServices
    {
        public ServiceIBufferHolder(object searchId, IBuffer buffer)
        {
            _searchId = searchId;
            _buffer = buffer;
        }

        public object SearchId => _searchId;

        public DeviceServiceLevel Level => DeviceServiceLevel.Buffer;

        public T? GetService<T>() where T : class
        {
            if (typeof(T) != typeof(IBuffer))
            {
                throw new NotSupportedException();
            }

            // Returns the stored buffer, which is null only if null was passed to the constructor.
            return _buffer as T;
        }

        public bool IsSupported(Type service)
        {
            bool supported = false;

            if (service == typeof(IBuffer))
            {
                supported = true;
            }

            return supported;
        }

        private readonly object _searchId;
        private readonly IBuffer _buffer;
    }
}
