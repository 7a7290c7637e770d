/*
 * Turns a decoded CBOR reply to the read-properties command into a list of per-item property
 * records and renders it as JSON. Process checks that the message holds a "data" list, and
 * ProcessData converts each entry map. GetValueType maps the numeric type code to an enum value.
 * Any malformed entry makes the whole response null. Result serializes the instance with cmd
 * written before data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using customizerDriversLib.Protocol.Responses.Vals;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses
{
    public class ReadDatabasePropertiesResp : CborResponse
    {
        private readonly List<DataItemPropsVal> _data;

        [JsonPropertyName("cmd")]
        [JsonPropertyOrder(1)]
        public int Cmd => CmdId.Value;
        [JsonPropertyName("data")]
        [JsonPropertyOrder(2)]
        public IReadOnlyCollection<DataItemPropsVal> Data => _data;
        [JsonIgnore]
        public override int? CmdId => (int)CmdMap.ReadProperties;

        private ReadDatabasePropertiesResp(List<DataItemPropsVal> Data, Dictionary<string, object> msg) : base(msg)
        {
            _data = Data;
        }

        /// <summary>
        /// Serializes using the property names and order declared above.
        /// </summary>
        [JsonIgnore]
        public override string Result => JsonSerializer.Serialize(this);

        public override string ToString()
        {
            return string.Format("{0} <cmd: {1}, raw: {2}>", nameof(ReadDatabasePropertiesResp), CmdId.Value, StrUtil.CborObjTreeToString(this.Message));
        }

        /// <summary>
        /// Returns null when the message is null, lacks a "data" key, holds data that is not a
        /// List&lt;object&gt;, or when ProcessData rejects an entry.
        /// </summary>
        public static IResponse Process(Dictionary<string,object> msg)
        {
            IResponse result = null;

            if (msg != null && msg.TryGetValue("data", out var rawData))
            {
                if (rawData is List<object> data)
                {
                    List<DataItemPropsVal> dataList = ProcessData(data);

                    if (dataList != null)
                    {
                        result = new ReadDatabasePropertiesResp(dataList, msg);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Processing stops at the first entry that is not a string-keyed map or that lacks "id".
        /// That case returns null and discards the entries already converted. Every other key is
        /// optional and stays null when missing. An empty input list yields an empty, non-null
        /// list.
        /// </summary>
        private static List<DataItemPropsVal> ProcessData(List<object> rawData)
        {
            bool error = false;
            var output = new List<DataItemPropsVal>();

            foreach (var element in rawData)
            {
                if (!(element is Dictionary<string, object> item))
                {
                    error = true;
                    break;
                }

                int name;
                if (item.TryGetValue("id", out var nameObj))
                {
                    // A value that cannot be converted, or that overflows int, throws out of
                    // Process instead of setting the error flag.
                    name = Convert.ToInt32(nameObj, CultureInfo.InvariantCulture);
                }
                else
                {
                    error = true;
                    break;
                }

                // if v is there, then all other entries are there
                DatabaseItemValueType? vType = null;
                // An unrecognised type code leaves vType null, the same result as a missing "v".
                if(item.TryGetValue("v", out var vObj))
                {
                    vType = GetValueType(vObj);
                }

                double? n = null;
                if (item.TryGetValue("n", out var nObj))
                {
                    // A double is kept as it is. Any other value goes through UInt32, so an
                    // integer 500 becomes 500.0, while a negative value or one above uint.MaxValue
                    // throws OverflowException.
                    if (nObj is double d)
                    {
                        n = d;
                    }
                    else
                    {
                        n = Convert.ToUInt32(nObj, CultureInfo.InvariantCulture);
                    }
                }
                
                double? x = null;
                if (item.TryGetValue("x", out var xObj))
                {
                    // Uses the same conversion rule as "n".
                    if (xObj is double d)
                    {
                        x = d;
                    }
                    else
                    {
                        x = Convert.ToUInt32(xObj, CultureInfo.InvariantCulture);
                    }
                }

                // The "l", "p" and "t" values are converted to int, with the same throwing
                // behaviour as "id".
                int? l = null;
                if (item.TryGetValue("l", out var lObj))
                {
                    l = Convert.ToInt32(lObj, CultureInfo.InvariantCulture);
                }

                int? p = null;
                if (item.TryGetValue("p", out var pObj))
                {
                    p = Convert.ToInt32(pObj, CultureInfo.InvariantCulture);
                }

                int? t = null;
                if (item.TryGetValue("t", out var tObj))
                {
                    t = Convert.ToInt32(tObj, CultureInfo.InvariantCulture);
                }

                output.Add(new DataItemPropsVal(name, vType, n, x, l, p, t));
            }

            return error ? null : output;
        }

        /// <summary>
        /// Only boxed int or uint values are mapped. Codes 0 to 4 give UInt32, UInt16, Float,
        /// String and CBOR in that order. Any other number, or any other boxed type such as long,
        /// gives null.
        /// </summary>
        private static DatabaseItemValueType? GetValueType(object valObj)
            {
                DatabaseItemValueType? valueType = null;
                if (valObj is int || valObj is uint)
                {
                    switch (Convert.ToInt32(valObj, CultureInfo.InvariantCulture))
                    {
                        case 0:
                            valueType = DatabaseItemValueType.UInt32;
                            break;
                        case 1:
                            valueType = DatabaseItemValueType.UInt16;
                            break;
                        case 2:
                            valueType = DatabaseItemValueType.Float;
                            break;
                        case 3:
                            valueType = DatabaseItemValueType.String;
                            break;
                        case 4:
                            valueType = DatabaseItemValueType.CBOR;
                            break;
                    }
                }
                return valueType;
            }
    }
}
