/*
 * Wraps a Write Manufacturer Info reply without reading any field from it. Create hands the
 * dictionary straight to the base class, and Result builds its JSON text by hand from the base's
 * Error value and CmdId, which here reports CmdMap.ProgrammingMode.
 */
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Utility;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace customizerDriversLib.Protocol.Responses.Cbor.Factory
{
    /// <summary>
    /// Response for Command: Write Manufacturer Info
    /// </summary>
    public class WriteManufacturerInfoResp : CborResponse
    {
        private WriteManufacturerInfoResp(Dictionary<string, object> msg) : base(msg)
        {
        }

        /// <inheritdoc/>
        [JsonIgnore]
        public override string Result => $"{{\"error\": {Error.ToInt()}, \"cmd\": {CmdId.Value}}}";

        /// <summary>
        /// Command Id.
        /// </summary>
        [JsonPropertyName("cmd")]
        public int Cmd => CmdId.Value;

        /// <inheritdoc/>
        [JsonIgnore]
        public override int? CmdId => (int)CmdMap.ProgrammingMode;

        /// <inheritdoc/>
        public override string ToString()
        {
            // Only the raw tree is printed, since the class holds no parsed fields.
            return $"WriteManufacturerInfoResp <raw: " + StrUtil.CborObjTreeToString(Message) + ">";
        }

        /// <summary>
        /// Create a response.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static IResponse Create(Dictionary<string, object> data)
        {
            // No checks are made here, so Create never returns null itself.
            return new WriteManufacturerInfoResp(data);
        }
    }
}
