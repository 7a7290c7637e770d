using customizerDriversLib.Interop.Stm32CubeProgrammer;
using System;
using System.Collections.Generic;

namespace customizerDriversLib.Dfu
{
    /// <summary>
    /// Connect takes an entry from GetDfuDevices, and genInfo may come back null. Memory reads,
    /// writes, layout queries and Execute act on the device from the last successful Connect.
    /// Connect, ReadFile, reads, writes and Execute return true if they failed.
    /// </summary>
    public interface IDfuDeviceConnection
    {
        /// <summary>
        /// Get and list new in DFU mode devices
        /// </summary>
        /// <returns>List of DFU device</returns>
        IEnumerable<DfuDeviceListParameters> GetDfuDevices();

        /// <summary>
        /// Device count in the list
        /// </summary>
        /// <returns>No. of devices</returns>
        int Count();

        /// <summary>
        /// Connect to a device that is in DFU mode
        /// </summary>
        /// <param name="device">Device info to connect</param>
        /// <param name="genInfo">Small info on connected device</param>
        /// <returns>True if it failed</returns>
        bool Connect(DfuDeviceListParameters device, out GeneralInfoParameters? genInfo);

        /// <summary>
        /// Checks if device is still connected
        /// </summary>
        /// <returns>True if connected</returns>
        bool IsConnected();

        /// <summary>
        /// Disconnects from currently connected device
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Gets the log
        /// </summary>
        /// <returns>Log text</returns>
        string GetLog();

        /// <summary>
        /// Reads the memory image and generate an STM32 image
        /// </summary>
        /// <param name="filePath">Memory image to read</param>
        /// <param name="spec">Specification of individual images</param>
        /// <param name="dfuFile">STM32 image</param>
        /// <returns>True if it failed</returns>
        bool ReadFile(string filePath, IList<DfuImageSpec> spec, out DfuImageSet dfuFile);

        /// <summary>
        /// Read device memory
        /// </summary>
        /// <param name="address">where</param>
        /// <param name="size">Size to read</param>
        /// <param name="data">data</param>
        /// <returns>True if it failed</returns>
        bool ReadMemory(int address, int size, out DfuImageData? data, IProgress<double> progress);

        /// <summary>
        /// Writes to device memory
        /// </summary>
        /// <param name="data">what to write</param>
        /// <returns>True if it failed</returns>
        bool WriteMemory(DfuImageData data, IProgress<double> progress);

        /// <summary>
        /// Gets the memory structure
        /// </summary>
        /// <returns>(True if successful, memory structure)</returns>
        (bool isValid, StorageStructureHi structure) GetMemoryStructure();

        /// <summary>
        /// jumps to an program address
        /// </summary>
        /// <param name="address">where</param>
        /// <returns>True if it failed</returns>
        bool Execute(int address);
    }
}
