using System;
using System.Collections.Generic;
using System.Threading;
using ZenteVel.Devices;

namespace ZenteVel.Tasks
{
    /// <summary>
    /// Runs its tasks one after another. Each task is started with the task before it as Source, so
    /// it can read that task's output, and the next one starts when it raises Finished. The group
    /// stops at the first task that ends in Error. Finished is raised once, after
    /// NumOfGroupsInBuffer has dropped this group.
    /// </summary>
    public class TaskGroup
    {
        #region Data

        private static int _NumOfGroupsInBuffer = 0;

        private readonly List<ITask> _Tasks = new List<ITask>();
        private readonly CancellationTokenSource _Cancel = new CancellationTokenSource();
        private int _Current = -1;
        private int _IsFinished = 0;

        #endregion

        #region Constructor

        /// <summary>
        /// Devices are the devices the group works on; null is allowed. They are not used.
        /// </summary>
        public TaskGroup(List<DeviceIdent> Devices)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Number of groups started and not yet finished.
        /// </summary>
        public static int NumOfGroupsInBuffer
        {
            get { return _NumOfGroupsInBuffer; }
        }

        /// <summary>
        /// A hidden group is kept out of the progress display.
        /// </summary>
        public bool Hidden { get; set; }

        /// <summary>
        /// Overall progress, 0 to 100: the finished tasks plus the running task's own progress.
        /// </summary>
        public int Progress
        {
            get
            {
                if (_Tasks.Count == 0)
                {
                    return _IsFinished == 1 ? 100 : 0;
                }
                int done = Math.Max(Math.Min(_Current, _Tasks.Count), 0) * 100;
                if (_Current >= 0 && _Current < _Tasks.Count && _Tasks[_Current] is ITaskProgress p && p.HasProgress())
                {
                    done += p.GetProgress();
                }
                return done / _Tasks.Count;
            }
        }

        #endregion

        #region Events

        public event EventHandler Finished;

        #endregion

        #region Methods

        /// <summary>
        /// Source is not used: each task gets the task before it as its source.
        /// </summary>
        public void AddTask(ITask Task, object Source)
        {
            _Tasks.Add(Task);
        }

        public void Start()
        {
            Interlocked.Increment(ref _NumOfGroupsInBuffer);
            StartNext(null);
        }

        /// <summary>
        /// Cancels the token every task of the group is started with; a task that then ends in
        /// Error stops the group, and the later tasks are not started.
        /// </summary>
        public void Cancel()
        {
            _Cancel.Cancel();
        }

        private void StartNext(ITask Previous)
        {
            int next = Interlocked.Increment(ref _Current);
            if (next >= _Tasks.Count)
            {
                Finish();
                return;
            }

            ITask task = _Tasks[next];
            task.Update += TaskUpdate;
            task.Start(Previous, _Cancel.Token);
        }

        private void TaskUpdate(object sender, TaskUpdateEventArgs e)
        {
            ITask task = sender as ITask;
            if (e.Reason != TaskUpdateType.Finished || task == null)
            {
                return;
            }

            task.Update -= TaskUpdate;
            if (task.TaskStatus() == TaskResult.Error)
            {
                Finish();
            }
            else
            {
                StartNext(task);
            }
        }

        private void Finish()
        {
            if (Interlocked.Exchange(ref _IsFinished, 1) == 0)
            {
                Interlocked.Decrement(ref _NumOfGroupsInBuffer);
                Finished?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
