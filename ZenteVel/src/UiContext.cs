using System.Threading;
using System.Threading.Tasks;

namespace ZenteVel
{
    /// <summary>
    /// The UI thread's context and scheduler, taken by Init, which the program start calls on the
    /// UI thread. Before Init a plain context and the default scheduler stand in.
    /// </summary>
    public static class UiContext
    {
        private static SynchronizationContext _Context = new SynchronizationContext();
        private static TaskScheduler _Scheduler = TaskScheduler.Default;
        private static bool _IsInit = false;

        public static SynchronizationContext CurrentContext
        {
            get { return _Context; }
        }

        public static TaskScheduler CurrentSch
        {
            get { return _Scheduler; }
        }

        public static bool IsInit
        {
            get { return _IsInit; }
        }

        public static void Init()
        {
            _Context = SynchronizationContext.Current ?? new SynchronizationContext();
            _Scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
            _IsInit = true;
        }
    }
}
