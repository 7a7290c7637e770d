/*
 * A logger that discards every message, used as Log's default so that logging works before a real
 * logger is set.
 */
using System;

namespace ZenteVel.Logging
{
    public class DummyLogger : ILog
    {
        public void LogEvent(LogEventType Type, int Id, string Msg)
        {
	        //No op
        }

        public void LogEvent(LogEventType Type, int Id, string Msg, params object[] args)
        {
	        //No op
        }
    }
}
