/*
 * Asks the device for properties of the ids listed in a JSON string, using the same message layout
 * as the data-read command but with CmdMap.ReadProperties as its id. Nothing is parsed or encoded
 * until Execute's sequence is enumerated. At that point authentication is checked, the "ids"
 * integers are turned into a CBOR array, and a map with "cmd", an optional "token" and "ids" is
 * yielded with the filtered responses. SetResponse and GetResult keep the reply.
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
    public class ReadDatabasePropertiesCmd : ICmd, ISecurityTokenReceiver
    {
        private readonly string _json;
        private ISecurityAccess _security;

        private IResponse? _msgResp;

        public ReadDatabasePropertiesCmd(string json)
        {
            _json = json;
            _security = new DefaultSecurityAccess();
        }

        public DeviceMode Mode => DeviceMode.CBOR;

        public int CmdId => (int)CmdMap.ReadProperties;

        public IEnumerable<(byte[] cmdData, IObservable<IResponse> response)> Execute(IObservable<IResponse> deviceObs)
        {
            if (!_security.GetAuthentication(out ISecurityToken? token))
            {
                // A failed authentication yields nothing and leaves an AuthenticationErrorResp as
                // the result.
                _msgResp = new AuthenticationErrorResp(CmdId, ResponseError.NotAuthenticated);
            }
            else
            {
                var writer = new CborWriter(conformanceMode: CborConformanceMode.Strict);
                // The size counts "token" only when IsRequired is true. A definite-length map that
                // closes with a different count makes WriteEndMap throw.
                int items = token.IsRequired ? 3 : 2;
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
                // The prepared bytes become the value of "ids" as a CBOR array, not wrapped in a
                // byte string.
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
        /// The JSON root must be an object with an "ids" array. A missing key throws
        /// KeyNotFoundException, and a non-integral or out-of-range number throws FormatException
        /// from GetInt32; either happens while Execute is being enumerated.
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
        /// Each id is written with WriteInt32, so {"ids":[10,-4]} becomes the two-item array [10,
        /// -4], and an empty list becomes an empty array.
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
