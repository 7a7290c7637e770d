/*
 * Higher-level wrapper around an ICubeProgrammer that serves both device connection and hex-file
 * reading. It passes almost every call straight through. The exceptions are device enumeration
 * across a fixed set of vendor ids, and a null check on the device passed to Connect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using customizerDriversLib.Interop.Stm32CubeProgrammer;

namespace customizerDriversLib.Dfu
{
    // StCubeProg High level class
    public class StCubeProgHi : IDfuDeviceConnection, IDfuHexReader
    {
        // Communication layer
        private readonly ICubeProgrammer _cubeProgrammer;

        // Vendor ids
        private readonly int[] _vids = { 1155, 9877 };

        public StCubeProgHi(ICubeProgrammer programmer)
        {
            _cubeProgrammer = programmer;
        }

        /// <summary>
        /// A lazy iterator: nothing is queried until it is enumerated. Vendor ids are queried in
        /// array order with the same product id, and each device is yielded as it arrives.
        /// </summary>
        public IEnumerable<DfuDeviceListParameters> GetDfuDevices()
        {
            for (int i = 0; i < _vids.Length; i++)
            {
                var devList = _cubeProgrammer.GetDfuDevices(_vids[i], 57105);
                foreach (var dev in devList)
                {
                    yield return dev;
                }
            }
        }

        /// <summary>
        /// Enumerates GetDfuDevices fully. Each call queries the programmer again for every vendor
        /// id, so two calls can return different counts.
        /// </summary>
        public int Count()
        {
            return GetDfuDevices().Count();
        }

        public bool Connect(DfuDeviceListParameters device, out GeneralInfoParameters genInfo)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            // Only the device's usbindex is passed on. genInfo comes entirely from the programmer
            // call.
            return _cubeProgrammer.Connect(device.usbindex, out genInfo);
        }

        public void Disconnect()
        {
            _cubeProgrammer.Disconnect();
        }

        public bool Execute(int address)
        {
            return _cubeProgrammer.Execute(address);
        }

        public string GetLog()
        {
            return _cubeProgrammer.GetLog();
        }

        public bool IsConnected()
        {
            return _cubeProgrammer.IsConnected();
        }

        public bool ReadFile(string filePath, IList<DfuImageSpec> spec, out DfuImageSet dfuFile)
        {
            return _cubeProgrammer.ReadFile(filePath, spec, out dfuFile);
        }

        public bool ReadMemory(int address, int size, out DfuImageData data, IProgress<double> progress)
        {
            return _cubeProgrammer.ReadMemory(address, size, out data, progress);
        }

        public bool WriteMemory(DfuImageData data, IProgress<double> progress)
        {
            return _cubeProgrammer.WriteMemory(data, progress);
        }

        /// <summary>
        /// Returns the programmer's tuple unchanged, so the caller must check isValid before using
        /// structure.
        /// </summary>
        public (bool isValid, StorageStructureHi structure) GetMemoryStructure()
        {
            return _cubeProgrammer.GetMemoryStructure();
        }
    }
}
