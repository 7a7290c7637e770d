/*
 * Wraps a caller-supplied string as a single ASCII-mode command. The string is encoded to UTF-8
 * bytes once, in the constructor. Execute yields those bytes paired with a filtered view of the
 * device response stream, where the caller's predicate decides which ASCII reply counts. GetResult
 * returns null until SetResponse has stored a response.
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
    public class AsciiCmd : ICmd
    {
        private readonly byte[] _msg;
        private readonly Func<string, bool> _responsePredicate;
        private IResponse _msgResp;

        public AsciiCmd(string asciiStr, Func<string, bool> responsePredicate)
        {
            _msg = Encoding.UTF8.GetBytes(asciiStr);
            _responsePredicate = responsePredicate;
        }
        
        public int CmdId => 0;
        public DeviceMode Mode => DeviceMode.ASCII;
        public IEnumerable<(byte[], IObservable<IResponse>)> Execute(IObservable<IResponse> deviceObs)
        {
            yield return (_msg, deviceObs.Where(r =>
            {
                // Detached or Terminate connection responses pass the filter whatever the
                // predicate says, so the wait also ends when the link drops.
                if (r is IConnectionResp cr && (cr.ConnectionStatus == ConnectionStatusType.Detached
                                                ||
                                                cr.ConnectionStatus == ConnectionStatusType.Terminate))
                {
                    return true;
                }

                return r is AsciiResponse resp && _responsePredicate(resp.Message);
            }));
        }
        
        public void SetResponse(IResponse response)
        {
            // A null response throws, and any earlier stored result stays in place.
            _msgResp = response ?? throw new ArgumentNullException(nameof(response));
        }

        public IResponse GetResult() => _msgResp;
    }
}
