using System;
using System.Collections.Generic;
using System.Formats.Cbor;

namespace customizerDriversLib.Cbor
{
    /// <summary>
    /// Decodes a CBOR map into the tree the response parsers read: map to Dictionary, array to
    /// List, unsigned to uint (ulong when larger), negative to int (long when smaller), floats to
    /// double, text to string, byte string to byte[]. Bytes after the first item are ignored.
    /// </summary>
    public class CborLib
    {
        /// <summary>
        /// True when the item decoded but held something the tree cannot represent (a tag, a
        /// non-text map key, a simple value or an out-of-range integer).
        /// </summary>
        public bool Error { get; private set; }

        /// <summary>
        /// Throws InvalidOperationException when the first item is not a map, and
        /// CborContentException when the bytes are malformed or truncated.
        /// </summary>
        public Dictionary<string, object> Process(byte[] data)
        {
            Error = false;
            var reader = new CborReader(data, CborConformanceMode.Lax, allowMultipleRootLevelValues: true);
            return ReadMap(reader);
        }

        private Dictionary<string, object> ReadMap(CborReader reader)
        {
            var map = new Dictionary<string, object>();
            reader.ReadStartMap();
            while (reader.PeekState() != CborReaderState.EndMap)
            {
                string key;
                if (reader.PeekState() == CborReaderState.TextString)
                {
                    key = reader.ReadTextString();
                }
                else
                {
                    Error = true;
                    key = Convert.ToString(ReadItem(reader));
                }
                map[key] = ReadItem(reader);
            }
            reader.ReadEndMap();
            return map;
        }

        private object ReadItem(CborReader reader)
        {
            switch (reader.PeekState())
            {
                case CborReaderState.StartMap:
                    return ReadMap(reader);
                case CborReaderState.StartArray:
                    var list = new List<object>();
                    reader.ReadStartArray();
                    while (reader.PeekState() != CborReaderState.EndArray)
                    {
                        list.Add(ReadItem(reader));
                    }
                    reader.ReadEndArray();
                    return list;
                case CborReaderState.UnsignedInteger:
                    var unsigned = reader.ReadUInt64();
                    return unsigned <= uint.MaxValue ? (object)(uint)unsigned : unsigned;
                case CborReaderState.NegativeInteger:
                    var encoded = reader.ReadCborNegativeIntegerRepresentation();
                    if (encoded > long.MaxValue)
                    {
                        Error = true;
                        return null;
                    }
                    var negative = -1L - (long)encoded;
                    return negative >= int.MinValue ? (object)(int)negative : negative;
                case CborReaderState.HalfPrecisionFloat:
                    return (double)reader.ReadHalf();
                case CborReaderState.SinglePrecisionFloat:
                    return (double)reader.ReadSingle();
                case CborReaderState.DoublePrecisionFloat:
                    return reader.ReadDouble();
                case CborReaderState.TextString:
                case CborReaderState.StartIndefiniteLengthTextString:
                    return reader.ReadTextString();
                case CborReaderState.ByteString:
                case CborReaderState.StartIndefiniteLengthByteString:
                    return reader.ReadByteString();
                case CborReaderState.Boolean:
                    return reader.ReadBoolean();
                case CborReaderState.Null:
                    reader.ReadNull();
                    return null;
                case CborReaderState.Tag:
                    Error = true;
                    reader.ReadTag();
                    return ReadItem(reader);
                default:
                    Error = true;
                    reader.SkipValue();
                    return null;
            }
        }
    }
}
