/*
 * Represents the reply to the set-data command and keeps only the decoded raw message.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses
{
    public class WriteDatabaseResp : CborResponse
    {
        [JsonConstructor]
        public WriteDatabaseResp(Dictionary<string, object> msg) : base(msg)
        {
        }

        [JsonIgnore]
        public override string Result => string.Format("{{\"error\": {0}, \"cmd\": {1}}}", Error.ToInt(), CmdId.Value);
        [JsonPropertyName("cmd")]
        public int Cmd => CmdId.Value;
        [JsonIgnore]
        public override int? CmdId => (int)CmdMap.SetData;

        public override string ToString()
        {
            return "WriteDatabaseResp <raw: " + StrUtil.CborObjTreeToString(this.Message) + ">";
        }
    }
}
