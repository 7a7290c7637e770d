// Stand-in for the real device controller on a USB serial port, together with its port and the
// Windows layer that reports it plugged in or out. It sits behind the library's IBuffer.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Channels;
using System.Threading.Tasks;
using customizerDriversLib.Buffer;
using customizerDriversLib.Entry.Devices.Common;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Interop.Windows;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Connections;

namespace DeviceSimulator
{
    /// <summary>
    /// A simulated device on a serial port. Once plugged in it sends its identity line, then
    /// answers ASCII commands (*IDN?, DIAG:CBOR) and, in CBOR mode, the CBOR requests that
    /// DeviceModel handles. Input that is not a CBOR map is taken as ASCII and leaves CBOR mode.
    /// Each reply goes out as one chunk, at least 150 ms after the one before, so the host's
    /// 100 ms framing keeps them apart. Events and bytes raised before Connect are held.
    /// </summary>
    public class SimulatedDevice : IBuffer
    {
        private static readonly TimeSpan ReplyGap = TimeSpan.FromMilliseconds(150);
        private static readonly TimeSpan RestartTime = TimeSpan.FromMilliseconds(300);

        private readonly object _lock = new object();
        private readonly IScheduler _scheduler;
        private readonly Channel<byte[]> _bytes = Channel.CreateUnbounded<byte[]>();
        private readonly Channel<IResponse> _events = Channel.CreateUnbounded<IResponse>();
        private readonly IConnectableObservable<byte[]> _bytesObs;
        private readonly IConnectableObservable<IResponse> _eventsObs;

        private DateTimeOffset _lastReply = DateTimeOffset.MinValue;
        private bool _open;
        private bool _cborMode;

        public SimulatedDevice(int deviceId, IScheduler scheduler)
        {
            DeviceId = deviceId;
            _scheduler = scheduler;
            Model = new DeviceModel(scheduler);
            _bytesObs = FromChannel(_bytes).Publish();
            _eventsObs = FromChannel(_events).Publish();
        }

        public int DeviceId { get; }

        public DeviceModel Model { get; }

        /// <summary>
        /// While true the device takes what it is sent and answers nothing.
        /// </summary>
        public bool Silent { get; set; }

        /// <summary>
        /// Reports the device plugged in, as the Windows layer does for a new serial port.
        /// </summary>
        public void Plug() => ConnectionUpdate(new Win32UsbComPortConnectionResp(ConnectionStatusType.Attached, Info(DeviceStatus.Available)));

        /// <summary>
        /// Reports the device gone, as the Windows layer does when the cable is pulled.
        /// </summary>
        public void Unplug() => ConnectionUpdate(new Win32UsbComPortConnectionResp(ConnectionStatusType.Detached, Info(DeviceStatus.UnAvailable)));

        public (IConnectableObservable<byte[]> rawBuffer, IConnectableObservable<IResponse> connectionObservable) GetConnections()
        {
            return (_bytesObs, _eventsObs);
        }

        public void Connect()
        {
            _bytesObs.Connect();
            _eventsObs.Connect();
        }

        public void ConnectionUpdate(IConnectionResp resp)
        {
            lock (_lock)
            {
                switch (resp.ConnectionStatus)
                {
                    case ConnectionStatusType.Attached:
                    case ConnectionStatusType.AttachedNew:
                        _events.Writer.TryWrite(resp);
                        _open = true;
                        _cborMode = false;
                        Send(Encoding.ASCII.GetBytes(Model.IdentityLine + "\r\n"));
                        break;
                    case ConnectionStatusType.Detached:
                        Close();
                        _events.Writer.TryWrite(resp);
                        break;
                    case ConnectionStatusType.Terminate:
                        Close();
                        _events.Writer.TryWrite(resp);
                        _events.Writer.TryComplete();
                        _bytes.Writer.TryComplete();
                        break;
                }
            }
        }

        public Task WriteAsync(byte[] data)
        {
            lock (_lock)
            {
                if (_open && !Silent && data.Length > 0)
                {
                    // Major type 5 is a map.
                    if (_cborMode && data[0] >> 5 == 5)
                    {
                        AnswerCbor(data);
                    }
                    else
                    {
                        Send(Encoding.ASCII.GetBytes(AnswerAscii(Encoding.ASCII.GetString(data).Trim()) + "\r\n"));
                    }
                }
            }
            return Task.CompletedTask;
        }

        private void AnswerCbor(byte[] data)
        {
            Dictionary<string, object> request;
            try
            {
                request = CborCodec.DecodeMap(data);
            }
            catch (Exception)
            {
                Send(CborCodec.Encode(new Dictionary<string, object> { ["status"] = -3, ["fail"] = "truncated" }));
                return;
            }

            var reply = Model.Handle(request);
            var sent = Send(CborCodec.Encode(reply));
            if (reply.TryGetValue("cmd", out var cmd) && cmd is 0x98u && reply["status"] is 0)
            {
                // The device restarts in firmware-update mode, and its serial port goes away.
                _scheduler.Schedule(sent + RestartTime, Unplug);
            }
        }

        private string AnswerAscii(string command)
        {
            switch (command)
            {
                case "*IDN?":
                    _cborMode = false;
                    return Model.IdentityLine;
                case "DIAG:CBOR":
                    _cborMode = true;
                    return "CBOR";
                default:
                    _cborMode = false;
                    return "ERR unknown command " + command;
            }
        }

        private DateTimeOffset Send(byte[] reply)
        {
            var due = _scheduler.Now > _lastReply + ReplyGap ? _scheduler.Now : _lastReply + ReplyGap;
            _lastReply = due;
            if (!Silent)
            {
                _scheduler.Schedule(due, () => _bytes.Writer.TryWrite(reply));
            }
            return due;
        }

        private void Close()
        {
            _open = false;
            Model.EndAccess();
        }

        private Win32DriverInfo Info(DeviceStatus status)
        {
            return new Win32DriverInfo(DeviceId, status, new Win32DriverInfoData
            {
                UsbVid = 0x2695,
                UsbPid = Model.Product,
                FriendlyName = $"Simulated device (COM{DeviceId})",
            });
        }

        private static IObservable<T> FromChannel<T>(Channel<T> channel)
        {
            return Observable.Create<T>(async (observer, token) =>
            {
                await foreach (var item in channel.Reader.ReadAllAsync(token))
                {
                    observer.OnNext(item);
                }
                observer.OnCompleted();
            });
        }
    }
}
