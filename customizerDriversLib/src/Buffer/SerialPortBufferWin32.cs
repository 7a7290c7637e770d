/*
 * Wraps a Windows serial port as two published observables: raw byte chunks read through an
 * asynchronous FileStream, and status responses passed through an unbounded channel.
 * ConnectionUpdate drives the port's life. Attach opens the port and sets baud rate, DTR and RTS.
 * Detach and Terminate close the handle. The read loop polls every 500 ms while disabled and reads
 * up to 10 bytes per pass while enabled. Terminate cancels the shared token, so the byte stream
 * completes and the status stream completes right after forwarding it. Both streams use Publish,
 * so callers subscribe through GetConnections before calling Connect.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using customizerDriversLib.Entry;
using customizerDriversLib.Interop.Windows.Win32;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Connections;
using customizerDriversLib.Protocol.Responses.Errors;
using Microsoft.Win32.SafeHandles;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.IO;

namespace customizerDriversLib.Buffer
{
    /// <summary>
    /// Compatible only with newer winusbdriver and .net core.
    /// </summary>
    public class SerialPortBufferWin32 : IBuffer
    {
        private readonly string _port;
        private readonly int _baudRate;
        private readonly DeviceConfig _config;

        /// <summary>
        /// Both are null while the port is closed; Stop clears both, and Open sets both only when
        /// CreateFile succeeds.
        /// </summary>
        private SafeFileHandle? _handle;
        private FileStream? _file;
        /// <summary>
        /// Starts true and gates the read loop; only a successful Open clears it, and Stop or a
        /// cancelled read sets it again.
        /// </summary>
        private bool _disabled;

        private readonly IConnectableObservable<byte[]> _rawDataObs;
        private readonly IConnectableObservable<IResponse> _commsInfoObs;
        /// <summary>
        /// Unbounded, so TryWrite does not block or drop while the writer is open; ConnectionUpdate
        /// and the read loop both post into it.
        /// </summary>
        private readonly Channel<IResponse> _channel;
        /// <summary>
        /// Cancelled only on Terminate; both observables check this token to decide when to
        /// complete.
        /// </summary>
        private readonly CancellationTokenSource _bufferObsCancelSrc;

        public SerialPortBufferWin32(string port, int baudRate, DeviceConfig config)
        {
            this._port = port;
            this._baudRate = baudRate;
            this._config = config;
            this._disabled = true;
            this._bufferObsCancelSrc = new CancellationTokenSource();
            this._channel = Channel.CreateUnbounded<IResponse>();

            // Forwards each queued response in order. A Terminate is forwarded and then completes
            // the stream, ending the loop. Any other exception is logged and the loop keeps
            // reading.
            this._commsInfoObs = Observable.Create<IResponse>(async subject =>
            {
                while (true)
                {
                    try
                    {
                        // No token is passed, so this waits until something is posted.
                        IResponse val = await this._channel.Reader.ReadAsync();
                        if (val is IConnectionResp conResp)
                        {
                            if (conResp.ConnectionStatus == ConnectionStatusType.Terminate) {
                                subject.OnNext(val);
                                subject.OnCompleted();
                                break;
                            }
                        }
                        subject.OnNext(val);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($">>>>>>>>>>>>>> Exception in buffer IResponse observable: {ex}");
                    }
                }
            }).Publish();

            // Runs one loop per Connect, checking the terminate token on every pass before it
            // reads or sleeps.
            this._rawDataObs = Observable.Create<byte[]>(async (subject, token) =>
            {
                byte[] buffer = new byte[10];
                while (true)
                {
                    if (this._bufferObsCancelSrc.Token.IsCancellationRequested)
                    {
                        subject.OnCompleted();
                        return;
                    }
                    else if (!this._disabled)
                    {
                        try
                        {
                            // A new array is needed each pass because the previous one was handed
                            // to subscribers; a full 10-byte read is passed on without Resize
                            // copying it.
                            buffer = new byte[10];
                            int bytesRead = await this._file!.ReadAsync(buffer, 0, buffer.Length, token);
                            // Trims the array to what arrived, e.g. 4 bytes read gives a 4-byte
                            // array; 0 bytes gives an empty array, which is not emitted.
                            Array.Resize(ref buffer, bytesRead);
                            if (buffer.Length > 0) {
                                Console.WriteLine($">>>>>>>>>>>>>> protocol has data of size {buffer.Length}");

                                subject.OnNext(buffer);
                            }
                        }
                        catch (OperationCanceledException) // this._file.ReadAsync canceled by token
                        {
                            // Disables reads until the next Open. A ComErrorResp is posted only
                            // when Terminate has not been requested, so shutdown reports no error.
                            this._disabled = true;
                            if (!this._bufferObsCancelSrc.Token.IsCancellationRequested)
                                this._channel.Writer.TryWrite(new ComErrorResp());
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                // Other read failures reach subscribers as OnError.
                                subject.OnError(ex);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                    }
                    else
                    {
                        // Uses the subscription token, so disposing the connection also ends this
                        // wait.
                        await Task.Delay(500, token);
                    }
                }
            }).Publish();
        }

        public (IConnectableObservable<byte[]> rawBuffer, IConnectableObservable<IResponse> connectionObservable) GetConnections()
        {
            return (this._rawDataObs, this._commsInfoObs);
        }

        /// <summary>
        /// The observables are hot after this, so anything emitted before a subscriber attaches is
        /// not seen by that subscriber.
        /// </summary>
        public void Connect()
        {
            this._rawDataObs.Connect();
            this._commsInfoObs.Connect();
        }

        public void ConnectionUpdate(IConnectionResp resp)
        {
            if (resp == null) { throw new ArgumentNullException(nameof(resp)); }

            // Attached is posted before Open, so subscribers see it even if opening fails; a
            // failed Open then posts a ComErrorResp.
            // Detached runs Stop before posting. Terminate sets the flag before Stop so the read
            // loop does not report a ComErrorResp.
            if (resp.ConnectionStatus == ConnectionStatusType.AttachedNew || resp.ConnectionStatus == ConnectionStatusType.Attached)
            {
                this._channel.Writer.TryWrite(resp);
                if (!this.Open())
                {
                    this._channel.Writer.TryWrite(new ComErrorResp());
                }
            }
            else if (resp.ConnectionStatus == ConnectionStatusType.Detached)
            {
                this.Stop();
                this._channel.Writer.TryWrite(resp);
            }
            else if (resp.ConnectionStatus == ConnectionStatusType.Terminate)
            {
                this._bufferObsCancelSrc.Cancel();
                this.Stop();
                this._channel.Writer.TryWrite(resp);
            }
        }

        /// <summary>
        /// Returns false, with the handle left null, when CreateFile gives an invalid handle. An
        /// exception from building the FileStream re-disables the buffer and propagates to the
        /// caller.
        /// </summary>
        public bool Open()
        {
            bool isSuccessful = true;
            this._handle = SerialPortBufferWin32.OpenPortForReadWrite(this._port);
            if (this._handle.IsInvalid)
            {
                Marshal.GetLastWin32Error();
                this._handle = null;
                isSuccessful = false;
            }
            else
            {
                // Reads the port's current settings first, so only baud rate, DTR and RTS are
                // changed and the other fields keep their values.
                WinBase.DCB DCB = default;
                WinBase.GetCommState(this._handle, ref DCB);

                DCB.BaudRate = (uint)this._baudRate;
                DCB.FDtrControl = WinBase.DtrOptions.DtrControlEnable;
                DCB.FRtsControl = WinBase.RtsOptions.RtsControlEnable;

                WinBase.SetCommState(this._handle, ref DCB);

                try
                {
                    // isAsync true matches the overlapped flag the handle was opened with; the
                    // buffer size of 10 matches the read loop's chunk size.
                    this._file = new System.IO.FileStream(this._handle, System.IO.FileAccess.ReadWrite, 10, true);
                    this._disabled = false;
                }
                catch (Exception)
                {
                    this._disabled = true;
                    throw;
                }
            }
            return isSuccessful;
        }

        public void Stop()
        {
            try
            {
                // Set before the handle closes, so the read loop stops issuing reads on this port.
                this._disabled = true;
                if (this._handle != null)
                {
                    this._handle.Close();
                    this._handle = null;
                }
                this._file = null;
            }
            catch (IOException) { } // probably detached and can't close
        }

        /// <summary>
        /// Throws on null. IOExceptions are logged and not rethrown, so a write to a detached port,
        /// or one not yet opened, does not reach the caller.
        /// </summary>
        public async Task WriteAsync(byte[] data)
        {
            if (data == null) { throw new ArgumentNullException(nameof(data)); }

            try
            {
                // Taken into a local so a Stop that nulls _file during the write does not affect
                // this call; a closed port becomes an IOException, which is then logged.
                var file = this._file ?? throw new IOException("The port is closed.");
                await file.WriteAsync(data, 0, data.Length);
                await file.FlushAsync();
            }
            catch (IOException exp)
            {
                Console.WriteLine("Exception on "+ this._port + ": " + exp.Message);
            }
        }

        private static SafeFileHandle OpenPortForReadWrite(string DevicePath)
        {
            // Share mode 0 opens the port exclusively; the overlapped flag is what lets the
            // FileStream do asynchronous reads.
            return Kernel32.CreateFile(DevicePath, Kernel32.GenericRead|Kernel32.GenericWrite, 0, IntPtr.Zero, Kernel32.OpenExisting, Kernel32.FileFlagOverlapped, IntPtr.Zero);
        }
    }
}
