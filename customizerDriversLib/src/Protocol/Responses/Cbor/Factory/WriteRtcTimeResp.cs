/*
 * Wraps a decoded CBOR message map as the response to setting the RTC time, and reports its error
 * code with a fixed command id.
 */
using customizerDriversLib.Utility;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using customizerDriversLib.Protocol.Responses.Errors;


namespace customizerDriversLib.Protocol.Responses.Cbor.Factory
{
    /// <summary>
    /// Response to command 19. The constructor is private, so instances come only from Create.
    /// </summary>
    public class WriteRtcTimeResp : CborResponse
    {
        private WriteRtcTimeResp(Dictionary<string, object> msg) : base(msg)
        {

        }

        [JsonIgnore]
        public override string Result => string.Format("{{\"error\": {0}, \"cmd\": {1}}}", Error.ToInt(), CmdId.Value);

        [JsonPropertyName("cmd")]
        public int Cmd => CmdId.Value;

        [JsonIgnore]
        public override int? CmdId => (int)CmdMap.SetRtcTime;


        public override string ToString()
        {
            return $"WriteRtcTimeResp <raw: {Message.CborObjTreeToString()}>";
        }

        public static IResponse Create(Dictionary<string, object> data)
        {
            return new WriteRtcTimeResp(data);
        }
    }
}
