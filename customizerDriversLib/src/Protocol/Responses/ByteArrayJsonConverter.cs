/*
 * Converts byte arrays to and from JSON arrays of numbers, one element per byte, rather than a
 * single encoded string. Reading parses the array as short[] and narrows each element to a byte;
 * writing rejects null arguments and emits one number per byte.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace customizerDriversLib.Protocol.Responses
{
    public class ByteArrayJsonConverter : JsonConverter<Byte[]>
    {
        public override byte[] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            short[] nums = System.Text.Json.JsonSerializer.Deserialize<short[]>(ref reader);

            // convert the short[] to a byte[]
            byte[] bytes = new byte[nums.Length];
            for (int i = 0; i < nums.Length; i++)
            {
                // In the default unchecked context this cast keeps only the low 8 bits, so an
                // element of 300 becomes 44 and -1 becomes 255.
                bytes[i] = (byte) nums[i];
            }

            return bytes;
        }

        public override void Write(Utf8JsonWriter writer, byte[] value, JsonSerializerOptions options)
        {
            if (writer is null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (value is null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            writer.WriteStartArray();

            foreach (var b in value)
            {
                writer.WriteNumberValue(b);
            }

            writer.WriteEndArray();
        }
    }
}
