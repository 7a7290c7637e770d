/*
 * Wraps one DeviceChange as a raw-data level service keyed by a search id. IsSupported and
 * GetService accept only the exact DeviceChange type, and GetService throws NotSupportedException
 * otherwise.
 */
using customizerDriversLib.Interop.Windows;
using System;

namespace customizerDriversLib.Entry.Devices.Services
{
    public class UsbDeviceUpdateHolder : IDeviceServices
    {
        public UsbDeviceUpdateHolder(object searchId, DeviceChange change)
        {
            _searchId = searchId;
            _change = change;
        }

        public object SearchId => _searchId;

        public DeviceServiceLevel Level => DeviceServiceLevel.RawData;

        public T? GetService<T>() where T : class
        {
            if(typeof(T) != typeof(DeviceChange))
            {
                throw new NotSupportedException();
            }

            return _change as T;
        }

        /// <summary>
        /// Types are compared exactly, so derived types and interface types report false.
        /// </summary>
        public bool IsSupported(Type service)
        {
            bool supported = false;

            if (service == typeof(DeviceChange))
            {
                supported = true;
            }

            return supported;
        }

        private readonly object _searchId;
        private readonly DeviceChange _change;
    }
}
