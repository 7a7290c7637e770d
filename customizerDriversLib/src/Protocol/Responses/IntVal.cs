/*
 * Pairs a numeric id with an int value. JSON writes them as "id" and "data", and ObjValue returns
 * the boxed value and is excluded from JSON.
 */
using System.Text.Json.Serialization;

namespace customizerDriversLib.Protocol.Responses
{
    public class IntVal : IVal
    {
        private readonly int _name;
        private readonly int _value;

        public IntVal(int name, int value)
        {
            _name = name;
            _value = value;
        }

        [JsonPropertyName("id")]
        public int Name => _name;
        [JsonIgnore]
        public object ObjValue => _value;
        [JsonPropertyName("data")]
        public int Value => _value;
    }
}
