/*
 * Sends a prebuilt CBOR request for command 0x08 whose last byte is the requested source, and
 * keeps the response later given to SetResponse for GetResult.
 */
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Tasks;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace customizerDriversLib.Entry.Commands
{
    public class ReadHeaderCmd : ICmd
    {
        public ReadHeaderCmd(int source)
        {
            // A fixed prefix with the source appended as the final byte; the cast keeps only the
            // low 8 bits, so a source of 256 would be sent as 0.
            _cbor = new byte[] { 0xa2, 0x63, 0x63, 0x6d, 0x64, 0x08, 0x66, 0x73, 0x6f, 0x75, 0x72, 0x63, 0x65, (byte)source };
        }

        public DeviceMode Mode => DeviceMode.CBOR;
        public int CmdId => 0x08;
        public IEnumerable<(byte[] cmdData, IObservable<IResponse> response)> Execute(IObservable<IResponse> deviceObs)
        {
            yield return (_cbor, CmdRespFilter.Create(deviceObs, CmdId));
        }

        public void SetResponse(IResponse response) => _msgResp = response ?? throw new ArgumentNullException(nameof(response));

        public IResponse? GetResult() => _msgResp;

        private readonly byte[] _cbor;
        private IResponse? _msgResp;
    }
}
