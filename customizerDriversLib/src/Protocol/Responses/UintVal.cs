/*
 * Pairs a numeric id with a uint value. JSON writes them as "id" and "data", and ObjValue returns
 * the boxed value and is excluded from JSON.
 */
using System.Text.Json.Serialization;

namespace customizerDriversLib.Protocol.Responses
{
    public class UintVal : IVal
    {
        private readonly int _name;
        private readonly uint _value;

        public UintVal(int name, uint value)
        {
            _name = name;
            _value = value;
        }

        [JsonPropertyName("id")]
        public int Name => _name;
        [JsonIgnore]
        public object ObjValue => _value;
        [JsonPropertyName("data")]
        public uint Value => _value;
    }
}
