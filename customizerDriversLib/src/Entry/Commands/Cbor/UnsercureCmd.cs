/*
 * Sends one constant CBOR byte sequence under CmdMap.Unsecure, without any security check.
 * Execute, an iterator, yields those bytes with the device responses filtered by CmdRespFilter for
 * that id. SetResponse stores a non-null reply for GetResult, which returns null before any reply
 * is set.
 */
using System;
using System.Collections.Generic;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Tasks;

namespace customizerDriversLib.Entry.Commands.Cbor
{
    public class UnsercureCmd : ICmd
    {
        private readonly byte[] _cbor = new byte[] { 0xA1, 0x63, 0x63, 0x6D, 0x64, 0x18, 0x97 };
        private IResponse? _msgResp;

        public UnsercureCmd()
        {
        }

        public DeviceMode Mode => DeviceMode.CBOR;

        public int CmdId => (int)CmdMap.Unsecure;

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
