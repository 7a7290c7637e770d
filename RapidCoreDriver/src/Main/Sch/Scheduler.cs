using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RapidCoreDriver.Main.Entry_Point;
using RapidCoreDriver.Protocols;
using RapidCoreDriverLib.Main;

namespace RapidCoreDriver.Main.Sch
{
    /// <summary>
    /// A device's request queue and its worker thread. Requests are served one at a time, highest
    /// priority first and in order within a priority, while the device is available (it starts
    /// unavailable). Each segment is read or written through the protocol; a write is read back
    /// and compared. The end of a request goes to onMessage, and progress to onProgress with the
    /// scheduler as sender. A request that was running when the device went unavailable is served
    /// again from the start once it is available.
    /// </summary>
    internal class Scheduler
    {
        readonly int _DeviceId;
        readonly Action<int, DataRequest, MessageUpdateType, PriorityEnum> _OnMessage;
        readonly EventHandler _OnProgress;
        readonly List<Tracker> _Queue = new List<Tracker>();
        readonly object _Lock = new object();
        IProtocol _Protocol;
        Thread _Worker;
        bool _Available;
        bool _Terminated;

        Scheduler(int DeviceId, Action<int, DataRequest, MessageUpdateType, PriorityEnum> OnMessage, EventHandler OnProgress)
        {
            _DeviceId = DeviceId;
            _OnMessage = OnMessage;
            _OnProgress = OnProgress;
        }

        public static Scheduler Create(int DeviceId, Action<int, DataRequest, MessageUpdateType, PriorityEnum> OnMessage, EventHandler OnProgress)
        {
            return new Scheduler(DeviceId, OnMessage, OnProgress);
        }

        public DataRequest CurrentRequest { get; private set; }

        /// <summary>
        /// Percent of the current request's bytes done.
        /// </summary>
        public int CurrentProgress { get; private set; }

        public void Init(IProtocol Protocol)
        {
            _Protocol = Protocol;
            _Worker = new Thread(Run);
            _Worker.IsBackground = true;
            _Worker.Name = "GSC400_Scheduler_" + _DeviceId;
            _Worker.Start();
        }

        public void AddNewMessage(Tracker t)
        {
            lock (_Lock)
            {
                int index = _Queue.FindIndex(q => q.Request.Priority < t.Request.Priority);
                _Queue.Insert(index < 0 ? _Queue.Count : index, t);
                Monitor.PulseAll(_Lock);
            }
        }

        public void DeviceAvailable()
        {
            lock (_Lock)
            {
                _Available = true;
                Monitor.PulseAll(_Lock);
            }
        }

        public void DeviceNotAvailable()
        {
            lock (_Lock)
            {
                _Available = false;
            }
        }

        /// <summary>
        /// Stops the worker, waiting for it unless called on it; the queue is dropped and no
        /// callback follows.
        /// </summary>
        public void Terminate()
        {
            lock (_Lock)
            {
                _Terminated = true;
                Monitor.PulseAll(_Lock);
            }

            if (_Worker != null && _Worker != Thread.CurrentThread)
            {
                _Worker.Join();
            }
        }

        bool Serving
        {
            get
            {
                lock (_Lock)
                {
                    return _Available && !_Terminated;
                }
            }
        }

        void Run()
        {
            while (true)
            {
                Tracker t;
                lock (_Lock)
                {
                    while (!_Terminated && (!_Available || _Queue.Count == 0))
                    {
                        Monitor.Wait(_Lock);
                    }
                    if (_Terminated)
                    {
                        return;
                    }

                    t = _Queue[0];
                    _Queue.RemoveAt(0);
                    CurrentRequest = t.Request;
                    CurrentProgress = 0;
                }

                MessageUpdateType? result = Serve(t);
                lock (_Lock)
                {
                    if (_Terminated)
                    {
                        return;
                    }
                    if (result == null)
                    {
                        _Queue.Insert(0, t);
                        continue;
                    }
                }
                _OnMessage(_DeviceId, t.Request, result.Value, t.Request.Priority);
            }
        }

        /// <summary>
        /// Null when the device went unavailable before the request was done.
        /// </summary>
        MessageUpdateType? Serve(Tracker t)
        {
            if (t.Request.Type == RequestTypeEnum.Reset)
            {
                return Attempt(t, _Protocol.Reset);
            }

            List<DataSegment> segments = t.Request.Data == null ? new List<DataSegment>() : t.Request.Data.GetSectionData();
            int total = segments.Sum(s => s.Length);
            int done = 0;
            foreach (DataSegment segment in segments)
            {
                MessageUpdateType? result = t.Request.Type == RequestTypeEnum.ReadMem ? Attempt(t, () => _Protocol.Read(segment)) : WriteVerified(t, segment);
                if (result != MessageUpdateType.OK)
                {
                    return result;
                }

                done += segment.Length;
                CurrentProgress = total == 0 ? 100 : done * 100 / total;
                _OnProgress(this, EventArgs.Empty);
            }
            return MessageUpdateType.OK;
        }

        MessageUpdateType? WriteVerified(Tracker t, DataSegment Segment)
        {
            for (int i = 0; i < t.VerifyAttempts; i++)
            {
                DataSegment readBack = new DataSegment(Segment.StartAddress, Segment.Length);
                MessageUpdateType? result = Attempt(t, () => _Protocol.Write(Segment));
                if (result == MessageUpdateType.OK)
                {
                    result = Attempt(t, () => _Protocol.Read(readBack));
                }
                if (result != MessageUpdateType.OK)
                {
                    return result;
                }
                if (readBack.Bytes.SequenceEqual(Segment.Bytes))
                {
                    return MessageUpdateType.OK;
                }
            }
            return MessageUpdateType.Error;
        }

        /// <summary>
        /// One step, tried up to the request's read/write attempts.
        /// </summary>
        MessageUpdateType? Attempt(Tracker t, Func<bool> Step)
        {
            for (int i = 0; i < t.RwAttempts; i++)
            {
                if (t.Token.IsCancellationRequested)
                {
                    return MessageUpdateType.Cancelled;
                }
                if (!Serving)
                {
                    return null;
                }
                if (Step())
                {
                    return MessageUpdateType.OK;
                }
            }
            return Serving ? MessageUpdateType.Error : (MessageUpdateType?)null;
        }
    }
}
