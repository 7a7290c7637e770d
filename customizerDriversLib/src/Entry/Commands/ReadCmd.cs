/*
 * Requests data for a list of ids read from a JSON string, authenticated with the current security
 * token. The JSON is stored as given and parsed only when the Execute sequence is enumerated.
 * GetDatabaseIds pulls the integers from the "ids" array, CreateCborForIds encodes them as a CBOR
 * array, and Execute embeds that array under "ids" in a map with "cmd" and an optional "token".
 * One request is yielded, paired with responses filtered for CmdMap.ReadData, and SetResponse and
 * GetResult hold the reply.
 */
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Text.Json;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Protocol.Responses.Errors.DeviceErrs;
using customizerDriversLib.Security;
using customizerDriversLib.Tasks;

namespace customizerDriversLib.Entry.Commands
{
    public class ReadCmd : ICmd, ISecurityTokenReceiver
    {
        private readonly string _json;
        private ISecurityAccess _security;

        private IResponse? _msgResp;

        public ReadCmd(string json)
        {
            _json = json;
            _security = new DefaultSecurityAccess();
        }

        public DeviceMode Mode => DeviceMode.CBOR;

        public int CmdId => (int)CmdMap.ReadData;

        public IEnumerable<(byte[] cmdData, IObservable<IResponse> response)> Execute(IObservable<IResponse> deviceObs)
        {
            if (!_security.GetAuthentication(out ISecurityToken? token))
            {
                // On failed authentication nothing is sent and the stored result becomes an
                // AuthenticationErrorResp.
                _msgResp = new AuthenticationErrorResp(CmdId, ResponseError.NotAuthenticated);
            }
            else
            {
                // Three entries when a token is required, else two. The count must equal the pairs
                // actually written, or WriteEndMap throws.
                int items = token.IsRequired ? 3 : 2;
                var writer = new CborWriter(conformanceMode: CborConformanceMode.Strict);
                writer.WriteStartMap(items);

                writer.WriteTextString("cmd");
                writer.WriteUInt32((uint)CmdId);

                if (token.GetToken(out byte[]? toks))
                {
                    writer.WriteTextString("token");
                    writer.WriteStartArray(toks.Length);
                    foreach (byte tok in toks)
                    {
                        writer.WriteUInt32(tok);
                    }
                    writer.WriteEndArray();
                }

                byte[] cborIds = CreateCborForIds(GetDatabaseIds());
                writer.WriteTextString("ids");
                // WriteEncodedValue inserts the prepared array as the value of "ids", so it
                // appears as a real CBOR array rather than a byte string.
                writer.WriteEncodedValue(cborIds);

                writer.WriteEndMap();

                byte[] cbor = writer.Encode();
                yield return ( cbor, CmdRespFilter.Create(deviceObs, CmdId) );
            }
        }

        public void SetResponse(IResponse? response)
        {
            _msgResp = response ?? throw new ArgumentNullException(nameof(response));
        }

        public IResponse? GetResult()
        {
            return _msgResp;
        }

        /// <summary>
        /// Expects a root object with an "ids" array of integers. A missing property throws
        /// KeyNotFoundException and a number outside Int32 throws FormatException, both during
        /// enumeration of Execute rather than at construction. For example, {"ids":[3,-1]} gives
        /// [3, -1].
        /// </summary>
        private List<int> GetDatabaseIds()
        {
            var list = new List<int>();
            using JsonDocument doc = JsonDocument.Parse(_json);
            var idsEle = doc.RootElement.GetProperty("ids");
            foreach(JsonElement id in idsEle.EnumerateArray())
            {
                list.Add(id.GetInt32());
            }
            return list;
        }

        /// <summary>
        /// An empty list gives an empty CBOR array. Negative ids are written as CBOR negative
        /// integers.
        /// </summary>
        private static byte[] CreateCborForIds(List<int> ids)
        {
            var writer = new CborWriter(conformanceMode: CborConformanceMode.Strict);
            writer.WriteStartArray(ids.Count);
            foreach(int id in ids)
            {
                writer.WriteInt32(id);
            }
            writer.WriteEndArray();
            return writer.Encode();
        }

        public void UpdateSecurity(ISecurityAccess auth)
        {
            _security = auth;
        }
    }
}
