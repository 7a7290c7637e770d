/*
 * A task that loads a package from a file and keeps its data dump. Through ITaskData it then
 * offers that data to a later task, such as one that creates a dump file. Start ignores Source and
 * checks only for cancellation before loading.
 */
using ZenteVel.Tasks;
using ZenteVel.FileAccess;
using ZenteVel.Memory;
using System.Threading;
using ZenteVel.Logging;
using ZenteVel.GeneralUtilities;

namespace ZenteVel.IntelHex
{
    public class ReadDumpFileTask : TaskBase, ITaskData
    {
        #region Fields

        private IFileIO _FileInfo;
        private IPackage _Package;
        private Mem _Data;

        #endregion

        #region Constructor

        public ReadDumpFileTask(IFileIO FileInfo, IPackage Package)
            : base()
        {
            _FileInfo = FileInfo;
            _Package = Package;
        }

        #endregion

        #region Methods

        public override void Start(ITask Source, CancellationToken Token)
        {
            if (Token.IsCancellationRequested)
            {
                _Result = TaskResult.Error;
                _Error = KnownError.UserCancelled;
                Log.Logger.LogEvent(LogEventType.Warning, 0, "ReadDumpFileTask>Start. Cancelled.");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            _Package.LoadPackage(_FileInfo.OpenSync());

            // The dump stored here is what IsDsAvailable tests and GetOutputDs returns, so both
            // report nothing until Start has run.
            _Data = _Package.GetDataDump();
            _Result = TaskResult.Finished;

            Log.Logger.LogEvent(LogEventType.Warning, 0, "ReadDumpFileTask>Start. Success.");
            OnUpdate(TaskUpdateType.Finished);
        }

        public bool IsDsAvailable()
        {
            if (_Data == null)
            {
                return false;
            }
            return true;
        }

        public Mem GetOutputDs()
        {
            return this._Data;
        }

        /// <summary>
        /// This task provides memory data only, so settings are always reported as unavailable and
        /// GetSettings returns null.
        /// </summary>
        public bool IsSettingsAvailable()
        {
            return false;
        }

        public ZenteVel.Setting.Settings GetSettings()
        {
            return null;
        }

        #endregion
    }
}
