/*
 * Carries a buffer's transfer error to event handlers; the Error value is fixed at construction.
 */
using System;

namespace RapidCoreDriverLib.Buffers
{
    internal class IBufferErrorEventArgs : EventArgs
    {
        public IBufferErrorEventArgs(BufPacketSendErr Error)
        {
            this.Error = Error;
        }

        public BufPacketSendErr Error { get; }
    }
}
