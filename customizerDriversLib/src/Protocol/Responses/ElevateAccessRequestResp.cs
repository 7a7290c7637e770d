/*
 * The success response to elevate-access command 208, holding the id and data bytes. Result
 * serializes to JSON as error, cmd, id, data in that order, with data passed through
 * ByteArrayJsonConverter. The raw map stays out of the JSON because Message is marked JsonIgnore
 * in the base class.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses
{
    public class ElevateAccessRequestResp : CborResponse
    {
        private int _id;
        private byte[] _data;

        [JsonPropertyName("cmd")]
        [JsonPropertyOrder(1)]
        public int Cmd => CmdId.Value;

        [JsonPropertyName("id")]
        [JsonPropertyOrder(2)]
        public int Id
        {
            get => _id;
            // The private setters let only this class change the values after construction.
            private set => _id = value;
        }

        [JsonPropertyName("data")]
        [JsonConverter(typeof(ByteArrayJsonConverter))]
        [JsonPropertyOrder(3)]
        public byte[] Data
        {
            get => _data;
            private set => _data = value;
        }

        [JsonIgnore]
        public override int? CmdId => 208;
        [JsonConstructor]
        public ElevateAccessRequestResp(int id, byte[] data, Dictionary<string, object> msg) : base(msg)
        {
            _id = id;
            _data = data;
        }

        /// <summary>
        /// Result is JsonIgnore so that Serialize(this) does not read Result and recurse.
        /// </summary>
        [JsonIgnore]
        public override string Result => JsonSerializer.Serialize(this);
        public override string ToString()
        {
            // The data bytes are not printed, only the id, the command and the raw map.
            return $"ElevateAccessRequestResp <cmd: {CmdId.Value}, ID: {_id}, raw: {StrUtil.CborObjTreeToString(Message)}>";
        }
    }
}
