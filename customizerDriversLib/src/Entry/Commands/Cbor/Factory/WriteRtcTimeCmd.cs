/*
 * Encodes a clock-setting request from a time value and an hour and minute pair, all checked in
 * the constructor so Execute cannot fail on them. Execute yields one strict-mode CBOR map with
 * "cmd", "time", "lhr" and "lmin", paired with responses filtered for CmdMap.SetRtcTime. No
 * security lookup or token is involved. SetResponse and GetResult store and return the reply.
 */
using System;
using System.Collections.Generic;
using System.Formats.Cbor;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Tasks;

namespace customizerDriversLib.Entry.Commands.Cbor.Factory
{
    public class WriteRtcTimeCmd : ICmd
    {
        private readonly long _time;
        private readonly int _lhr;
        private readonly int _lmin;
        private IResponse? _msgResp;

        public WriteRtcTimeCmd(long time, int lhr, int lmin)
        {
            if (time < 0)
                throw new ArgumentOutOfRangeException(nameof(time), "Must be positive.");
            // Only lhr may be negative; lmin stays between 0 and 59 whatever the sign of lhr. So
            // -5 hours and 30 minutes is passed as lhr -5, lmin 30.
            if (lhr < -12 || lhr > 14)
                throw new ArgumentOutOfRangeException(nameof(lhr), "Must be between -12 and 14 hours.");
            if (lmin < 0 || lmin > 59)
                throw new ArgumentOutOfRangeException(nameof(lmin), "Must be between 0 and 59 minutes.");

            this._time = time;
            this._lhr = lhr;
            this._lmin = lmin;
        }

        public DeviceMode Mode => DeviceMode.CBOR;

        public int CmdId => (int)CmdMap.SetRtcTime;

        public IEnumerable<(byte[] cmdData, IObservable<IResponse> response)> Execute(IObservable<IResponse> deviceObs)
        {
            var writer = new CborWriter(conformanceMode: CborConformanceMode.Strict);
            // The map size is fixed at four, so adding a field means raising it or WriteEndMap
            // throws. WriteInt32 encodes a negative lhr as a CBOR negative integer.
            writer.WriteStartMap(4);

            writer.WriteTextString("cmd");
            writer.WriteUInt32((uint)CmdId);

            writer.WriteTextString("time");
            writer.WriteInt64(_time);

            writer.WriteTextString("lhr");
            writer.WriteInt32(_lhr);

            writer.WriteTextString("lmin");
            writer.WriteInt32(_lmin);

            writer.WriteEndMap();
            byte[] cbor = writer.Encode();
            yield return ( cbor, CmdRespFilter.Create(deviceObs, CmdId) );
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
