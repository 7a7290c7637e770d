/*
 * Pairs a numeric id with a string value. JSON writes them as "id" and "data", and ObjValue
 * returns the same string and is excluded from JSON.
 */
using System.Text.Json.Serialization;

namespace customizerDriversLib.Protocol.Responses
{
    public class StringVal : IVal
    {
        private readonly int _name;
        private readonly string _value;

        public StringVal(int name, string value)
        {
            _name = name;
            _value = value;
        }

        [JsonPropertyName("id")]
        public int Name => _name;
        [JsonIgnore]
        public object ObjValue => _value;
        [JsonPropertyName("data")]
        public string Value => _value;
    }
}
