using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using RapidCoreDriver.Main.Entry_Point;
using ZenteVel;
using ZenteVel.Devices;
using ZenteVel.GeneralUtilities;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Tasks;

namespace PelvaVio.Main.Entity
{
    /// <summary>
    /// One request to a listed device (see DeviceEntity.CreateTask). Finished is raised on the UI
    /// context once the driver answers; the result is Error when the device is not listed or
    /// leaves, there is nothing to read or write, or the request failed or was cancelled.
    /// </summary>
    internal class DeviceTask : TaskBase, ITaskData
    {
        private static readonly ConcurrentDictionary<int, DeviceTask> _Sent = new ConcurrentDictionary<int, DeviceTask>();

        private readonly DeviceIdent _Device;
        private readonly ITaskType _Type;
        private Mem _Data;
        private DataRequest _Request;

        public DeviceTask(DeviceIdent Device, ITaskType Type, Mem Data)
        {
            _Device = Device;
            _Type = Type;
            _Data = Data;
        }

        public override void Start(ITask Source, CancellationToken Token)
        {
            _Cancel = Token;
            _Result = TaskResult.InProgress;
            if (_Type == ITaskType.In)
            {
                _Data = (Source as ITaskData)?.GetOutputDs();
            }

            DeviceEntity entity = DeviceEntity.DeviceList.Find(_Device);
            if (Token.IsCancellationRequested || entity == null || (_Type != ITaskType.Reset && _Data == null))
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "DeviceTask>Start: {0} {1} not sent.", _Type, _Device);
                Answer(Token.IsCancellationRequested ? MessageUpdateType.Cancelled : MessageUpdateType.Error);
                return;
            }

            _Request = new DataRequest
            {
                Type = _Type == ITaskType.In ? RequestTypeEnum.WriteMem : _Type == ITaskType.Out ? RequestTypeEnum.ReadMem : RequestTypeEnum.Reset,
                Device = entity.DeviceIdent.DeviceId,
                Data = _Type == ITaskType.Reset ? null : _Data
            };
            _Sent[_Request.GetId] = this;
            if (!DeviceEntity.Factory.SendMsg(_Request, Token))
            {
                Answered(_Request, MessageUpdateType.Error);
            }
        }

        /// <summary>
        /// The driver's answer; answers to requests no DeviceTask sent are ignored.
        /// </summary>
        internal static void Answered(DataRequest Request, MessageUpdateType Answer)
        {
            DeviceTask task;
            if (_Sent.TryRemove(Request.GetId, out task))
            {
                task.Answer(Answer);
            }
        }

        /// <summary>
        /// The driver drops the requests of a removed device, so they end in error here.
        /// </summary>
        internal static void DeviceRemoved(int DeviceId)
        {
            foreach (DeviceTask task in _Sent.Values.Where(t => t._Request.Device == DeviceId))
            {
                Answered(task._Request, MessageUpdateType.Error);
            }
        }

        private void Answer(MessageUpdateType Answer)
        {
            _Result = Answer == MessageUpdateType.OK ? TaskResult.Finished : TaskResult.Error;
            if (Answer == MessageUpdateType.Cancelled)
            {
                _Error = (int)DataReturnError.TaskCancelled;
            }
            else if (Answer == MessageUpdateType.Error)
            {
                _Error = KnownError.CommunicationFailed;
            }
            UiContext.CurrentContext.Post(_ => OnUpdate(TaskUpdateType.Finished), null);
        }

        public bool IsDsAvailable()
        {
            return _Result == TaskResult.Finished && _Data != null;
        }

        public Mem GetOutputDs()
        {
            return _Data;
        }

        public bool IsSettingsAvailable()
        {
            return false;
        }

        public ZenteVel.Setting.Settings GetSettings()
        {
            return null;
        }
    }
}
