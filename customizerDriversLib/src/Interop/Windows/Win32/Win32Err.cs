/*
 * Named Win32 error code values for the interop layer.
 */
namespace customizerDriversLib.Interop.Windows.Win32
{
    /// <summary>
    /// Common Win32 Return Codes
    /// </summary>
    internal class Win32Err
    {
        internal const int ERROR_SUCCESS = 0;
        internal const int ERROR_INVALID_HANDLE = 6;
        internal const int ERROR_BAD_COMMAND = 22;
        /// <summary>
        /// This code marks an overlapped operation that is still in progress, not a failure.
        /// </summary>
        internal const int ERROR_IO_PENDING = 997;
    }
}
