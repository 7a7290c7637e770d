/*
 * The success response for the unsecure command. It takes its command id from CmdMap rather than
 * from the raw map, and it builds its JSON result by hand.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Protocol.Responses.Errors.DeviceErrs;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses.Cbor
{
    public class UnsecureResp : CborResponse
    {
        /// <summary>
        /// Response to cmd 151.
        /// </summary>
        public UnsecureResp(Dictionary<string, object> msg) : base(msg) { }

        public override int? CmdId => (int)CmdMap.Unsecure;
        /// <summary>
        /// Doubled braces print literal braces, so the text is {"error": &lt;n&gt;, "cmd":
        /// &lt;id&gt;}, with both numbers taken from the properties.
        /// </summary>
        public override string Result => $"{{\"error\": {Error.ToInt()}, \"cmd\": {CmdId.Value}}}";
    }
}
