/*
 * The success response to command 221. It implements IResponse directly instead of deriving from
 * CborResponse, so it keeps the raw map only for ToString.
 */
using System.Collections.Generic;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses
{
    public class EndElevatedAccessResp : IResponse
    {
        private readonly Dictionary<string, object> _rawData;

        public EndElevatedAccessResp(Dictionary<string, object> rawData)
        {
            _rawData = rawData;
        }

        public ResponseType RType => ResponseType.CBOR;
        /// <summary>
        /// Fixed at 221 whatever the map contains.
        /// </summary>
        public int? CmdId => 221;
        public ResponseError Error => ResponseError.NoError;

        /// <summary>
        /// Hand-built JSON text, for example {"error": &lt;n&gt;, "cmd": 221}, where n comes from
        /// Error.ToInt().
        /// </summary>
        public string Result => $"{{\"error\": {Error.ToInt()}, \"cmd\": {CmdId.Value}}}";

        public override string ToString()
        {
            return $"EndElevatedAccessResp <raw: {StrUtil.CborObjTreeToString(_rawData)}>";
        }
    }
}
