using customizerDriversLib.Cbor;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;

namespace customizerDriversLib.Protocol.Responses.Cbor.Factory
{
    /// <summary>
    /// Response for Command: Read Real Time Clock Time
    /// </summary>
    public class ReadRtcTimeResp : CborResponse
    {
        private readonly int _time;
        private readonly int _lhr;
        private readonly int _lmin;

        private ReadRtcTimeResp(int time, int lhr, int lmin, Dictionary<string, object> msg) : base(msg)
        {
            _time = time;
            _lhr = lhr;
            _lmin = lmin;
        }

        /// <summary>
        /// Command Id.
        /// </summary>
        [JsonPropertyName("cmd"), JsonPropertyOrder(1)]
        public int Cmd => CmdId.Value;

        /// <summary>
        /// Time: int32_t
        /// Raw RTC epoch time before adjusting by time zone.
        /// </summary>
        [JsonPropertyName("time"), JsonPropertyOrder(2)]
        public int Time => _time;

        /// <summary>
        /// Local Hour: uint32_t
        /// Hours bias from Greenwich Mean Time (GMT).
        /// Negative values indicate time zones east of GMT and positive values
        /// indicate time zones west of GMT.
        /// </summary>
        [JsonPropertyName("lhr"), JsonPropertyOrder(3)]
        public int Lhr => _lhr;

        /// <summary>
        /// Local minutes: uint32_t
        /// Minutes bias from GMT.
        /// Negative values indicate time zones east of GMT and positive values
        /// indicate time zones west of GMT.
        /// </summary>
        [JsonPropertyName("lmin"), JsonPropertyOrder(4)]
        public int Lmin => _lmin;

        /// <inheritdoc/>
        [JsonIgnore]
        public override int? CmdId => (int)CmdMap.ReadRtcTime;

        /// <inheritdoc/>
        [JsonIgnore]
        public override string Result
        {
            get
            {
                return System.Text.Json.JsonSerializer.Serialize(this);
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"{nameof(ReadRtcTimeResp)} <time: {_time}, lhr: {_lhr}, lmin: {_lmin}>";
        }

        /// <summary>
        /// Create a ReadRtcTimeResp from the raw response data.
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public static IResponse Create(Dictionary<string, object> rawData)
        {
            ReadRtcTimeResp response = null;
            // All three keys are read from the top level, with no "data" unwrapping. Any missing
            // key returns null.
            if (rawData is not null && rawData.TryGetValue("time", out object timeObj) && rawData.TryGetValue("lhr",
                out object lhrObj) && rawData.TryGetValue("lmin", out object lminObj))
            {
                // Convert.ToInt64 throws OverflowException for a ulong above long.MaxValue. The
                // later (int) cast wraps when unchecked, so 2147483648 becomes -2147483648 and
                // 4294967296 becomes 0.
                if ((timeObj is ulong) || (timeObj is uint))
                {
                    long time = Convert.ToInt64(timeObj, CultureInfo.InvariantCulture);
                    // lmin is a boxed uint, or an int for a negative bias. The (int) cast of a
                    // uint wraps, so 4294967295 becomes -1.
                    if ((lminObj is uint) || (lminObj is int))
                    {
                        int lmin = lminObj is int lminInt ? lminInt : (int)(uint)lminObj;
                        int? lhr = null;
                        // Negative biases arrive as int, so both uint and int are accepted. A uint
                        // above 2147483647 throws OverflowException. Any other type leaves lhr
                        // null, and no response is built.
                        if (lhrObj is uint lhrUint)
                        {
                            lhr = Convert.ToInt32(lhrObj, CultureInfo.InvariantCulture);
                        }
                        else if (lhrObj is int lhrInt)
                        {
                            lhr = lhrInt;
                        }

                        if(lhr is not null)
                        {
                            response = new ReadRtcTimeResp((int)time, (int)lhr, lmin, rawData);
                        }
                    }
                }
            }

            return response;
        }
    }
}
