/*
 * The success response to elevate-access command 209, holding the id, t and token from the
 * challenge. Result serializes the object to JSON with error, cmd, id, t and token in that order,
 * the token written through ByteArrayJsonConverter. The raw map is kept but left out of the JSON.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses
{
    public class ElevateAccessChallengeResp : CborResponse
    {
        private readonly int _id;
        private readonly int _t;
        private readonly byte[] _token;

        [JsonPropertyName("cmd")]
        [JsonPropertyOrder(1)]
        public int Cmd => CmdId.Value;

        [JsonPropertyName("id")]
        [JsonPropertyOrder(2)]
        public int Id => _id;

        [JsonPropertyName("t")]
        [JsonPropertyOrder(3)]
        public int T => _t;

        [JsonPropertyName("token")]
        [JsonConverter(typeof(ByteArrayJsonConverter))]
        [JsonPropertyOrder(4)]
        public byte[] Token => _token;

        [JsonIgnore]
        public override int? CmdId => 209;
        [JsonConstructor]
        public ElevateAccessChallengeResp(int id, int t, byte[] key, Dictionary<string, object> msg) : base(msg)
        {
            _id = id;
            _t = t;
            _token = key;
        }

        /// <summary>
        /// Result is marked JsonIgnore because serializing this object would otherwise call Result
        /// again and recurse.
        /// </summary>
        [JsonIgnore]
        public override string Result => JsonSerializer.Serialize(this);
        public override string ToString()
        {
            // Only the token's length is printed, not its bytes.
            return $"ElevateAccessChallengeResp <cmd: {CmdId.Value}, ID: {_id}, t: {_t}, token-length: {_token.Length}, raw: {StrUtil.CborObjTreeToString(Message)}>";
        }
    }
}
