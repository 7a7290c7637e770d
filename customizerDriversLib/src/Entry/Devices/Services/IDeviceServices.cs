using System;

namespace customizerDriversLib.Entry.Devices.Services
{
    /// <summary>
    /// To differentiate the service level
    /// </summary>
    public enum DeviceServiceLevel
    {
        /// <summary>
        /// Ordered from the lowest layer to the highest. Unknown is 0, so an unset level reads as
        /// Unknown.
        /// </summary>
        Unknown = 0,
        RawData = 1,
        Buffer = 2,
        Device = 3,
    }

    /// <summary>
    /// FUTURE - To generalize the device API, and layers below it like a highlevel API
    /// </summary>
    public interface IDeviceServices
    {
        /// <summary>
        /// Typed as object so that each implementation chooses its own key type.
        /// </summary>
        object SearchId { get; }

        /// <summary>
        /// Layer this class is located in
        /// </summary>
        DeviceServiceLevel Level { get; }

        /// <summary>
        /// is that particular service supported.
        /// </summary>
        /// <param name="service">Type of service</param>
        /// <returns>true if supported</returns>
        bool IsSupported(Type service);

        /// <summary>
        /// Get an instance of the requested service
        /// </summary>
        /// <typeparam name="T">Type of service</typeparam>
        /// <returns>instance of service if supported else null</returns>
        T GetService<T>() where T : class;
    }
}
