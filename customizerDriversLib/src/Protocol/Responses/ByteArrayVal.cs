/*
 * Pairs a numeric id with a byte-array value. JSON output carries the id as "id" and the bytes as
 * "data", written as the string StrUtil.ByteArrayToString builds. The raw array, boxed or typed,
 * is excluded from JSON.
 */
using System.Text.Json.Serialization;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses
{
    public class ByteArrayVal : IVal
    {
        private readonly int _name;
        private readonly byte[] _value;

        public ByteArrayVal(int name, byte[] value)
        {
            _name = name;
            _value = value;
        }

        [JsonPropertyName("id")]
        public int Name => _name;
        [JsonIgnore]
        public object ObjValue => _value;
        [JsonIgnore]
        public byte[] Value => _value;
        [JsonPropertyName("data")]
        public string Hex => StrUtil.ByteArrayToString(_value);
    }
}
