namespace PelvaVio.GUI
{
    /// <summary>
    /// The kind of report ErrorReporting shows and sends.
    /// </summary>
    public enum ErrorReportType
    {
        Crash,
        Hang,
        Support
    }
}
