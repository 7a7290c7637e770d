/*
 * A task that writes the memory data produced by the previous task into a package and saves it
 * through the file accessor. Start runs synchronously and checks, in order, for cancellation, that
 * the source task offers ITaskData, and that its data is available. Each failing check sets an
 * error, raises Finished and returns. On success the data dump is added to the package, the
 * package is saved and Finished is raised.
 */
using ZenteVel.Tasks;
using ZenteVel.FileAccess;
using ZenteVel.Memory;
using System.Threading;
using ZenteVel.Logging;
using ZenteVel.GeneralUtilities;

namespace ZenteVel.IntelHex
{
    public class CreateDumpFileTask : TaskBase
    {
        #region Fields

        private IFileIO _FileInfo;
        private IPackage _Package;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateDumpFileTask" /> class.
        /// </summary>
        /// <param name="FileInfo">The file info.</param>
        /// <param name="Package">The package.</param>
        public CreateDumpFileTask(IFileIO FileInfo, IPackage Package)
            : base()
        {
            _FileInfo = FileInfo;
            _Package = Package;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the specified task.
        /// </summary>
        /// <param name="Source">The source.</param>
        /// <param name="Token">The token.</param>
        public override void Start(ITask Source, CancellationToken Token)
        {
            if (Token.IsCancellationRequested)
            {
                _Result = TaskResult.Error;
                _Error = KnownError.UserCancelled;
                Log.Logger.LogEvent(LogEventType.Warning, 0, "CreateDumpFileTask>Start. Cancelled");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // Source is the task that ran before this one; a null source, or any task that does
            // not implement ITaskData, gives error 9000.
            ITaskData data = Source as ITaskData;
            if (data == null)
            {
                _Error = 9000;
                _Result = TaskResult.Error;
                Log.Logger.LogEvent(LogEventType.Warning, 0, "CreateDumpFileTask>Start. Settings not in previous task.");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            if (!data.IsDsAvailable())
            {
                _Error = 9010;
                _Result = TaskResult.Error;
                OnUpdate(TaskUpdateType.Finished);
                Log.Logger.LogEvent(LogEventType.Warning, 0, "CreateDumpFileTask>Start. DS Settings not available.");
                return;
            }

            // Nothing here catches exceptions from AddDataDump or SaveSync, so a throw leaves
            // Start without a final result or a Finished update.
            _Package.AddDataDump(data.GetOutputDs());
            _FileInfo.SaveSync(_Package.GetPackage());

            _Result = TaskResult.Finished;
            Log.Logger.LogEvent(LogEventType.Warning, 0, "CreateDumpFileTask>Start. Success.");
            OnUpdate(TaskUpdateType.Finished);
        }
        #endregion
    }
}
