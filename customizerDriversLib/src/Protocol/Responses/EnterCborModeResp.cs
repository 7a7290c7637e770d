/*
 * Recognizes the device's text reply that confirms a switch to CBOR mode and wraps it as an
 * AsciiResponse subtype.
 */
using System;

namespace customizerDriversLib.Protocol.Responses
{
    public class EnterCborModeResp : AsciiResponse
    {
        public static IResponse Create(string rawData)
        {
            IResponse resp = null;
            // The prefix test is case-sensitive, so "cbor ok" does not match. RespFactory passes
            // in trimmed text, and a null input returns null.
            if (rawData is not null && rawData.StartsWith("CBOR", StringComparison.InvariantCulture))
            {
                resp = new EnterCborModeResp(rawData);
            }
            return resp;
        }

        public EnterCborModeResp(string msg) : base(msg) { }

        public override string ToString()
        {
            return "EnterCborModeResp : " + this.Message;
        }
    }
}
