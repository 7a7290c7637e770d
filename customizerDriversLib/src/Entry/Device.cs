/*
 * Turns one unit's raw response stream into hot derived streams and a command entry point. The
 * constructor subscribes and connects every derived stream at once. These are a replayed metadata
 * repository, replayed device info, a published event stream that merges connection changes, info
 * updates and loss-of-comms timeouts, and an optional heartbeat. The event subscriber watches the
 * USB version, and on the first value or a change it builds a new key algorithm, DeviceAccess and
 * task queue, so ExecuteCommand answers not-ready until then. Commands run through TaskWrapper,
 * which reaches the queue through the nested PDeviceLink, and Dispose ends the subscriptions and
 * the current queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using customizerDriversLib.Buffer;
using customizerDriversLib.Entry.Commands;
using customizerDriversLib.Entry.DeviceConnect;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Connections;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Responses;
using customizerDriversLib.Security;
using customizerDriversLib.Tasks;
using customizerDriversLib.Utility;


namespace customizerDriversLib.Entry
{
  /// <summary>
  /// Wraps one unit's response stream. It derives device info, metadata and events from that
  /// stream, picks the key algorithm from the USB version, and queues commands. The derived streams
  /// are connected here, so they run from construction until Dispose whether or not anyone
  /// subscribes.
  /// </summary>
  public class Device : IDisposable
  {
    private readonly IBuffer _buffer;
    private readonly IObservable<IResponse> _response;
    private readonly DeviceModeObservable _deviceModeObservable;
    private readonly DeviceConfig _config;

    private readonly IScheduler _scheduler;

    /// <summary>
    /// Both stay null until the first event carrying a USB version arrives, and both are replaced
    /// each time that version changes.
    /// </summary>
    private DeviceAccess _security;
    private DeviceTasks _devTasks;


    private readonly IObservable<IDeviceInfo> _deviceInfoObservable;
    private readonly IObservable<DeviceEvent> _deviceEventObservable;
    private readonly IObservable<Unit> _heartbeatObservable;
    private readonly IObservable<IConnectionResp> _lossOfCommsObservable;

    /// <summary>
    /// Guards replacing _devTasks in the event subscriber and creating a TaskWrapper in
    /// ExecuteCommand.
    /// </summary>
    private readonly object _lock;

    // The subscriptions and connections made in the constructor, ended by Dispose.
    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

    /// <summary>
    /// The last USB version seen. Each event is compared against it to decide whether the key
    /// algorithm must be rebuilt.
    /// </summary>
    private Version _usbVersion;

    private readonly IObservable<IMetadataProvider> _metadataObservable;

    private bool _isDisposed;

    public Device(
      IBuffer buffer,
      IObservable<IResponse> response,
      DeviceModeObservable deviceModeObservable,
      DeviceConfig config,
      IScheduler scheduler)
    {
      _buffer = buffer;
      _response = response;
      _deviceModeObservable = deviceModeObservable;
      _config = config;

      _scheduler = scheduler;

      _lock = new object();

      // Logs every response and the completion of the stream, each tagged with the current device
      // id read through GetDeviceInfo.
      _subscriptions.Add(_response.Subscribe(
        r =>
        {
          var devInfo = GetDeviceInfo();
          Console.WriteLine(r == null
            ? $"---------- Device-{devInfo.DeviceId}: The response is NULL"
            : $"---------- Device-{devInfo.DeviceId}: The response is {r}.");
        },
        () =>
        {
          var devInfo = GetDeviceInfo();
          Console.WriteLine($"Device-{devInfo.DeviceId} stream completed.");
        }
      ));

      // An Attached or Detached status puts the device mode back to ASCII; other statuses leave
      // the mode alone.
      _subscriptions.Add(_response
        .OfType<IConnectionResp>()
        .Subscribe(r =>
        {
          if (r.ConnectionStatus == ConnectionStatusType.Detached ||
              r.ConnectionStatus == ConnectionStatusType.Attached)
          {
            _deviceModeObservable.ChangeMode(DeviceMode.ASCII);
          }
        }));

      
      // Folds each connection's metadata into one MetadataRepository. DistinctUntilChanged by
      // reference lets through only a repository that Update returned as a new instance. Replay(1)
      // keeps the latest one for late subscribers and for GetMetadata.
      _metadataObservable = _response
        .Where(r => r is IConnectionResp)
        .OfType<IConnectionResp>()
        .Select(r => r.MetadataProvider)
        .Scan(new MetadataRepository(), (acc, element) => acc.Update(element))
        .DistinctUntilChanged<MetadataRepository>(Utility.ReferenceEqualityComparer.Default)
        .Replay(1);
      _subscriptions.Add(((IConnectableObservable<IMetadataProvider>)_metadataObservable).Connect());

      // The tuple carries the merged info plus a flag. A new DeviceInfo is built only when the
      // connection carries IDeviceInfo metadata and IsThereAnUpdate reports a change. Only those
      // steps pass the Where below, so repeats of the same info emit nothing.
      _deviceInfoObservable = _response
        .Where(r => r is IConnectionResp)
        .OfType<IConnectionResp>()
        .Scan(
          (Info: new DeviceInfo(), Updated: false),
          (acc, current) =>
          {
            var update = current.MetadataProvider.GetMetadata<IDeviceInfo>(null);
            var updated = false;
            if (update != null)
              updated = acc.Info.IsThereAnUpdate(update);

            return (updated ? new DeviceInfo(acc.Info, update) : acc.Info, updated);
          })
        .Where(r => r.Updated)
        .Select(r => r.Info)
        .Replay(1);
      _subscriptions.Add(((IConnectableObservable<IDeviceInfo>)_deviceInfoObservable).Connect());

      // Each response starts a race between the next response and a timer, and Switch keeps only
      // the race started by the latest response. Example with 20000 ms: responses every 5000 ms
      // keep winning, but after 20000 ms of silence the timer wins once and one
      // CommsLostConnectionResp is emitted. Then nothing is emitted until the next response
      // restarts the race. No timer runs before the first response.
      if (_config.LossOfCommsTimeout.HasValue)
      {
        _lossOfCommsObservable = response
        .Select(r => Observable
          .Amb(response.Select(_ => false), Observable.Timer(TimeSpan.FromMilliseconds(_config.LossOfCommsTimeout.Value), _scheduler).Select(_ => true)))
        .Switch()
        .Where(r => r)
        .Select(_ => new CommsLostConnectionResp());
      }
      else
      {
        // With no timeout set this never emits, so the merge below behaves as if it were absent.
        _lossOfCommsObservable = Observable.Never<IConnectionResp>();
      }

      // Informational connection responses are filtered out and replaced by one
      // InformationalConnectionResp per device-info update. WithLatestFrom pairs each item with
      // the latest info and drops items that arrive before any info has been seen. Publish makes
      // the stream hot, so subscribers see only later events.
      _deviceEventObservable = _response
        .Where(r => r is IConnectionResp)
        .OfType<IConnectionResp>()
        .Where(r => r.ConnectionStatus != ConnectionStatusType.Informational)
        .Merge<IConnectionResp>(_deviceInfoObservable.Select(r => new InformationalConnectionResp(r)))
        .Merge(_lossOfCommsObservable)
        .WithLatestFrom(_deviceInfoObservable)
        .Select(r => new DeviceEvent(r.Second, r.First))
        .Publish();

      // Subscribed before the Connect below, so it sees every event.
      _subscriptions.Add(_deviceEventObservable.Subscribe(r =>
      {
        if (r.Info.UsbVersion.HasValue)
        {
          var needsUpdating = false;
          if (_usbVersion == null)
          {
            _usbVersion = r.Info.UsbVersion.Value;
            needsUpdating = true;
          }
          else if (r.Info.UsbVersion.Value != _usbVersion)
          {
            _usbVersion = r.Info.UsbVersion.Value;
            needsUpdating = true;
          }

          // Version 2.1 and above use Miniv2KeyAlgorithm and anything lower uses
          // Ts200SecurityOrig; for example, 2.0 gives the latter and 2.1 or 3.0 the former. A
          // fresh DeviceAccess and DeviceTasks are built each time, so commands queued after a
          // change go to the new queue.
          if (needsUpdating)
          {
            IKeyAlgorithm algo;
            if (_usbVersion >= new Version(2, 1))
            {
              algo = new Miniv2KeyAlgorithm();
            }
            else
            {
              algo = new TS200Security.Ts200SecurityOrig();
            }


            _security = new DeviceAccess(_response, _deviceInfoObservable, algo, Scheduler.Default);
            lock (_lock)
            {
              _devTasks = new DeviceTasks();
            }
          }
        }
      }));
      _subscriptions.Add(((IConnectableObservable<DeviceEvent>)_deviceEventObservable).Connect());


      // Each tick maps to a cold FromAsync. It sends ReadAppHeaderCmd with no access level and
      // password 0, and only when a device id is known and the device is not UnAvailable. Concat
      // runs these one at a time, so a tick that arrives while a heartbeat is still running waits
      // for it to finish.
      if (_config.HeartbeatTime.HasValue)
      {
        _heartbeatObservable = Observable
          .Concat<Unit>(Observable
            .Interval(TimeSpan.FromMilliseconds(_config.HeartbeatTime.Value), _scheduler)
            .Select(r => Observable.FromAsync(async () =>
              {
                var info = GetDeviceInfo();
                if (info.DeviceId.HasValue && info.Status != DeviceStatus.UnAvailable)
                {
                  await ExecuteCommand(null, 0, new ReadAppHeaderCmd(), CancellationToken.None);
                }

                return new Unit();
              }, _scheduler)))
          .Publish();
        // The heartbeat stream is not exposed, so this connection alone drives the ticks until
        // Dispose.
        _subscriptions.Add(((IConnectableObservable<Unit>)_heartbeatObservable).Connect());
      }
    }

    public IObservable<IResponse> ResponseObservable =>
      _response;

    public IObservable<IDeviceInfo> InfoObservable =>
      _deviceInfoObservable;

    public IObservable<IMetadataProvider> MetadataObservable =>
      _metadataObservable;

    public IObservable<DeviceEvent> EventObservable =>
      _deviceEventObservable;

    /// <summary>
    /// Null until the first USB version arrives.
    /// </summary>
    public ISecurityAccess Security =>
      _security;

    /// <summary>
    /// Amb takes whichever source emits first: a replayed info value, or else the fallback empty
    /// DeviceInfo when no info has arrived yet. Result blocks until the task completes even if the
    /// 10 ms wait runs out.
    /// </summary>
    public IDeviceInfo GetDeviceInfo()
    {
      var task = _deviceInfoObservable
        .Amb(Observable.Return(new DeviceInfo()))
        .FirstAsync()
        .ToTask();
      task.Wait(10);
      return task.Result;
    }

    /// <summary>
    /// Uses the same pattern as GetDeviceInfo. It returns the latest repository, or an empty
    /// MetadataRepository when none has arrived.
    /// </summary>
    public IMetadataProvider GetMetadata()
    {
      var task = _metadataObservable
        .Amb(Observable.Return(new MetadataRepository()))
        .FirstAsync()
        .ToTask();
      task.Wait(10);
      return task.Result;
    }

    /// <summary>
    /// The checks run in a fixed order: cancellation, USB-version compatibility, no queue yet, then
    /// device UnAvailable. Each failure returns an already completed error response instead of
    /// throwing. Only after all four pass is a TaskWrapper built with this device's link, the
    /// current DeviceAccess and the caller's access level and password.
    /// </summary>
    public Task<IResponse> ExecuteCommand(int? accessLevel, int password, ICmd command, CancellationToken cancelToken)
    {
      if (cancelToken.IsCancellationRequested)
        return Observable
          .Return((IResponse)new UserCanceledErrResp())
          .ToTask(_scheduler);

      // Before any USB version has arrived, Value is null, which counts as compatible, so the
      // not-ready check below gives the answer.
      var compatible = new Compatibility(command, GetDeviceInfo().UsbVersion.Value);
      if (!compatible.IsCompatible())
      {
        return Observable.Return(compatible.GetErrorResponse)
          .ToTask(_scheduler);
      }

      if (_devTasks == null)
      {
        return Observable
          .Return((IResponse)new DeviceNotReadyErrorResp())
          .ToTask(_scheduler);
      }


      if (GetDeviceInfo().Status == DeviceStatus.UnAvailable)
      {
        return Observable.Return((IResponse)new DeviceNotPresentErrorResp())
          .ToTask(_scheduler);
      }

      // This is the same lock the event subscriber takes when it replaces _devTasks.
      lock (_lock)
      {
        TaskWrapper task = new TaskWrapper(new PDeviceLink(this), command, accessLevel, password, null,
          _deviceModeObservable, _security, _scheduler, cancelToken);
        return task.Start().ToTask();
      }
    }

    /// <summary>
    /// Passes a connection change straight to the buffer; nothing in this class reacts to it
    /// directly.
    /// </summary>
    public void ConnectionUpdate(IConnectionResp resp)
    {
      _buffer.ConnectionUpdate(resp);
    }


    /// <summary>
    /// Adapter handed to TaskWrapper so it can queue raw DeviceTasks on this device's buffer and
    /// queue. It reports no access level of its own.
    /// </summary>
    private class PDeviceLink : IDeviceLink
    {
      private readonly Device _device;

      public PDeviceLink(Device device)
      {
        _device = device;
      }

      /// <summary>
      /// Requires a known device id; with none, reading Value throws.
      /// </summary>
      public int Id => _device.GetDeviceInfo().DeviceId.Value;

      public int? AccessLevel => null;

      public Task<IResponse> ExecuteCommand(ICmd command)
      {
        return ExecuteCommand(command, CancellationToken.None);
      }

      /// <summary>
      /// The presence check is passed as a delegate, so the current status is read each time
      /// DeviceTask calls it. _devTasks is read at call time, so a queue must already exist.
      /// </summary>
      public Task<IResponse> ExecuteCommand(ICmd command, CancellationToken cancelToken)
      {
        DeviceTask task = new DeviceTask(command, _device._buffer, null,
          _device._response, _device._deviceModeObservable, _device._config, _device._scheduler,
          () => _device.GetDeviceInfo().Status != DeviceStatus.UnAvailable, cancelToken);
        return _device._devTasks.AddTask(task, _device._scheduler);
      }
    }


    /// <summary>
    /// Runs only once; later calls return immediately. Disposing the subscriptions disconnects
    /// every hot stream and the heartbeat. Only the current task queue is disposed.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (_isDisposed) 
        return;
      
      if (disposing)
      {
        _subscriptions.Dispose();
        _devTasks?.Dispose();
      }

      _isDisposed = true;
    }

    public void Dispose()
    {
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }
  }
}
