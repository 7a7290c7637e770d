using System.Threading;
using System.Threading.Tasks;

namespace RapidCoreDriver.Main
{
    /// <summary>
    /// A wait of a fixed time. The static Start is a one-shot wait; an instance can be started
    /// again and again, and Cancel ends its pending wait early (the task is then cancelled, so a
    /// continuation still runs).
    /// </summary>
    internal class Delay
    {
        readonly int _Ms;
        CancellationTokenSource _Cancel = new CancellationTokenSource();

        public Delay(int Ms)
        {
            _Ms = Ms;
        }

        public static Task Start(int Ms)
        {
            return Task.Delay(Ms);
        }

        public Task Start()
        {
            _Cancel = new CancellationTokenSource();
            return Task.Delay(_Ms, _Cancel.Token);
        }

        public void Cancel()
        {
            _Cancel.Cancel();
        }
    }
}
