using System;
using System.Collections.Generic;
using customizerDriversLib.Dfu;

namespace customizerDriversLib.Interop.Stm32CubeProgrammer
{
    /// <summary>
    /// The STM32CubeProgrammer operations StCubeProgHi uses. Connect, Execute, ReadFile,
    /// ReadMemory and WriteMemory return true when they failed.
    /// </summary>
    public interface ICubeProgrammer
    {
        IEnumerable<DfuDeviceListParameters> GetDfuDevices(int vid, int pid);

        bool Connect(string usbIndex, out GeneralInfoParameters genInfo);

        void Disconnect();

        bool IsConnected();

        bool Execute(int address);

        string GetLog();

        bool ReadFile(string filePath, IList<DfuImageSpec> spec, out DfuImageSet dfuFile);

        bool ReadMemory(int address, int size, out DfuImageData data, IProgress<double> progress);

        bool WriteMemory(DfuImageData data, IProgress<double> progress);

        /// <summary>
        /// The structure is never null: when the layout could not be read it is Unknown.
        /// </summary>
        (bool isValid, StorageStructureHi structure) GetMemoryStructure();
    }
}
