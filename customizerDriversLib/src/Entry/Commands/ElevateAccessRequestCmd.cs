/*
 * Builds the strict-CBOR map {cmd: 0xD0, id: access level} and yields it once with a response
 * stream filtered to CmdId 0xD0 and to detach or terminate notices. GetResult returns whatever was
 * passed to SetResponse, and is null until then.
 */
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Tasks;
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using System.Reactive.Linq;

namespace customizerDriversLib.Entry.Commands
{
    public class ElevateAccessRequestCmd : ICmd
    {
        public ElevateAccessRequestCmd(int accessLevel)
        {
            _accessLevel = accessLevel;
        }

        public DeviceMode Mode => DeviceMode.CBOR;
        public int CmdId => 0xD0;

        public IEnumerable<(byte[] cmdData, IObservable<IResponse> response)> Execute(IObservable<IResponse> deviceObs)
        {
            CborWriter writer = new CborWriter(conformanceMode: CborConformanceMode.Strict);
            // Two entries, matching the two pairs written below; change the count together with
            // the pairs or the writer throws.
            writer.WriteStartMap(definiteLength: 2);
            writer.WriteTextString("cmd");
            writer.WriteUInt32(0xD0);
            writer.WriteTextString("id");
            // A negative level wraps when cast to uint; for example, -1 becomes 4294967295.
            writer.WriteUInt32((uint)_accessLevel);
            writer.WriteEndMap();

            byte[] cbor = writer.Encode();

            yield return (cbor, CmdRespFilter.Create(deviceObs, CmdId));
        }

        public void SetResponse(IResponse response) => _msgResp = response ?? throw new ArgumentNullException(nameof(response));

        public IResponse? GetResult() => _msgResp;

        private readonly int _accessLevel;
        private IResponse? _msgResp;
    }
}
