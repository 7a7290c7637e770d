using System;
using System.Threading;

namespace RapidCoreDriverLib.Device.Dfu
{
    /// <summary>
    /// Progress of a programming job. Each update is stored and OnChange is posted to the given
    /// context.
    /// </summary>
    public class TaskStatusAndControl
    {
        private readonly Action _OnChange;
        private readonly SynchronizationContext _Context;
        private int _Progress;

        public TaskStatusAndControl(Action OnChange, SynchronizationContext Context)
        {
            _OnChange = OnChange;
            _Context = Context;
        }

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public int Progress
        {
            get { return _Progress; }
        }

        public void UpdateProgress(int Percent)
        {
            _Progress = Percent;
            if (_OnChange != null)
            {
                _Context.Post(o => _OnChange(), null);
            }
        }
    }
}
