/*
 * Gives the same IBuffer contract as the FileStream-based buffer, but talks to the port directly
 * through Win32 calls. On each Open a dedicated background thread starts. It drains any waiting
 * bytes, then loops on WaitCommEvent for received-character events and reads the available bytes
 * one at a time. Each chunk goes into an unbounded data channel, which the published byte
 * observable reads while enabled. Writes are overlapped WriteFile calls that the caller waits for.
 * A comm error on the thread disables the buffer and posts a ComErrorResp on the response channel,
 * which ConnectionUpdate also uses for attach, detach and terminate.
 */
using System;
using System.IO;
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

namespace customizerDriversLib.Buffer
{
    /// <summary>
    /// Compatible windows only
    /// </summary>
    public class SerialPortBufferWin32All : IBuffer
    {
        private readonly string _port;
        private readonly int _baudRate;
        private readonly DeviceConfig _config;

        private SafeFileHandle? _handle;
        /// <summary>
        /// Read by the byte observable and the read thread, and written by Open, Stop and the read
        /// thread on error.
        /// </summary>
        private bool _disabled;

        private readonly IConnectableObservable<byte[]> _rawDataObs;
        private readonly IConnectableObservable<IResponse> _commsInfoObs;
        private readonly Channel<IResponse> _responseChannel;
        /// <summary>
        /// Carries chunks from the read thread to the byte observable. It is never cleared, so
        /// chunks queued before a Stop are emitted after the next Open.
        /// </summary>
        private readonly Channel<byte[]> _dataChannel;
        private readonly CancellationTokenSource _bufferObsCancelSrc;
        /// <summary>
        /// A new thread is created on each successful Open; the previous reference is replaced.
        /// </summary>
        private Thread? _ReadThread;

        public SerialPortBufferWin32All(string port, int baudRate, DeviceConfig config)
        {
            this._port = port;
            this._baudRate = baudRate;
            this._config = config;
            this._disabled = true;
            this._bufferObsCancelSrc = new CancellationTokenSource();
            this._dataChannel = Channel.CreateUnbounded<byte[]>();
            this._responseChannel = Channel.CreateUnbounded<IResponse>();

            // Forwards each response in order, completes after forwarding a Terminate, and logs
            // any other exception without ending the loop.
            this._commsInfoObs = Observable.Create<IResponse>(async subject =>
            {
                while (true)
                {
                    try
                    {
                        IResponse val = await this._responseChannel.Reader.ReadAsync();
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

            // Emits the chunks the read thread queued. It completes once the terminate token is
            // cancelled and idles in 500 ms steps while disabled.
            this._rawDataObs = Observable.Create<byte[]>(async (subject, token) =>
            {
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
                            // Waits on the terminate token, so Terminate wakes this read. The
                            // OperationCanceledException is swallowed, and the next pass sees the
                            // cancellation and completes the stream.
                            var buffer = await this._dataChannel.Reader.ReadAsync(this._bufferObsCancelSrc.Token);
                            if (buffer.Length > 0) {
                                Console.WriteLine($">>>>>>>>>>>>>> protocol has data of size {buffer.Length}");

                                subject.OnNext(buffer);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                // Other failures reach subscribers as OnError.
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
                        await Task.Delay(500, token);
                    }
                }
            }).Publish();
        }

        public (IConnectableObservable<byte[]> rawBuffer, IConnectableObservable<IResponse> connectionObservable) GetConnections()
        {
            return (this._rawDataObs, this._commsInfoObs);
        }

        public void Connect()
        {
            this._rawDataObs.Connect();
            this._commsInfoObs.Connect();
        }

        public void ConnectionUpdate(IConnectionResp resp)
        {
            if (resp == null) { throw new ArgumentNullException(nameof(resp)); }

            // Same ordering as the other buffer: post before Open (a failed Open then posts a
            // ComErrorResp), Stop before posting Detached, cancel before Stop on Terminate.
            if (resp.ConnectionStatus == ConnectionStatusType.AttachedNew || resp.ConnectionStatus == ConnectionStatusType.Attached)
            {
                // Posted before Open, so subscribers see the attach even when Open then fails and
                // a ComErrorResp follows.
                this._responseChannel.Writer.TryWrite(resp);
                if (!this.Open())
                {
                    this._responseChannel.Writer.TryWrite(new ComErrorResp());
                }
            }
            else if (resp.ConnectionStatus == ConnectionStatusType.Detached)
            {
                this.Stop();
                this._responseChannel.Writer.TryWrite(resp);
            }
            else if (resp.ConnectionStatus == ConnectionStatusType.Terminate)
            {
                this._bufferObsCancelSrc.Cancel();
                this.Stop();
                this._responseChannel.Writer.TryWrite(resp);
            }
        }

        /// <summary>
        /// Returns false and leaves the handle null when CreateFile fails. Otherwise it reads the
        /// current comm settings, changes only baud rate, DTR and RTS, and starts the read thread.
        /// </summary>
        private bool Open()
        {
            bool isSuccessful = true;
            this._handle = SerialPortBufferWin32All.OpenPortForReadWrite(this._port);
            if (this._handle.IsInvalid)
            {
                Marshal.GetLastWin32Error();
                this._handle = null;
                isSuccessful = false;
            }
            else
            {
                WinBase.DCB DCB = default;
                WinBase.GetCommState(this._handle, ref DCB);

                DCB.BaudRate = (uint)this._baudRate;
                DCB.FDtrControl = WinBase.DtrOptions.DtrControlEnable;
                DCB.FRtsControl = WinBase.RtsOptions.RtsControlEnable;

                WinBase.SetCommState(this._handle, ref DCB);

                // A background thread does not keep the process alive, and its raised priority
                // favours prompt handling of received characters.
                _ReadThread = new Thread(ReceivedThread) { IsBackground = true, Priority = ThreadPriority.AboveNormal, Name = "SerialPortBuffer_ReadThread" };
                _ReadThread.Start();

                this._disabled = false;
            }
            return isSuccessful;
        }

        private void Stop()
        {
            try
            {
                // The read thread checks this flag at the top of each loop, so it stops after its
                // current wait returns.
                this._disabled = true;
                if (this._handle != null)
                {
                    this._handle.Close();
                    this._handle = null;
                }
            }
            catch (IOException) { } // probably detached and can't close
        }

        /// <summary>
        /// Throws on null, and IOException when the write fails. Task.Delay(0) returns a completed
        /// task, so the whole method runs synchronously.
        /// </summary>
        public async Task WriteAsync(byte[] data)
        {
            if (data == null) { throw new ArgumentNullException(nameof(data)); }

            // The kernel uses the array and overlap until the write ends, so the array is pinned
            // and a pending write is waited for.
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                // The overlapped write signals this event when it finishes; the using disposes it
                // only after any pending write has been waited for.
                using var done = new ManualResetEvent(false);
                NativeOverlapped overlap = new NativeOverlapped { EventHandle = done.SafeWaitHandle.DangerousGetHandle() };
                // ERROR_IO_PENDING counts as success only when GetOverlappedResult, waiting with
                // true, then reports completion. Any other error, or a failed wait, throws with
                // the current last error.
                if (!Kernel32.WriteFile(this._handle!, data, (UInt32)data.Length, out UInt32 numberOfBytesWritten, ref overlap))
                {
                    var errorCode = Marshal.GetLastWin32Error();
                    if (errorCode != Kernel32.ErrorIoPending || !Kernel32.GetOverlappedResult(this._handle!, ref overlap, out numberOfBytesWritten, true))
                    {
                        throw new IOException("Write to " + this._port + " failed with error " + Marshal.GetLastWin32Error() + ".");
                    }
                }
            }
            finally
            {
                // Runs on both success and throw, so the array is never left pinned.
                pin.Free();
            }
            await Task.Delay(0);
        }

        private static SafeFileHandle OpenPortForReadWrite(string DevicePath)
        {
            // Throws only on a null path; an empty or unknown path returns an invalid handle,
            // which Open then checks.
            if (DevicePath == null) { throw new ArgumentNullException(nameof(DevicePath)); }

            return Kernel32.CreateFile(DevicePath, Kernel32.GenericRead | Kernel32.GenericWrite, 0, IntPtr.Zero, Kernel32.OpenExisting, Kernel32.FileFlagOverlapped, IntPtr.Zero);
        }


        /// <summary>
        /// Runs until _disabled is set or a comm call fails. On a failure it sets _disabled, posts
        /// one ComErrorResp and exits. The event and overlap are made once and reused for every
        /// WaitCommEvent on this thread.
        /// </summary>
        private void ReceivedThread()
        {
            byte[] buffer;

            AutoResetEvent hEvent = new AutoResetEvent(false);
            var overlap = new NativeOverlapped
            {
                EventHandle = hEvent.SafeWaitHandle.DangerousGetHandle(),
            };
            var errorCode = 0;

            // Picks up bytes that arrived before the first event mask was set.
            buffer = ReadData();
            if (buffer.Length > 0)
            {
                // The channel is unbounded, so this write completes at once and the task is not
                // awaited.
                _dataChannel.Writer.WriteAsync(buffer);
            }

            while (!this._disabled)
            {
                // The mask is set again on each pass, limiting waits to received-character events.
                if (!Kernel32_Comms.SetCommMask(this._handle, Kernel32_Comms.CommMaskOptions.EV_RxChar))
                {
                    errorCode = Marshal.GetLastWin32Error();
                }
                else
                {
                    if (!Kernel32_Comms.WaitCommEvent(this._handle, out var dwEventMask, ref overlap))
                    {
                        errorCode = Marshal.GetLastWin32Error();

                        if (errorCode == Kernel32.ErrorIoPending) // ERROR_IO_PENDING
                        {
                            errorCode = 0;
                            // A pending wait counts as success, and this thread blocks until the
                            // event is signalled.
                            hEvent.WaitOne();
                        }
                    }

                    // Reads only when the wait succeeded and the reported mask has the
                    // received-character flag.
                    if (errorCode == 0 && dwEventMask.HasFlag(Kernel32_Comms.CommMaskOptions.EV_RxChar))
                    {
                        buffer = ReadData();

                        if (buffer.Length > 0)
                        {
                            _dataChannel.Writer.WriteAsync(buffer);
                        }
                    }
                }

                // Covers a failed SetCommMask and a WaitCommEvent error other than pending.
                if (errorCode != 0) {
                    _disabled = true;
                    _responseChannel.Writer.TryWrite(new ComErrorResp());
                    break;
                }
            }
        }

        /// <summary>
        /// Returns all bytes gathered from repeated one-byte overlapped reads, ending when a read
        /// returns 0 bytes or goes pending. For example, three waiting bytes give three 1-byte
        /// reads. The next read returns 0, or goes pending and is cancelled, and a 3-byte array is
        /// returned. A null or invalid handle, or a non-pending error, gives an empty array.
        /// </summary>
        private byte[] ReadData()
        {
            // 200 is only the starting capacity; the stream grows if more bytes arrive.
            MemoryStream ms = new(200);
            // Pinned, as a pending read fills it after ReadFile returns.
            byte[] buffer = GC.AllocateArray<byte>(1, true);

            UInt32 numberOfBytesRead;
            using var done = new ManualResetEvent(false);
            NativeOverlapped overlap = new NativeOverlapped { EventHandle = done.SafeWaitHandle.DangerousGetHandle() };
            if (this._handle != null && !this._handle.IsInvalid)
            {
                do
                {
                    bool opSuccessful = Kernel32.ReadFile(this._handle, buffer, (UInt32)buffer.Length, out numberOfBytesRead, ref overlap);
                    if (opSuccessful == false)
                    {
                        // A read that goes pending is cancelled and the bytes gathered so far are
                        // kept, with the byte the read still got if one came before the cancel.
                        // Any other failure discards them and returns an empty array.
                        if (Marshal.GetLastWin32Error() == Kernel32.ErrorIoPending)
                        {
                            Kernel32.CancelIo(this._handle);
                            if (Kernel32.GetOverlappedResult(this._handle, ref overlap, out numberOfBytesRead, true) && numberOfBytesRead > 0)
                            {
                                ms.Write(buffer, 0, (int)numberOfBytesRead);
                            }
                            break;
                        }
                        // Replacing the stream drops bytes already gathered, so the caller gets an
                        // empty array.
                        ms = new(200);
                        break;
                    }
                    else
                    {
                        if (numberOfBytesRead > 0)
                        {
                            ms.Write(buffer, 0, (int)numberOfBytesRead);
                        }
                    }
                }
                while (numberOfBytesRead > 0);
            }

            return ms.ToArray();
        }
    }
}
