namespace customizerDriversLib.Entry.Devices.Common
{
    /// <summary>
    /// Contract for creating a unque id using metadata information.
    /// </summary>
    /// <typeparam name="T">Metadata type</typeparam>
    public interface IUniqueIdGenerator<T>
    {
        /// <summary>
        /// The unique idea of the device.
        /// </summary>
        /// <returns>Unique Id</returns>
        T GenerateUniqueId();
    }
}
