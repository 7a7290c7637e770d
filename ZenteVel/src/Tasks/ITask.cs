using System.Threading;

namespace ZenteVel.Tasks
{
    /// <summary>
    /// A job step. Start gets the task that ran before it (or null), and the task raises Update
    /// with Finished once its result is set.
    /// </summary>
    public interface ITask
    {
        event TaskUpdateEventHandler Update;

        void Start(ITask Source, CancellationToken Token);

        TaskResult TaskStatus();
    }
}
