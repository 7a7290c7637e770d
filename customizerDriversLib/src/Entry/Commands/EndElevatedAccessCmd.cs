/*
 * Prepares the CBOR bytes for command 0xDD once, at construction, and yields those same bytes each
 * time Execute is enumerated. The bytes are a fixed prefix followed by the token, written as a
 * CBOR array of unsigned integers. The response passed to SetResponse is what GetResult returns.
 */
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Tasks;
using System;
using System.Formats.Cbor;
using System.Linq;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace customizerDriversLib.Entry.Commands
{
    public class EndElevatedAccessCmd : ICmd
    {
        public EndElevatedAccessCmd(byte[] token)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }
            if (token.Length == 0)
            {
                throw new ArgumentException("The token cannot be empty.", nameof(token));
            }

            _token = token;

            // Prepare the CBOR encoded command at construction time.

            CborWriter writer = new CborWriter(conformanceMode: CborConformanceMode.Strict);
            writer.WriteStartArray(token.Length);
            // Each byte widens to uint and is written as its own CBOR integer, so a 4-byte token
            // becomes an array of 4 integers rather than a byte string.
            foreach (uint b in token)
            {
                writer.WriteUInt32(b);
            }
            writer.WriteEndArray();

            // The fixed prefix comes first and the encoded array is appended after it; ToArray
            // below materialises the sequence so Execute does not re-run Concat.
            var cbor = new byte[] { 0xa2, 0x63, 0x63, 0x6d, 0x64, 0x18, 0xdd, 0x65, 0x74, 0x6f, 0x6b, 0x65, 0x6e }
                .Concat(writer.Encode());

            _cbor = cbor.ToArray();
        }

        public DeviceMode Mode => DeviceMode.CBOR;
        public int CmdId => 0xDD;

        public IEnumerable<(byte[] cmdData, IObservable<IResponse> response)> Execute(IObservable<IResponse> deviceObs)
        {
            yield return (_cbor, CmdRespFilter.Create(deviceObs, CmdId));
        }

        public void SetResponse(IResponse response) => _msgResp = response ?? throw new ArgumentNullException(nameof(response));

        public IResponse? GetResult() => _msgResp;

        private readonly byte[] _token;
        private readonly byte[] _cbor;
        private IResponse? _msgResp;
    }
}
