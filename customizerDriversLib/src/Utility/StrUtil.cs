/*
 * Converts between hex strings and byte arrays, and renders nested CBOR-decoded dictionaries and
 * lists as JSON-like text for display. The hex helpers round-trip, and the dictionary and list
 * renderers recurse into each other.
 */
namespace customizerDriversLib.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.Json;

    public static class StrUtil
    {
        /// <summary>
        /// Decodes the hex string and writes each byte as a JSON number, so "0aff" becomes
        /// "[10,255]". The writer's output is plain ASCII digits, brackets and commas, so ASCII
        /// decoding is enough.
        /// </summary>
        public static string ByteHexStrToJsonArrayByteStr(string byteHexStr)
        {
            string ret = string.Empty;
            var array = StringToByteArray(byteHexStr);
            using (var memoryStream = new MemoryStream())
            {
                using (var st = new Utf8JsonWriter(memoryStream))
                {
                    st.WriteStartArray();
                    foreach (var v in array)
                    {
                        st.WriteNumberValue(v);
                    }

                    st.WriteEndArray();
                    st.Flush();
                }

                ret = Encoding.ASCII.GetString(memoryStream.ToArray());
            }

            return ret;
        }

        /// <summary>
        /// Reads two hex digits per byte, in either case. An odd-length string throws
        /// ArgumentOutOfRangeException on its last digit, and a non-hex character throws
        /// FormatException.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            if (hex == null)
            {
                throw new ArgumentNullException(nameof(hex));
            }

            var length = hex.Length;
            var bytes = new byte[length / 2];
            for (var i = 0; i < length; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }

            return bytes;
        }

        /// <summary>
        /// Writes two lowercase digits per byte, so {10,255} gives "0aff", which StringToByteArray
        /// reads back.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            if (ba == null)
            {
                throw new ArgumentNullException(nameof(ba));
            }

            var hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat(CultureInfo.InvariantCulture, "{0:x2}", b);
            }

            return hex.ToString();
        }

        /// <summary>
        /// Entries come out in dictionary enumeration order, and keys are not escaped. Scalars are
        /// quoted through string.Format, and byte arrays become quoted hex. An empty dictionary
        /// closes at once to "{}"; otherwise the closing brace is added after the last entry. For
        /// example, {"a": 1, "b": {}} gives {"a": "1", "b": {}}.
        /// </summary>
        public static string CborObjTreeToString(this Dictionary<string, object> msg)
        {
            if (msg == null)
            {
                throw new ArgumentNullException(nameof(msg));
            }

            var ret = "{";
            if (msg.Count == 0)
            {
                ret += "}";
            }

            for (int i = 0; i < msg.Count; i++)
            {
                var obj = msg.ElementAt(i);
                if (obj.Value is Dictionary<string, object> innerObjs)
                {
                    ret += "\"" + obj.Key + "\": " + CborObjTreeToString(innerObjs);
                }
                else if (obj.Value is List<object> innerObjList)
                {
                    ret += "\"" + obj.Key + "\": " + CborObjListToString(innerObjList);
                }
                else if (obj.Value is byte[] objByte)
                {
                    ret += "\"" + obj.Key + "\": \"" + ByteArrayToString(objByte) + "\"";
                }
                else
                {
                    ret += string.Format("\"{0}\": \"{1}\"", obj.Key, obj.Value);
                }

                if (i != msg.Count - 1)
                {
                    ret += ", ";
                }
                else
                {
                    ret += "}";
                }
            }

            return ret;
        }

        private static string CborObjListToString(List<object> msg)
        {
            // Items are joined with "," and no space; dictionaries are rendered through
            // CborObjTreeToString.
            var ret = "[";
            for (int i = 0; i < msg.Count; i++)
            {
                var obj = msg.ElementAt(i);
                string itemText;
                if (obj is Dictionary<string, object> cborDict)
                {
                    itemText = CborObjTreeToString(cborDict);
                }
                else
                {
                    // Everything else, nested lists and byte arrays included, is printed unquoted
                    // through ToString.
                    itemText = obj.ToString();
                }

                ret += itemText;
                if (i != msg.Count - 1)
                {
                    ret += ",";
                }
            }

            ret += "]";
            return ret;
        }
    }
}
