namespace customizerDriversLib.Tasks
{
    using System;
    using Protocol.Responses;
    using System.Collections.Concurrent;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Threading.Tasks;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs queued device tasks one at a time, in the order they were added.
    /// </summary>
    public class DeviceTasks : IDisposable
    {
        private readonly SemaphoreSlim _taskInProgress;

        private readonly ConcurrentQueue<IDeviceTask> _tasks;

        private bool _isDisposed;

        public DeviceTasks()
        {
            this._taskInProgress = new SemaphoreSlim(1);
            this._tasks = new ConcurrentQueue<IDeviceTask>();
        }

        public Task<IResponse> AddTask(IDeviceTask task, IScheduler scheduler)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            // Subscribes before the task is queued, because the task's observable is published and
            // a result produced before subscribing would be lost.
            var resultTask = task.GetObservable().ToTask(scheduler);
            this.KickOff(task);
            return resultTask;
        }

        private void KickOff(IDeviceTask task)
        {
            this._tasks.Enqueue(task);
            _ = this.ProcessTasks();
        }

        private async Task ProcessTasks()
        {
            // Non-blocking: if a drain loop is already running, this call returns and that loop
            // picks up the newly queued task. The queue is looked at again after the release, so a
            // task queued while the loop was ending is not left behind.
            while (this._tasks.IsEmpty == false && this._taskInProgress.Wait(0) == true)
            {
                try
                {
                    while (this._tasks.TryDequeue(out var task) == true)
                    {
                        // DefaultIfEmpty keeps a task that completes with no result from throwing
                        // here. A task's failure reaches its caller through the task AddTask
                        // returned, so here it only ends that task and the next one runs.
                        try
                        {
                            await task.Start().DefaultIfEmpty();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                finally
                {
                    this._taskInProgress.Release();
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this._isDisposed == true)
            {
                return;
            }

            if (disposing == true)
            {
                this._taskInProgress?.Dispose();
            }

            this._isDisposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
