/*
 * Pairs a numeric id with a double value. JSON writes them as "id" and "data", while ObjValue
 * returns the same value boxed and is excluded from JSON.
 */
using System.Text.Json.Serialization;

namespace customizerDriversLib.Protocol.Responses
{
    public class DoubleVal : IVal
    {
        private readonly int _name;
        private readonly double _value;

        public DoubleVal(int name, double value)
        {
            _name = name;
            _value = value;
        }

        [JsonPropertyName("id")]
        public int Name => _name;
        [JsonIgnore]
        public object ObjValue => _value;
        [JsonPropertyName("data")]
        public double Value => _value;
    }
}
