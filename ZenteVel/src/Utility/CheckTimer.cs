using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZenteVel.Utility
{
    /// <summary>
    /// Polls a condition every interval until it holds (true) or the timeout passes (false). The
    /// returned task is cancelled when the token is.
    /// </summary>
    public class CheckTimer
    {
        private readonly int _IntervalMs;
        private readonly int _TimeoutMs;
        private readonly Func<bool> _Check;

        public CheckTimer(int IntervalMs, int TimeoutMs, Func<bool> Check)
        {
            _IntervalMs = IntervalMs;
            _TimeoutMs = TimeoutMs;
            _Check = Check;
        }

        public Task<bool> Start(CancellationToken Token)
        {
            return Task.Run(async () =>
            {
                DateTime end = DateTime.UtcNow.AddMilliseconds(_TimeoutMs);
                while (true)
                {
                    Token.ThrowIfCancellationRequested();
                    if (_Check())
                    {
                        return true;
                    }
                    if (DateTime.UtcNow >= end)
                    {
                        return false;
                    }
                    await Task.Delay(_IntervalMs, Token);
                }
            }, Token);
        }
    }
}
