/*
 * Builds the ASCII-mode identification query, which sends the fixed text *IDN? as UTF-8 bytes and
 * accepts an IdnAsciiResp as its answer. Execute yields a single pair of bytes and filtered device
 * response stream. The response later passed to SetResponse is kept for GetResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Connections;
using customizerDriversLib.Tasks;

namespace customizerDriversLib.Entry.Commands.Ascii
{
    public class IdnAsciiCmd : ICmd
    {
        private readonly byte[] _msg;
        private IResponse _msgResp;

        public IdnAsciiCmd() { _msg = Encoding.UTF8.GetBytes("*IDN?"); }

        public int CmdId => 0;
        public DeviceMode Mode => DeviceMode.ASCII;
        public IEnumerable<(byte[], IObservable<IResponse>)> Execute(IObservable<IResponse> deviceObs)
        {
            yield return (_msg, deviceObs.Where(r =>
            {
                // Connection responses reporting Detached or Terminate pass too, which ends the
                // wait when the link drops.
                if (r is IConnectionResp cr && (cr.ConnectionStatus == ConnectionStatusType.Detached
                                                ||
                                                cr.ConnectionStatus == ConnectionStatusType.Terminate))
                {
                    return true;
                }
                return r is IdnAsciiResp;
            }));
        }

        public void SetResponse(IResponse response)
        {
            // A null response throws ArgumentNullException and leaves any earlier result
            // unchanged.
            _msgResp = response ?? throw new ArgumentNullException(nameof(response));
        }
        
        public IResponse GetResult() => _msgResp;
    }

}
