/*
 * Maps each abstract StCubeProgApi member onto a P/Invoke import of the same name in lower camel
 * case. StCubeProg reaches the Windows library only through these wrappers. They hold no state;
 * each passes its arguments through unchanged and returns the native result as is.
 */
using System;
using System.Runtime.InteropServices;

namespace customizerDriversLib.Interop.Stm32CubeProgrammer.Windows
{
    /// <summary>
    /// Binds the native programmer library by file name, so "CubeProgrammer_API.dll" must be
    /// resolvable by the native loader when the first import is called. Cdecl, as the Linux and
    /// Mac bindings; the callbacks go by value and file paths as UTF-16.
    /// </summary>
    internal class Windows_StCubeProgApi : StCubeProgApi
    {
        /// <summary>
        /// A bare file name, so the loader's search order picks the copy; a missing file surfaces
        /// as DllNotFoundException on the first call, which StCubeProg's Native catches.
        /// </summary>
        private const string Lib = "CubeProgrammer_API.dll";

        /// <summary>
        /// With no CharSet given, string parameters such as path here and usbIndex in
        /// connectDfuBootloader are marshalled as ANSI strings.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setLoadersPath(string path);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setVerbosityLevel(int level);

        /// <summary>
        /// The struct goes by value; the library may keep its three function pointers, which is why
        /// StCubeProg holds the delegates in fields.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setDisplayCallbacks(DisplayCallbacks callbacks);

        /// <summary>
        /// The first argument is a pointer to a caller-owned slot, not the list itself, and the
        /// product id comes before the vendor id.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int getDfuDeviceList(IntPtr stDFUList, int iPID, int iVID);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void deleteInterfaceList();

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int connectDfuBootloader(string usbIndex);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int checkDeviceConnection();

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void disconnect();

        /// <summary>
        /// ref IntPtr passes the address of the caller's variable, into which the library writes
        /// its structure pointer; StCubeProg later returns it through freeLibraryMemory.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int getStorageStructure(ref IntPtr deviceStorageStruct);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void freeLibraryMemory(IntPtr ptr);

        /// <summary>
        /// As with getStorageStructure, data receives a library-owned buffer that StCubeProg copies
        /// and then frees with freeLibraryMemory.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int readMemory(uint address, ref IntPtr data, uint size);

        /// <summary>
        /// The array goes as a pointer to its first element for the duration of the call;
        /// StCubeProg passes data.Size as size.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int writeMemory(uint address, byte[] data, uint size);

        /// <summary>
        /// The sector indices go as a pointer to the array's first element, with sectorNbr as their
        /// count.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int sectorErase(uint[] sectors, uint sectorNbr);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int execute(int address);

        /// <summary>
        /// CharSet.Unicode marshals the path as UTF-16, matching wchar_t on Windows; StCubeProg
        /// hands the returned pointer back to freeFileData.
        /// </summary>
        [DllImport(Lib, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr fileOpen(string filepath);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void freeFileData(IntPtr data);

        public override void SetLoadersPath(string path) => setLoadersPath(path);
        public override void SetVerbosityLevel(int level) => setVerbosityLevel(level);
        public override void SetDisplayCallbacks(DisplayCallbacks c) => setDisplayCallbacks(c);
        /// <summary>
        /// Keeps the pid-then-vid order that StCubeProg uses.
        /// </summary>
        public override int GetDfuDeviceList(IntPtr dfuList, int pid, int vid) => getDfuDeviceList(dfuList, pid, vid);
        public override void DeleteInterfaceList() => deleteInterfaceList();
        public override int ConnectDfuBootloader(string usbIndex) => connectDfuBootloader(usbIndex);
        public override int CheckDeviceConnection() => checkDeviceConnection();
        public override void Disconnect() => disconnect();
        public override int GetStorageStructure(ref IntPtr deviceStorageStruct) => getStorageStructure(ref deviceStorageStruct);
        public override void FreeLibraryMemory(IntPtr ptr) => freeLibraryMemory(ptr);
        public override int ReadMemory(uint address, ref IntPtr data, uint size) => readMemory(address, ref data, size);
        public override int WriteMemory(uint address, byte[] data, uint size) => writeMemory(address, data, size);
        public override int SectorErase(uint[] sectors, uint sectorNbr) => sectorErase(sectors, sectorNbr);
        public override int Execute(int address) => execute(address);
        public override IntPtr FileOpen(string filePath) => fileOpen(filePath);
        public override void FreeFileData(IntPtr fileData) => freeFileData(fileData);
    }
}
