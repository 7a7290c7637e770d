using System.Collections.Generic;

namespace customizerDriversLib.Protocol.Responses.Cbor
{
    public class UnsecureResp : CborResponse
    {
        /// <summary>
        /// Response to cmd 151. Result is not overridden, so reading it throws
        /// NotSupportedException.
        /// </summary>
        public UnsecureResp(Dictionary<string, object> msg) : base(msg) { }
    }
}
