/*
 * Turns a device reply to the Read Manufacturer Info command into a typed response. Create looks
 * for a byte array under "data", decodes it with CborLib into a second dictionary, and picks pid
 * and brand (as unsigned integers) and config, job and sn (as strings) out of it. Each field is
 * nullable, and null means the key was absent or held another type. The outer dictionary, not the
 * decoded one, goes to the base class, and ToString prints it as the raw tree. Result serializes
 * the object with System.Text.Json, where the ignore-when-default attributes drop every null field
 * but keep cmd.
 */
using customizerDriversLib.Cbor;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Utility;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace customizerDriversLib.Protocol.Responses.Cbor.Factory
{
    /// <summary>
    /// Response for Command: Read Manufacturer Info
    /// </summary>
    public class ReadManufacturerInfoResp : CborResponse
    {
        /// <summary>
        /// Null when the decoded payload lacked the key or held a value that was not a uint.
        /// </summary>
        private readonly int? _pid;
        private readonly int? _brand;
        private readonly string _config;
        private readonly string _job;
        private readonly string _sn;

        private ReadManufacturerInfoResp(int? pid, int? brand, string config, string job, string sn, Dictionary<string, object> msg) : base(msg)
        {
            _pid = pid;
            _brand = brand;
            _config = config;
            _job = job;
            _sn = sn;
        }

        /// <summary>
        /// Command Id.
        /// </summary>
        [JsonPropertyName("cmd"), JsonPropertyOrder(1)]
        public int Cmd => CmdId.Value;

        /// <summary>
        /// Pid
        /// </summary>
        [JsonPropertyName("pid"), JsonPropertyOrder(2), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int? Pid => _pid;

        /// <summary>
        /// Brand
        /// </summary>
        [JsonPropertyName("brand"), JsonPropertyOrder(3), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int? Brand => _brand;

        /// <summary>
        /// Config
        /// </summary>
        [JsonPropertyName("config"), JsonPropertyOrder(4), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string Config => _config;

        /// <summary>
        /// Job
        /// </summary>
        [JsonPropertyName("job"), JsonPropertyOrder(5), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string Job => _job;

        /// <summary>
        /// Sn
        /// </summary>
        [JsonPropertyName("sn"), JsonPropertyOrder(6), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string Sn => _sn;

        /// <inheritdoc/>
        [JsonIgnore]
        public override int? CmdId => (int)CmdMap.ReadManufacturerInfo;

        /// <inheritdoc/>
        [JsonIgnore]
        public override string Result
        {
            get
            {
                // Serialize follows the JsonPropertyName and JsonPropertyOrder attributes, so a
                // reply with only pid 3 yields cmd first and pid second, while the null brand,
                // config, job and sn are left out.
                return System.Text.Json.JsonSerializer.Serialize(this);
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // printComma becomes true once any field is written, so ", " goes only between fields
            // that are present; with only brand 5 and sn "A1" the text is
            // "ReadManufacturerInfoResp: <brand: 5, sn: A1, raw: ...".
            bool printComma = false;
            string str = $"ReadManufacturerInfoResp: <";
            if(_pid.HasValue)
            {
                str += $"pid: {_pid}";
                printComma = true;
            }

            if (_brand.HasValue)
            {
                if (printComma)
                {
                    str += ", ";
                }

                str += $"brand: {_brand}";
                printComma = true;
            }

            if (_config != null)
            {
                if (printComma)
                {
                    str += ", ";
                }

                str = str + "config: " + _config;
                printComma = true;
            }

            if (_job != null)
            {
                if (printComma)
                {
                    str += ", ";
                }

                str = str + "job: " + _job;
                printComma = true;
            }

            if (_sn != null)
            {
                if (printComma)
                {
                    str += ", ";
                }
                str = str + "sn: " + _sn;
            }

            // The raw part is always appended with a leading comma, even when no field was set.
            str = str + ", raw: " + StrUtil.CborObjTreeToString(Message);
            return str;
        }

        /// <summary>
        /// Create a response.
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public static IResponse Create(Dictionary<string, object> rawData)
        {
            ReadManufacturerInfoResp response = null;

            // Create returns null when rawData is null, has no "data" key, or holds something
            // other than a byte array there.
            if (rawData is not null && rawData.TryGetValue("data", out object dataVal) && dataVal is byte[] byteData)
            {
                Dictionary<string, object> data;
                try
                {
                    CborLib cborLib = new CborLib();
                    data = cborLib.Process(byteData);
                }
                catch
                {
                    // Any exception from decoding is swallowed and yields null, the same as a
                    // missing payload.
                    return response;
                }

                int? pid = null;
                // A pid above 2147483647 makes Convert.ToInt32 throw an OverflowException, which
                // is outside the try block and so leaves Create; brand behaves the same way.
                if (data.TryGetValue("pid", out object pidObj) && (pidObj is uint pidUint)) {
                    pid = Convert.ToInt32(pidUint);
                }
                
                int? brand = null;
                if (data.TryGetValue("brand", out object brandObj) && (brandObj is uint brandUint))
                {
                    brand = Convert.ToInt32(brandUint);
                }
                
                string config = null;
                if (data.TryGetValue("config", out object configObj))
                {
                    // The as cast turns a non-string value into null, so a wrong type reads like a
                    // missing key.
                    config = configObj as string;
                }

                string job = null;
                if (data.TryGetValue("job", out object jobObj))
                {
                    job = jobObj as string;
                }

                string sn = null;
                if (data.TryGetValue("sn", out object snObj))
                {
                    sn = snObj as string;
                }

                // The response keeps rawData, the undecoded outer dictionary, as its message.
                response = new ReadManufacturerInfoResp(pid, brand, config, job, sn, rawData);
            }

            return response;
        }
    }
}
