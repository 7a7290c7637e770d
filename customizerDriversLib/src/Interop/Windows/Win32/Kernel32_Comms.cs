using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace customizerDriversLib.Interop.Windows.Win32
{
    /// <summary>
    /// kernel32 communication-event functions of a serial port handle.
    /// </summary>
    internal static class Kernel32_Comms
    {
        [Flags]
        internal enum CommMaskOptions : uint
        {
            EV_RxChar = 0x0001
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetCommMask(SafeFileHandle hFile, CommMaskOptions dwEvtMask);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool WaitCommEvent(SafeFileHandle hFile, out CommMaskOptions lpEvtMask, ref NativeOverlapped lpOverlapped);
    }
}
