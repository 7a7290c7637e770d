using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using customizerDriversLib.Responses;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Dfu.Responses;
using customizerDriversLib.Interop.Stm32CubeProgrammer;
using customizerDriversLib.Protocol.Responses.Cbor.Headers;

namespace customizerDriversLib.Dfu
{
    /// <summary>
    /// Creates DFU programmers that are connected to their respective device.
    /// </summary>
    /// <remarks>
    /// Scanning for devices is not thread safe, only one Connect call is allowed at a time.
    /// Use DfuProgrammer::Dispose to dispose of the current tracked device to allow additional scans.
    /// 
    /// Usage for scans:
    /// DfuProgrammerFactory.Connect(); <== Starts the device search.
    /// DfuProgrammer.Dispose(); <== Device not required anymore.
    /// Sleep(1s); <== So input/output devices do not take collide.
    /// DfuProgrammerFactory.Connect(); <== Scan again.
    /// </remarks>
    public class DfuProgrammerFactory
    {
        private readonly IDfuDeviceConnection _connection;
        private readonly IScheduler _scheduler;
        private readonly int _tickMs;

        /// <summary>
        /// Stores all required information to successfully connect to a device across any transport type.
        /// </summary>
        /// <param name="connection">The devices to offer programming on.</param>
        /// <param name="scheduler">Device of handing observable scheduling.</param>
        /// <param name="tickMs">Ticks between device connection attempts, must be at least 100 msec.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the tick out of supported range.</exception>
        public DfuProgrammerFactory(IDfuDeviceConnection connection, IScheduler scheduler, int tickMs)
        {
            if (tickMs < 100)
            {
                throw new ArgumentOutOfRangeException(nameof(tickMs), tickMs, "Tick must be at least 100 milliseconds.");
            }

            _connection = connection;
            _scheduler = scheduler;
            _tickMs = tickMs;
        }

        /// <summary>
        /// Connection settings that tell what type of device to connect to.
        /// If this is not set, then any device is connected to first and programmed.
        /// </summary>
        /// <param name="platform">The product platform number.</param>
        /// <param name="firmwareVersion">The firmware version of the update file.</param>
        /// <param name="timeout">Number of ticks to locate a device.</param>
        /// <param name="headerAddress">The DFU flash address where the header resides.</param>
        /// <param name="headerSize">The size of the header to read.</param>
        /// <returns>DfuProgrammer class.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the timeout is out of supported range.</exception>
        public IObservable<IResponse> Connect(int? platform, string firmwareVersion, int timeout, int? headerAddress, int? headerSize)
        {
            // Each tick starts one scan. Concat waits for a scan to finish before the next begins,
            // so scans never overlap. Take counts finished scans, so the timeout is in ticks: 10
            // ticks of 100 ms give up after about one second. A timeout of zero completes at once
            // with the error response.
            return Observable.Interval(TimeSpan.FromMilliseconds(_tickMs), _scheduler) // Every tick
                .Select(_ => Observable.Defer(() => Observable.Start(() => _connection.GetDfuDevices(), _scheduler)))
                .Concat()
                .Take(timeout) // Timeout if too many ticks occur.
                .Select(r =>
                    {
                        // A null result for a tick means no device was accepted.
                        // FirstOrDefaultAsync then keeps waiting for the next tick.
                        DfuProgrammer? programmer = null;

                        foreach (var device in r)
                        {
                            // There is only one shared connection, so an open one, such as an
                            // undisposed earlier programmer, stops this scan.
                            if (_connection.IsConnected())
                            {
                                break;
                            }

                            // A true result from Connect is treated as a failure, and the device
                            // is skipped.
                            if (_connection.Connect(device, out var info))
                            {
                                continue;
                            }

                            try
                            {
                                var validHeader = false;

                                // Platform/FirmwareVersion check
                                if (headerAddress != null && headerSize != null)
                                {
                                    // Reading the header failed. The continue still runs the
                                    // finally block, which disconnects.
                                    if (_connection.ReadMemory((int)headerAddress, (int)headerSize, out var data, null))
                                    {
                                        continue;
                                    }

                                    var cb = new Cbor.CborLib();
                                    // Only InvalidOperationException and CborContentException
                                    // count as a header mismatch. Any other exception ends the
                                    // sequence with an error.
                                    var meta = (Entry.Metadata.IFwHeaderMetadata)HeaderRespFactory.Create(cb.Process(data.Data));

                                    // A null platform accepts any platform.
                                    if (platform != null && platform != meta.ImgPlatform)
                                    {
                                        continue;
                                    }

                                    // A null version accepts any version. Otherwise the strings
                                    // must match exactly, and a mismatch leaves the device
                                    // disconnected.
                                    if (firmwareVersion == null || firmwareVersion == meta.ImgFirmwareVersion.Value)
                                    { 
                                        validHeader = true;
                                    }
                                }
                                else
                                {
                                    // Without a header location, the first device that connects is
                                    // taken.
                                    validHeader = true;
                                }

                                // Create device programmer class.
                                if (validHeader)
                                {
                                    // The programmer takes over the open connection, which
                                    // DfuProgrammer.Dispose later releases.
                                    programmer = new DfuProgrammer(_connection, device, info, _connection.GetMemoryStructure().Item2, _scheduler);
                                }
                            }
                            catch (Exception e) when (e is InvalidOperationException or System.Formats.Cbor.CborContentException)
                            {
                                // Header content failed -> platform/firmware failure.
                                continue;
                            }
                            finally
                            {
                                // Runs on every exit from the try, including continue and caught
                                // exceptions, so a rejected device never keeps the connection.
                                if (programmer == null) // Dispose connection when not
                                {
                                    _connection.Disconnect();
                                }
                            }

                            if (programmer != null)
                            {
                                break; // Processed first valid device found.
                            }
                        }

                        return programmer;
                    })
                .FirstOrDefaultAsync(programmer => programmer != null) // Stop DfuProgrammer null response from being sent to OnNext.  Allow timeout to occur.
                .Select(programmer =>
                {
                    // Null here means Take ran out of ticks before any device was accepted.
                    if (programmer != null)
                    {
                        return new DfuProgrammerFactoryResp(programmer);
                    }

                    // This error is setup this way because of a timeout.  A timeout can happen when the factory is connecting and then
                    // the remote user is disconnected.
                    return (IResponse)new DfuProgrammerFactoryErrResp();
                });
        }
    }
}
