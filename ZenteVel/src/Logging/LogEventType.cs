namespace ZenteVel.Logging
{
    /// <summary>
    /// Log levels. The values are those of System.Diagnostics.TraceEventType, which loggers cast
    /// them to, so several levels share one trace level.
    /// </summary>
    public enum LogEventType
    {
        Critical = 1,
        Fatal = 1,
        Error = 2,
        Exception = 2,
        Warning = 4,
        Information = 8,
        Verbose = 16,
        Trace = 16,
        Debug = 16,
        Busy = 16,
        FunctionEnd = 16
    }
}
