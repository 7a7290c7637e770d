/*
 * Holds the optional properties reported for one database item under its numeric id: value type,
 * minimum, maximum, access level, priority and ttl. JSON writes them with one-letter keys and
 * omits any that are null. Value and ObjValue bundle the six properties into one tuple, which is
 * excluded from JSON.
 */
using System.Text.Json.Serialization;

namespace customizerDriversLib.Protocol.Responses.Vals
{
    public class DataItemPropsVal : IVal
    {
        private readonly int _name;
        private readonly DatabaseItemValueType? _valueType;
        private readonly double? _min;
        private readonly double? _max;
        private readonly int? _accessLevel;
        private readonly int? _priority;
        private readonly int? _ttl;

        /// <summary>
        /// The parameters follow the incoming keys: v is the value type, n the minimum, x the
        /// maximum, l the access level, p the priority and t the ttl.
        /// </summary>
        public DataItemPropsVal(int name, DatabaseItemValueType? v, double? n, double? x, int? l, int? 
                               p, int? t)
        {
            _name = name;
            _valueType = v;
            _min = n;
            _max = x;
            _accessLevel = l;
            _priority = p;
            _ttl = t;
        }

        [JsonPropertyName("id")]
        public int Name => _name;
        [JsonPropertyName("v")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public DatabaseItemValueType? ValueType => _valueType;
        /// <summary>
        /// For a nullable property the default is null, so WhenWritingDefault omits only null. A
        /// Min of 0.0 is still written.
        /// </summary>
        [JsonPropertyName("n")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public double? Min => _min;
        [JsonPropertyName("x")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public double? Max => _max;
        [JsonPropertyName("l")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int? AccessLevel => _accessLevel;
        [JsonPropertyName("p")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int? Priority => _priority;
        [JsonPropertyName("t")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int? Ttl => _ttl;
        [JsonIgnore]
        public object ObjValue => Value;
        [JsonIgnore]
        public (DatabaseItemValueType?, double?, double?, int?, int?, int?) Value => (_valueType, _min, _max, _accessLevel,
                              _priority, _ttl);
    }
}
