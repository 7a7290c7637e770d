/*
 * Narrows a device's response stream to what one command waits for: its own replies, plus
 * connection responses that report Detached or Terminate.
 */
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Connections;
using System;
using System.Reactive.Linq;

namespace customizerDriversLib.Entry.Commands
{
    public static class CmdRespFilter
    {
        public static IObservable<IResponse> Create(IObservable<IResponse> deviceObs, int cmdId)
        {
            // && binds tighter than ||, so the connection-status test and the CmdId test are
            // separate alternatives and either one lets a response through.
            return deviceObs.Where(r =>
                r is IConnectionResp connectionResp &&
                (connectionResp.ConnectionStatus == ConnectionStatusType.Detached ||
                    connectionResp.ConnectionStatus == ConnectionStatusType.Terminate) ||
                r.CmdId == cmdId);
        }
    }
}
