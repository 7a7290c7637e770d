using ZenteVel.Logging;

namespace RapidCoreDriver.Main.Logging
{
    /// <summary>
    /// The driver's logger: the program's own, so one Log.SetLogger call serves the driver too.
    /// </summary>
    internal static class RcDLog
    {
        public static ILog Logger
        {
            get { return Log.Logger; }
        }
    }
}
