/*
 * Encodes a strict-CBOR map holding command id 0xD1, an access level and a key byte string, then
 * yields it once with a response stream filtered by CmdRespFilter. The response later passed to
 * SetResponse is what GetResult returns, and GetResult is null until then.
 */
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Tasks;
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Reactive.Linq;

namespace customizerDriversLib.Entry.Commands
{
    public class ElevateAccessChallengeCmd : ICmd
    {
        public ElevateAccessChallengeCmd(int accessLevel, byte[] key)
        {
            _accessLevel = accessLevel;
            _key = key;
        }

        public DeviceMode Mode => DeviceMode.CBOR;
        public int CmdId => 0xD1;

        public IEnumerable<(byte[] cmdData, IObservable<IResponse> response)> Execute(IObservable<IResponse> deviceObs)
        {
            CborWriter writer = new CborWriter(conformanceMode: CborConformanceMode.Strict);
            // The definite length 3 must match the three key/value pairs written below; a count
            // mismatch makes the writer throw.
            writer.WriteStartMap(definiteLength: 3);
            writer.WriteTextString("cmd");
            writer.WriteUInt32(0xD1);
            writer.WriteTextString("id");
            // The cast reinterprets a negative level as a large unsigned value; for example, -1
            // becomes 4294967295.
            writer.WriteUInt32((uint)_accessLevel);
            writer.WriteTextString("key");
            // The key is encoded on its own and spliced in as an already-encoded CBOR item, so the
            // map value is a byte string.
            writer.WriteEncodedValue(CreateCborForKeyValue(_key));
            writer.WriteEndMap();

            byte[] cbor = writer.Encode();

            yield return (cbor, CmdRespFilter.Create(deviceObs, CmdId));
        }

        public void SetResponse(IResponse response) => _msgResp = response ?? throw new ArgumentNullException(nameof(response));

        public IResponse? GetResult() => _msgResp;

        /// <summary>
        /// Encodes the key as one standalone CBOR byte string; an empty array gives an empty byte
        /// string.
        /// </summary>
        private static byte[] CreateCborForKeyValue(byte[] key)
        {
            var cbor = new CborWriter(conformanceMode: CborConformanceMode.Strict);
            cbor.WriteByteString(key);
            return cbor.Encode();
        }

        private readonly int _accessLevel;
        private readonly byte[] _key;
        private IResponse? _msgResp;
    }
}
