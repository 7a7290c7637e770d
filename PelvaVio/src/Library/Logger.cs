/*
 * Implements ILog by forwarding each event to one shared TraceSource. Event types are cast by
 * numeric value, so each LogEventType value must equal the TraceEventType it should map to.
 */
using System.Diagnostics;

using ZenteVel.Logging;

namespace PelvaVio.Library
{
    public class Logger : ILog
    {
        private static readonly TraceSource _Log = new TraceSource("ConfigAppTrcSrc");

        private TraceEventType Convert(LogEventType EventType)
        {
            return (TraceEventType)EventType;
        }

        public void LogEvent(LogEventType Type, int Id, string Msg)
        {
            _Log.TraceEvent(Convert(Type), Id, Msg);
        }

        public void LogEvent(LogEventType Type, int Id, string Msg, params object[] Args)
        {
            _Log.TraceEvent(Convert(Type), Id, Msg, Args);
        }
    }
}
