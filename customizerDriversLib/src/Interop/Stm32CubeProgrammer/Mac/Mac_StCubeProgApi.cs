/*
 * Binds the CubeProgrammer_API native library on macOS through P/Invoke, matching the Linux class
 * import for import apart from the library file name. Each override of StCubeProgApi forwards its
 * arguments to one native function and returns the raw result. No wrapper validates arguments or
 * translates error codes, so callers must interpret them.
 */
using System;
using System.Runtime.InteropServices;

namespace customizerDriversLib.Interop.Stm32CubeProgrammer.Mac
{
    internal class Mac_StCubeProgApi : StCubeProgApi
    {
        #region Imports

        /// <summary>
        /// The .dylib name is fixed here, so the runtime probes for exactly this file. The library
        /// loads lazily on the first call to any import, and a failed search shows up then rather
        /// than at construction.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setLoadersPath(string path);

        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setVerbosityLevel(int level);

        /// <summary>
        /// The struct is passed by reference, so native code is handed the address of the struct
        /// given to this call.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setDisplayCallbacks(
            ref DisplayCallbacks callbacks
        );

        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern int getDfuDeviceList(
            IntPtr stDFUList,
            int iPID,
            int iVID
        );

        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern void deleteInterfaceList();

        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern int connectDfuBootloader(
            string usbIndex
        );

        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern int checkDeviceConnection();

        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern void disconnect();

        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr getDeviceGeneralInf();
        
        /// <summary>
        /// The native side writes a pointer back into deviceStorageStruct; the managed side
        /// receives only the address, not a copy of the structure.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern int getStorageStructure(ref IntPtr deviceStorageStruct);
        
        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern void freeLibraryMemory(IntPtr ptr);

        /// <summary>
        /// Both path strings are sent as UTF-16 because of CharSet.Unicode. Imports without a
        /// CharSet marshal strings as UTF-8 on macOS.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.dylib", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int downloadFile(
            string filepath,
            uint address,
            uint skipErase,
            uint verify,
            string binPath
        );

        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern int execute(int address);

        [DllImport(@"CubeProgrammer_API.dylib", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr fileOpen(
            string filepath
        );

        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern int verify(
            IntPtr fileData,
            uint address
        );

        /// <summary>
        /// The array reaches native code as a bare pointer, so sectorNbr alone tells it how many
        /// entries to read. For example, erasing sectors 0 and 1 needs an array of length 2 and
        /// sectorNbr 2.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sectorErase(
            uint[] sectors,
            uint sectorNbr
        );

        /// <summary>
        /// As with sectorErase, size is the only length native code sees for data.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern int writeMemory(
            uint address,
            byte[] data,
            uint size
        );
        
        /// <summary>
        /// data is updated by the native side with a pointer; ReadMemory hands that pointer
        /// straight back to its caller.
        /// </summary>
        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
        private static extern int readMemory(uint address, ref IntPtr data, uint size);

        [DllImport(@"CubeProgrammer_API.dylib", CallingConvention = CallingConvention.Cdecl)]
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
        /// <summary>
        /// A reference to the local parameter c, itself a copy of the caller's struct, is what
        /// reaches native code.
        /// </summary>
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
