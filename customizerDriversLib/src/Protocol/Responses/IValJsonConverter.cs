/*
 * Serializes IVal values using their runtime type, so the concrete class's properties and
 * attributes are written instead of only the interface members. Reading throws
 * NotSupportedException.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace customizerDriversLib.Protocol.Responses
{
    public class IValJsonConverter : JsonConverter<IVal>
    {
        public override IVal Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            throw new NotSupportedException("Reading IVal values is not supported.");
        }

        public override void Write(Utf8JsonWriter writer, IVal value, JsonSerializerOptions options)
        {
            if (value == null)
            {
                // A null value is written as a JSON null.
                JsonSerializer.Serialize(writer, (IVal) null, options);
                return;
            }

            // Passing value.GetType() makes the serializer use the concrete class's contract, such
            // as IntVal's "id" and "data".
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}
