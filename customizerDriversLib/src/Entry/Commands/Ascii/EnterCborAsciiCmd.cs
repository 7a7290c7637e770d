/*
 * Builds the ASCII-mode command that sends the fixed text DIAG:CBOR as UTF-8 bytes and waits for
 * an EnterCborModeResp. Execute yields one pair of bytes and filtered response stream. SetResponse
 * stores the response it is given, and GetResult returns it.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Text;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Connections;
using customizerDriversLib.Tasks;

namespace customizerDriversLib.Entry.Commands.Ascii
{
    public class EnterCborAsciiCmd : ICmd
    {
        private readonly byte[] _msg;
        private IResponse _msgResp;

        public EnterCborAsciiCmd() { _msg = Encoding.UTF8.GetBytes("DIAG:CBOR"); }

        public int CmdId => 0;
        public DeviceMode Mode => DeviceMode.ASCII;
        public IEnumerable<(byte[], IObservable<IResponse>)> Execute(IObservable<IResponse> deviceObs)
        {
            yield return (_msg, deviceObs.Where(r =>
            {
                // A Detached or Terminate connection response also passes, so the wait does not
                // hang on a dropped link.
                if (r is IConnectionResp cr && (cr.ConnectionStatus == ConnectionStatusType.Detached
                                                ||
                                                cr.ConnectionStatus == ConnectionStatusType.Terminate))
                {
                    return true;
                }
                return r is EnterCborModeResp;
            }));
        }

        public void SetResponse(IResponse response)
        {
            _msgResp = response ?? throw new ArgumentNullException(nameof(response));
        }

        /// <summary>
        /// Returns null until SetResponse has run.
        /// </summary>
        public IResponse GetResult() => _msgResp;
    }
}
