/*
 * Converts a decoded CBOR read-data reply into a read-only list of typed id/value records and
 * renders it as JSON. Process requires a "data" list. ProcessData then picks IntVal, UintVal,
 * DoubleVal, StringVal or ByteArrayVal from the runtime type of each value. A malformed entry
 * makes the whole response null, and Result serializes cmd before data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses
{
    public class ReadDatabaseResp : CborResponse
    {
        private readonly ReadOnlyCollection<IVal> _data;

        [JsonPropertyName("cmd")]
        [JsonPropertyOrder(1)]
        public int Cmd => CmdId.Value;
        [JsonPropertyName("data")]
        [JsonPropertyOrder(2)]
        public IReadOnlyCollection<IVal> Data => _data;
        [JsonIgnore]
        public override int? CmdId => (int)CmdMap.ReadData;

        [JsonConstructor]
        public ReadDatabaseResp(IList<IVal> data, Dictionary<string, object> msg) : base(msg)
        {
            // ReadOnlyCollection wraps the given list instead of copying it, so later changes to
            // that list show through Data.
            _data = new ReadOnlyCollection<IVal>(data);
        }


        [JsonIgnore]
        public override string Result => JsonSerializer.Serialize(this);

        public override string ToString()
        {
            return string.Format("{0} <cmd: {1}, raw: {2}>", nameof(ReadDatabaseResp), CmdId.Value, StrUtil.CborObjTreeToString(this.Message));
        }

        /// <summary>
        /// Returns null when the message is null, lacks a "data" key, holds data that is not a
        /// List&lt;object&gt;, or when ProcessData rejects an entry.
        /// </summary>
        public static IResponse Process(Dictionary<string,object> msg)
        {
            IResponse result = null;

            if (msg != null && msg.TryGetValue("data", out object rawData))
            {
                if (rawData is List<object> data)
                {
                    List<IVal> dataList = ProcessData(data);

                    if (dataList != null)
                    {
                        result = new ReadDatabaseResp(dataList, msg);
                    }
                }
            }

            return result;
        }

        private static List<IVal> ProcessData(List<object> rawData)
        {
            bool error = false;
            List<IVal> output = new List<IVal>();

            // Each entry must be a string-keyed map with both "id" and "data". The first entry
            // that is not makes the whole result null, even if earlier entries converted.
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
                    name = Convert.ToInt32(nameObj, CultureInfo.InvariantCulture);
                }
                else
                {
                    error = true;
                    break;
                }

                if (!item.TryGetValue("data", out var valObj))
                {
                    error = true;
                    break;
                }

                // A value of any other runtime type, such as long, bool or a nested map, is
                // skipped without error. The output can therefore be shorter than the input.
                if (valObj is int intVal)
                {
                    output.Add(new IntVal(name, intVal));
                }
                else if (valObj is uint uintVal)
                {
                    output.Add(new UintVal(name, uintVal));
                }
                else  if (valObj is double dblVal)
                {
                    output.Add(new DoubleVal(name, dblVal));
                }
                else if (valObj is string strVal)
                {
                    output.Add(new StringVal(name, strVal));
                }
                else if (valObj is byte[] byteArrVal)
                {
                    output.Add(new ByteArrayVal(name, byteArrVal));
                }
            }

            return error ? null : output;
        }
    }
}
