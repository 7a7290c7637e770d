using System;
using System.Runtime.InteropServices;

namespace customizerDriversLib.Interop.Stm32CubeProgrammer
{
    /// <summary>
    /// The library's displayCallBacks: function pointers of Cdecl delegates
    /// void(), void(int msgType, wchar_t* str) and void(int x, int n).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DisplayCallbacks
    {
        public IntPtr initProgressBar;
        public IntPtr logMessage;
        public IntPtr loadBar;
    }
}
