/*
 * The shared base for CBOR replies built from a decoded map. It keeps the raw map as Message and
 * fixes RType to CBOR, and it reports NoError under JSON name "error", ordered first. Subclasses
 * override CmdId and Result.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Utility;

namespace customizerDriversLib.Protocol.Responses
{
    public abstract class CborResponse : IResponse
    {
        private readonly Dictionary<string, object> _msg;

        /// <summary>
        /// The constructor is internal, so only types in this assembly can derive from this class.
        /// </summary>
        internal CborResponse(Dictionary<string, object> msg)
        {
            _msg = msg;
        }

        [JsonIgnore]
        public ResponseType RType => ResponseType.CBOR;

        /// <summary>
        /// Result throws unless a subclass overrides it.
        /// </summary>
        public virtual string Result => throw new System.NotSupportedException();

        [JsonIgnore]
        public Dictionary<string, object> Message => _msg;

        [JsonIgnore]
        public virtual int? CmdId => _msg.TryGetValue("cmd", out var cmd) ? (int)cmd : null;

        [JsonPropertyName("error")]
        [JsonPropertyOrder(0)]
        public ResponseError Error => ResponseError.NoError;
        public override string ToString()
        {
            return $"{GetType().Name}: <raw: {StrUtil.CborObjTreeToString(_msg)}>";
        }
    }
}
