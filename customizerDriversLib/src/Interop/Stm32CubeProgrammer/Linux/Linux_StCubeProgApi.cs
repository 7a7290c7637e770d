/*
 * Binds the CubeProgrammer_API native library on Linux through P/Invoke and exposes the entry
 * points it uses as overrides of StCubeProgApi. Each wrapper forwards its arguments unchanged and
 * returns the native int code or pointer without checking it, so callers must interpret results
 * themselves. The macOS class below declares the same imports against a .dylib.
 */
using System;
using System.Runtime.InteropServices;

namespace customizerDriversLib.Interop.Stm32CubeProgrammer.Linux
{
    internal class Linux_StCubeProgApi : StCubeProgApi
    {
        #region Imports

        /// <summary>
        /// The file name includes the .so extension, so the runtime probes for exactly this name.
        /// The library is loaded on the first call to any import, and a file that cannot be found
        /// then surfaces as a DllNotFoundException.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setLoadersPath(string path);

        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setVerbosityLevel(int level);

        /// <summary>
        /// The struct is passed by reference, so the native side receives a pointer to it rather
        /// than a copy of its fields.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setDisplayCallbacks(
            ref DisplayCallbacks callbacks
        );

        /// <summary>
        /// The list argument is a raw pointer supplied by the caller; nothing here allocates or
        /// reads what it points to.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern int getDfuDeviceList(
            IntPtr stDFUList,
            int iPID,
            int iVID
        );

        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void deleteInterfaceList();

        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern int connectDfuBootloader(
            string usbIndex
        );

        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern int checkDeviceConnection();

        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void disconnect();

        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr getDeviceGeneralInf();
        
        /// <summary>
        /// The pointer is passed by ref so the native side can write a pointer into the caller's
        /// variable. The memory behind that pointer is native, not managed.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern int getStorageStructure(ref IntPtr deviceStorageStruct);
        
        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void freeLibraryMemory(IntPtr ptr);

        /// <summary>
        /// CharSet.Unicode marshals both path strings as UTF-16. Imports without it use the default
        /// Ansi marshalling, which sends UTF-8 on Linux; fileOpen below uses the same wide form.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.so", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int downloadFile(
            string filepath,
            uint address,
            uint skipErase,
            uint verify,
            string binPath
        );

        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern int execute(int address);

        [DllImport(@"CubeProgrammer_API.so", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr fileOpen(
            string filepath
        );

        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern int verify(
            IntPtr fileData,
            uint address
        );

        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sectorErase(
            uint[] sectors,
            uint sectorNbr
        );

        /// <summary>
        /// Only a pointer to the array's contents crosses to native code, so size is the native
        /// side's sole bound. It must not exceed data.Length.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern int writeMemory(
            uint address,
            byte[] data,
            uint size
        );
        
        /// <summary>
        /// As with getStorageStructure, the native side writes a pointer into data. The wrapper
        /// returns it without copying the bytes it points to.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern int readMemory(uint address, ref IntPtr data, uint size);

        [DllImport(@"CubeProgrammer_API.so", CallingConvention = CallingConvention.Cdecl)]
        private static extern void freeFileData(IntPtr data);

        #endregion

        public override int CheckDeviceConnection()
        {
            return checkDeviceConnection();
        }

        public override int GetStorageStructure(ref IntPtr deviceStorageStruct)
        {
            return getStorageStructure(ref deviceStorageStruct);
        }

        public override void FreeLibraryMemory(IntPtr ptr)
        {
            freeLibraryMemory(ptr);
        }

        public override void SetLoadersPath(string path) => setLoadersPath(path);
        public override void SetVerbosityLevel(int level) => setVerbosityLevel(level);
        public override void SetDisplayCallbacks(DisplayCallbacks c) => setDisplayCallbacks(ref c);
        public override int GetDfuDeviceList(IntPtr dfuList, int pid, int vid) => getDfuDeviceList(dfuList, pid, vid);
        public override void DeleteInterfaceList() => deleteInterfaceList();
        public override int ConnectDfuBootloader(string usbIndex) => connectDfuBootloader(usbIndex);
        public override void Disconnect() => disconnect();
        public override int ReadMemory(uint address, ref IntPtr data, uint size) => readMemory(address, ref data, size);
        public override int WriteMemory(uint address, byte[] data, uint size) => writeMemory(address, data, size);
        public override int SectorErase(uint[] sectors, uint sectorNbr) => sectorErase(sectors, sectorNbr);
        public override int Execute(int address) => execute(address);
        public override IntPtr FileOpen(string filePath) => fileOpen(filePath);
        public override void FreeFileData(IntPtr fileData) => freeFileData(fileData);
    }
}
