// Stand-in for the real device controller on a USB serial port: its CBOR reader and writer.
using System;
using System.Collections.Generic;
using System.Formats.Cbor;

namespace DeviceSimulator
{
    /// <summary>
    /// Turns the device's frames into values and back. Maps with text keys become
    /// Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, integers long, floats double,
    /// byte strings byte[] and text string.
    /// </summary>
    public static class CborCodec
    {
        /// <summary>
        /// Reads one map from the start of the frame; throws when the frame holds none.
        /// </summary>
        public static Dictionary<string, object> DecodeMap(byte[] frame)
        {
            return (Dictionary<string, object>)Read(new CborReader(frame, CborConformanceMode.Lax, true));
        }

        public static byte[] Encode(object value)
        {
            var writer = new CborWriter(CborConformanceMode.Lax);
            Write(writer, value);
            return writer.Encode();
        }

        private static object Read(CborReader reader)
        {
            switch (reader.PeekState())
            {
                case CborReaderState.StartMap:
                    var map = new Dictionary<string, object>();
                    reader.ReadStartMap();
                    while (reader.PeekState() != CborReaderState.EndMap)
                    {
                        map[reader.ReadTextString()] = Read(reader);
                    }
                    reader.ReadEndMap();
                    return map;
                case CborReaderState.StartArray:
                    var list = new List<object>();
                    reader.ReadStartArray();
                    while (reader.PeekState() != CborReaderState.EndArray)
                    {
                        list.Add(Read(reader));
                    }
                    reader.ReadEndArray();
                    return list;
                case CborReaderState.UnsignedInteger:
                case CborReaderState.NegativeInteger:
                    return reader.ReadInt64();
                case CborReaderState.HalfPrecisionFloat:
                case CborReaderState.SinglePrecisionFloat:
                case CborReaderState.DoublePrecisionFloat:
                    return reader.ReadDouble();
                case CborReaderState.ByteString:
                    return reader.ReadByteString();
                case CborReaderState.TextString:
                    return reader.ReadTextString();
                case CborReaderState.Boolean:
                    return reader.ReadBoolean();
                default:
                    throw new CborContentException("Unsupported CBOR item " + reader.PeekState());
            }
        }

        private static void Write(CborWriter writer, object value)
        {
            switch (value)
            {
                case Dictionary<string, object> map:
                    writer.WriteStartMap(map.Count);
                    foreach (var entry in map)
                    {
                        writer.WriteTextString(entry.Key);
                        Write(writer, entry.Value);
                    }
                    writer.WriteEndMap();
                    break;
                case List<object> list:
                    writer.WriteStartArray(list.Count);
                    foreach (var item in list)
                    {
                        Write(writer, item);
                    }
                    writer.WriteEndArray();
                    break;
                case uint u:
                    writer.WriteUInt32(u);
                    break;
                case int i:
                    writer.WriteInt32(i);
                    break;
                case long l:
                    writer.WriteInt64(l);
                    break;
                case double d:
                    writer.WriteDouble(d);
                    break;
                case byte[] bytes:
                    writer.WriteByteString(bytes);
                    break;
                case string text:
                    writer.WriteTextString(text);
                    break;
                default:
                    throw new ArgumentException("Cannot encode " + value);
            }
        }
    }
}
