/*
 * The success response to command 152. RespFactory also produces it when a status of 2 has been
 * rewritten to 0, and it builds its JSON result by hand.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses
{
    public class EnterDfuResp : CborResponse
    {
        [JsonConstructor]
        public EnterDfuResp(Dictionary<string, object> msg) : base(msg) { }
        /// <summary>
        /// Produces {"error": &lt;n&gt;, "cmd": 152}, with the command taken from the fixed CmdId
        /// below.
        /// </summary>
        public override string Result => $"{{\"error\": {Error.ToInt()}, \"cmd\": {CmdId.Value}}}";
        [JsonPropertyName("cmd")]
        public int Cmd => CmdId.Value;

        /// <summary>
        /// Constant 152, so Cmd never depends on the "cmd" value in the raw map.
        /// </summary>
        public override int? CmdId => 152;

        public override string ToString()
        {
            return $"EnterDfuResp <raw: {StrUtil.CborObjTreeToString(Message)}>";
        }
    }
}
