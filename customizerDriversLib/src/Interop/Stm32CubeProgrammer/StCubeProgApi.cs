using System;

namespace customizerDriversLib.Interop.Stm32CubeProgrammer
{
    /// <summary>
    /// The STM32CubeProgrammer API functions StCubeProg calls; each operating system binds them to
    /// its own build of the library.
    /// </summary>
    internal abstract class StCubeProgApi
    {
        public abstract void SetLoadersPath(string path);

        public abstract void SetVerbosityLevel(int level);

        public abstract void SetDisplayCallbacks(DisplayCallbacks c);

        /// <summary>
        /// dfuList points to a pointer slot that receives the library-owned device array.
        /// </summary>
        public abstract int GetDfuDeviceList(IntPtr dfuList, int pid, int vid);

        public abstract void DeleteInterfaceList();

        public abstract int ConnectDfuBootloader(string usbIndex);

        public abstract int CheckDeviceConnection();

        public abstract void Disconnect();

        public abstract int GetStorageStructure(ref IntPtr deviceStorageStruct);

        public abstract void FreeLibraryMemory(IntPtr ptr);

        public abstract int ReadMemory(uint address, ref IntPtr data, uint size);

        public abstract int WriteMemory(uint address, byte[] data, uint size);

        public abstract int SectorErase(uint[] sectors, uint sectorNbr);

        public abstract int Execute(int address);

        public abstract IntPtr FileOpen(string filePath);

        public abstract void FreeFileData(IntPtr fileData);
    }
}
