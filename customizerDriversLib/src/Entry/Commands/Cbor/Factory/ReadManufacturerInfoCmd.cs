/*
 * Sends a fixed, pre-encoded CBOR request with no security token and keeps the reply it is given.
 * Execute is an iterator that yields one pair: these bytes, and the device stream narrowed by
 * CmdRespFilter to responses for CmdMap.ReadManufacturerInfo. SetResponse rejects null and stores
 * the reply, which GetResult returns; until then GetResult returns null.
 */
using System;
using System.Collections.Generic;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Tasks;

namespace customizerDriversLib.Entry.Commands.Cbor.Factory
{
    public class ReadManufacturerInfoCmd : ICmd
    {
        private readonly byte[] _cbor = new byte[] { 0xA1, 0x63, 0x63, 0x6D, 0x64, 0x04 };
        private IResponse? _msgResp;

        public ReadManufacturerInfoCmd()
        {
        }

        public DeviceMode Mode => DeviceMode.CBOR;

        public int CmdId => (int)CmdMap.ReadManufacturerInfo;

        public IEnumerable<(byte[] cmdData, IObservable<IResponse> response)> Execute(IObservable<IResponse> deviceObs)
        {
            yield return ( _cbor, CmdRespFilter.Create(deviceObs, CmdId) );
        }

        public void SetResponse(IResponse? response)
        {
            _msgResp = response ?? throw new ArgumentNullException(nameof(response));
        }

        public IResponse? GetResult()
        {
            return _msgResp;
        }
    }
}
