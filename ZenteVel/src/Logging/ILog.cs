namespace ZenteVel.Logging
{
    /// <summary>
    /// Receiver of the log messages written through Log.Logger.
    /// </summary>
    public interface ILog
    {
        void LogEvent(LogEventType Type, int Id, string Msg);

        void LogEvent(LogEventType Type, int Id, string Msg, params object[] Args);
    }
}
