/*
 * Defines the status values and event argument types for long-running tasks, and TaskBase, which
 * holds a task's result and error code and raises progress and HMI update events. Derived classes
 * override Start and use the protected fields and On methods. Callers read TaskStatus, IsComplete
 * and GetError, and subscribe to Update and UpdateHmi.
 */
using System;
using ZenteVel.GUI.TaskProgress;
using System.Threading;

namespace ZenteVel.Tasks
{
    public enum TaskResult
    {
        NotStarted,
        InProgress,
        Finished,
        Error
    }

    public delegate void TaskUpdateEventHandler(object sender, TaskUpdateEventArgs e);

    public delegate void TaskHmiUpdateEventHandler(object sender, TaskHmiUpdateEventArgs e);

    public class TaskUpdateEventArgs : EventArgs
    {
        #region Data

        private TaskUpdateType _Reason;

        #endregion

        #region Constructor

        public TaskUpdateEventArgs(TaskUpdateType Reason)
        {
            _Reason = Reason;
        }

        #endregion

        #region Properties

        public TaskUpdateType Reason { get => _Reason; }

        #endregion
    }

    public class TaskHmiUpdateEventArgs : EventArgs
    {
        #region Constructor

        public TaskHmiUpdateEventArgs(TaskHmiGuiType HmiType, IProgressUserPromptGui Hmi, TaskHmiMode Mode)
        {
            this.HmiType = HmiType;
            this.Hmi = Hmi;
            this.Mode = Mode;
        }

        #endregion

        #region Properties

        public TaskHmiGuiType HmiType {get;}

        public IProgressUserPromptGui Hmi { get;  }

        public TaskHmiMode Mode { get; }

        #endregion
    }

    public class TaskBase : ITask
    {
        #region Data

        /// <summary>
        /// The error starts at -1 and the result at NotStarted; nothing in TaskBase changes either
        /// value.
        /// </summary>
        protected int _Error = -1;
        protected TaskResult _Result = TaskResult.NotStarted;
        protected CancellationToken _Cancel;

        #endregion

        #region Properties

        public int GetError
        {
            get => _Error;
        }

        #endregion

        #region Events

        public event TaskUpdateEventHandler Update;

        #endregion

        #region Function
        /// <summary>
        /// Raises Update synchronously on the calling thread; with no subscribers nothing happens.
        /// </summary>
        protected void OnUpdate(TaskUpdateType Reason)
        {
            TaskUpdateEventArgs e = new TaskUpdateEventArgs(Reason);

            Update?.Invoke(this, e);
        }

        public event TaskHmiUpdateEventHandler UpdateHmi;
        /// <summary>
        /// A task-supplied prompt is always tagged as TaskHmiGuiType.Custom.
        /// </summary>
        protected void OnHmiUpdate(IProgressUserPromptGui Hmi, TaskHmiMode Mode)
        {
            TaskHmiUpdateEventArgs e = new TaskHmiUpdateEventArgs(TaskHmiGuiType.Custom, Hmi, Mode);

            UpdateHmi?.Invoke(this, e);
        }

        /// <summary>
        /// Standard HMI types carry no prompt object, so subscribers receive a null Hmi.
        /// </summary>
        protected void OnHmiUpdate(TaskHmiGuiType StandardHmiType, TaskHmiMode Mode)
        {
            TaskHmiUpdateEventArgs e = new TaskHmiUpdateEventArgs(StandardHmiType, null, Mode);
            UpdateHmi?.Invoke(this, e);
        }

        /// <summary>
        /// Copies the given details into a new args object and raises UpdateHmi with this task as
        /// sender.
        /// </summary>
        protected void OnHmiUpdate(TaskHmiUpdateEventArgs Event)
        {
            TaskHmiUpdateEventArgs e = new TaskHmiUpdateEventArgs(Event.HmiType, Event.Hmi, Event.Mode);
            UpdateHmi?.Invoke(this, e);
        }

        /// <summary>
        /// Does nothing in the base class, so a task that does not override it stays NotStarted.
        /// </summary>
        public virtual void Start(ITask Source, CancellationToken Token)
        {
            //Override in derived classes
        }

        public TaskResult TaskStatus()
        {
            return _Result;
        }

        /// <summary>
        /// Returns true only for Error or Finished; NotStarted and InProgress give false.
        /// </summary>
        public virtual bool IsComplete()
        {
            if (_Result == TaskResult.Error || _Result == TaskResult.Finished)
                return true;
            else
                return false;
        }

        #endregion
    }
}
