using System;
using RapidCoreDriver.Support;
using RapidCoreDriverLib.Buffers;

namespace RapidCoreDriver.Buffers
{
    /// <summary>
    /// The byte link to a GSC400 through FTDI's D2XX library, at 115200 baud, 8 data bits, one
    /// stop bit, no parity. The first failed transfer closes the connection and raises SendError
    /// (IoErr) once; later transfers fail without it until the next Init.
    /// </summary>
    internal class GSC400FtdiBuffer : IBuffer
    {
        const uint BAUD_RATE = 115200;
        const uint READ_TIMEOUT = 500;
        const uint WRITE_TIMEOUT = 500;

        readonly object _Lock = new object();
        IntPtr _Handle = IntPtr.Zero;

        public event EventHandler<IBufferErrorEventArgs> SendError;

        public bool Init(string SerialNumber)
        {
            IntPtr handle;
            if (SerialNumber == null || Ftd2xx.FT_OpenEx(SerialNumber, Ftd2xx.FT_OPEN_BY_SERIAL_NUMBER, out handle) != Ftd2xx.FT_OK)
            {
                return true;
            }

            if (Ftd2xx.FT_SetBaudRate(handle, BAUD_RATE) != Ftd2xx.FT_OK
                || Ftd2xx.FT_SetDataCharacteristics(handle, Ftd2xx.FT_BITS_8, Ftd2xx.FT_STOP_BITS_1, Ftd2xx.FT_PARITY_NONE) != Ftd2xx.FT_OK
                || Ftd2xx.FT_SetTimeouts(handle, READ_TIMEOUT, WRITE_TIMEOUT) != Ftd2xx.FT_OK
                || Ftd2xx.FT_Purge(handle, Ftd2xx.FT_PURGE_RX | Ftd2xx.FT_PURGE_TX) != Ftd2xx.FT_OK)
            {
                Ftd2xx.FT_Close(handle);
                return true;
            }

            lock (_Lock)
            {
                _Handle = handle;
            }
            return false;
        }

        public void Write(byte[] Data)
        {
            IntPtr handle = _Handle;
            uint written;
            if (Ftd2xx.FT_Write(handle, Data, (uint)Data.Length, out written) != Ftd2xx.FT_OK || written != Data.Length)
            {
                ConnectionLost(handle);
            }
        }

        public int Read(byte[] Data)
        {
            IntPtr handle = _Handle;
            uint read;
            if (Ftd2xx.FT_Read(handle, Data, (uint)Data.Length, out read) == Ftd2xx.FT_OK)
            {
                return (int)read;
            }

            ConnectionLost(handle);
            return 0;
        }

        /// <summary>
        /// Closes the connection if open and drops every SendError subscriber; safe in any state.
        /// </summary>
        public void Terminate()
        {
            lock (_Lock)
            {
                Close();
                SendError = null;
            }
        }

        void ConnectionLost(IntPtr Handle)
        {
            EventHandler<IBufferErrorEventArgs> handler;
            lock (_Lock)
            {
                // Only the first failure on the open connection is reported.
                if (Handle == IntPtr.Zero || Handle != _Handle)
                {
                    return;
                }
                Close();
                handler = SendError;
            }

            if (handler != null)
            {
                handler(this, new IBufferErrorEventArgs(BufPacketSendErr.IoErr));
            }
        }

        void Close()
        {
            if (_Handle != IntPtr.Zero)
            {
                Ftd2xx.FT_Close(_Handle);
            }
            _Handle = IntPtr.Zero;
        }
    }
}
