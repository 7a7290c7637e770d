/*
 * Declares the D2XX entry points and constants used to list FTDI units, open one, set its line and
 * timeouts, clear its queues, and move bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace RapidCoreDriver.Support
{
    /// <summary>
    /// The calls the driver makes into FTDI's D2XX library (ftd2xx.dll, installed with FTDI's
    /// driver). Each returns an FT_STATUS.
    /// </summary>
    internal static class Ftd2xx
    {
        /// <summary>
        /// Resolved by the platform's library search, so ftd2xx.dll must be loadable at run time.
        /// </summary>
        const string Lib = "ftd2xx";

        public const uint FT_OK = 0;
        /// <summary>
        /// Tells FT_OpenEx that its string argument is a serial number.
        /// </summary>
        public const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
        /// <summary>
        /// The two purge masks can be combined, so 3 clears both queues.
        /// </summary>
        public const uint FT_PURGE_RX = 1;
        public const uint FT_PURGE_TX = 2;
        public const byte FT_BITS_8 = 8;
        public const byte FT_STOP_BITS_1 = 0;
        public const byte FT_PARITY_NONE = 0;

        /// <summary>
        /// Builds the device list and gives its count; FT_GetDeviceInfoDetail indexes into this
        /// list from 0 to NumDevs minus 1, so call this first.
        /// </summary>
        [DllImport(Lib)]
        public static extern uint FT_CreateDeviceInfoList(out uint NumDevs);

        /// <summary>
        /// SerialNumber takes 16 bytes and Description 64, each NUL-terminated.
        /// </summary>
        [DllImport(Lib)]
        public static extern uint FT_GetDeviceInfoDetail(uint Index, out uint Flags, out uint Type, out uint Id, out uint LocId, byte[] SerialNumber, byte[] Description, out IntPtr Handle);

        /// <summary>
        /// The handle it gives is what every later call takes, and FT_Close releases it.
        /// </summary>
        [DllImport(Lib)]
        public static extern uint FT_OpenEx([MarshalAs(UnmanagedType.LPStr)] string Arg, uint Flags, out IntPtr Handle);

        [DllImport(Lib)]
        public static extern uint FT_Close(IntPtr Handle);

        [DllImport(Lib)]
        public static extern uint FT_SetBaudRate(IntPtr Handle, uint BaudRate);

        [DllImport(Lib)]
        public static extern uint FT_SetDataCharacteristics(IntPtr Handle, byte WordLength, byte StopBits, byte Parity);

        /// <summary>
        /// Both timeouts are in milliseconds.
        /// </summary>
        [DllImport(Lib)]
        public static extern uint FT_SetTimeouts(IntPtr Handle, uint ReadTimeout, uint WriteTimeout);

        [DllImport(Lib)]
        public static extern uint FT_Purge(IntPtr Handle, uint Mask);

        [DllImport(Lib)]
        public static extern uint FT_Write(IntPtr Handle, byte[] Buffer, uint BytesToWrite, out uint BytesWritten);

        /// <summary>
        /// It may return FT_OK with BytesReturned below BytesToRead once the read timeout passes.
        /// </summary>
        [DllImport(Lib)]
        public static extern uint FT_Read(IntPtr Handle, byte[] Buffer, uint BytesToRead, out uint BytesReturned);
    }
}
