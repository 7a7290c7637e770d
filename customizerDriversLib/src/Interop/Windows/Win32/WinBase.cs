/*
 * Declares P/Invoke bindings and the DCB layout for reading and changing a serial port's comm
 * settings through kernel32. The usual pattern is to call GetCommState to fill a DCB, change
 * fields or flag properties, and pass it back with SetCommState. The option enums give named
 * values for the DTR, RTS, parity and stop-bit settings.
 */
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace customizerDriversLib.Interop.Windows.Win32
{
    // Windows API Structures, API Constants, API Functions
    // Originated from WinBase.h
    // Defines API's used in programs for communication wth device.
    internal static class WinBase
    {
        /// <summary>
        /// SetLastError lets callers read the failure code through Marshal.GetLastWin32Error; the
        /// search-path attribute limits loading to System32.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetCommState(
            SafeFileHandle hFile,
            ref DCB lpDCB);


        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetCommState(
            SafeFileHandle hFile,
            ref DCB lpDCB);

        // see DCB.flags
        public struct DCB
        {
            public uint DCBlength;      // sizeof(DCB)
            public uint BaudRate;       // current baud rate
            private uint flags;
            public ushort wReserved;        // not currently used
            public ushort XonLim;           // transmit XON threshold
            public ushort XoffLim;          // transmit XOFF threshold
            public byte ByteSize;               // number of bits/byte, 4-8
            public byte Parity;             // 0-4=no,odd,even,mark,space
            public byte StopBits;           // 0,1,2 = 1, 1.5, 2
            public byte XonChar;            // Tx and Rx XON character
            public byte XoffChar;           // Tx and Rx XOFF character
            public byte ErrorChar;          // error replacement character
            public byte EofChar;            // end of input character
            public byte EvtChar;            // received event character
            public ushort wReserved1;       // reserved; do not use

            /// <summary>
            /// Each flag property reads or writes bits of flags through BitUtil at its bit
            /// position. The two control-option properties also pass a width, and the setter stores
            /// the result back into the private field.
            /// </summary>
            public bool FBinary
            {
                get { return BitUtil.GetBitsValue(0, 1, flags) == 1; }
                set { flags = BitUtil.SetClearBit(value, 0, flags); }
            }
            public bool FParity
            {
                get { return BitUtil.GetBitsValue(1, 1, flags) == 1; }
                set { flags = BitUtil.SetClearBit(value, 1, flags); }
            }
            public bool FOutxCtsFlow
            {
                get { return BitUtil.GetBitsValue(2, 1, flags) == 1; }
                set { flags = BitUtil.SetClearBit(value, 2, flags); }
            }
            public bool FOutxDsrFlow
            {
                get { return BitUtil.GetBitsValue(3, 1, flags) == 1; }
                set { flags = BitUtil.SetClearBit(value, 3, flags); }
            }
            /// <summary>
            /// The option value is written into the bits from position 4, for example
            /// DtrControlEnable as 1.
            /// </summary>
            public DtrOptions FDtrControl
            {
                get { return (DtrOptions)BitUtil.GetBitsValue(4, 3, flags); }
                set { flags = BitUtil.ClearAndSetBits(4, 3, (int)value, flags); }
            }
            public bool FDsrSensitivity
            {
                get { return BitUtil.GetBitsValue(6, 1, flags) == 1; }
                set { flags = BitUtil.SetClearBit(value, 6, flags); }
            }
            public bool FTXContinueOnXoff
            {
                get { return BitUtil.GetBitsValue(7, 1, flags) == 1; }
                set { flags = BitUtil.SetClearBit(value, 7, flags); }
            }
            public bool FOutX
            {
                get { return BitUtil.GetBitsValue(8, 1, flags) == 1; }
                set { flags = BitUtil.SetClearBit(value, 8, flags); }
            }
            public bool FInX
            {
                get { return BitUtil.GetBitsValue(9, 1, flags) == 1; }
                set { flags = BitUtil.SetClearBit(value, 9, flags); }
            }
            public bool FErrorChar
            {
                get { return BitUtil.GetBitsValue(10, 1, flags) == 1; }
                set { flags = BitUtil.SetClearBit(value, 10, flags); }
            }
            public bool FNull
            {
                get { return BitUtil.GetBitsValue(11, 1, flags) == 1; }
                set { flags = BitUtil.SetClearBit(value, 11, flags); }
            }
            /// <summary>
            /// The option value is written into the bits from position 12; DCB is a value type, so
            /// the setter changes only this copy of the struct.
            /// </summary>
            public RtsOptions FRtsControl
            {
                get { return (RtsOptions)BitUtil.GetBitsValue(12, 3, flags); }
                set { flags = BitUtil.ClearAndSetBits(12, 3, (int)value, flags); }
            }
            public bool FAbortOnError
            {
                get { return BitUtil.GetBitsValue(14, 1, flags) == 1; }
                set { flags = BitUtil.SetClearBit(value, 14, flags); }
            }
        }

        /// <summary>
        /// Values are the numbers stored in the DCB's DTR bits.
        /// </summary>
        public enum DtrOptions
        {
            DtrControlDisable = 0,
            DtrControlEnable = 1,
            DtrControlHandshake = 2,
        }


        public enum RtsOptions 
        {
            RtsControlDisable = 0,
            RtsControlEnable = 1,
            RtsControlHandshake = 2,
            RtsControlToggle = 3,
        }

        
        /// <summary>
        /// Values are the ones expected by the DCB Parity byte.
        /// </summary>
        public enum ParityOptions
        {
            NoParity = 0,
            OddParity = 1,
            EvenParity = 2,
            MarkParity = 3,
            SpaceParity = 4,
        }

        
        /// <summary>
        /// Values are the codes for DCB StopBits, not bit counts: 1 means one and a half stop bits.
        /// </summary>
        public enum StopBitOptions
        {
            OneStopBit = 0,
            One5StopBits = 1,
            TwoStopBits = 2,
        }
    }
}
