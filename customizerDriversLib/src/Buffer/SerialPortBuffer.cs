/*
 * Bridges a serial port to two published observables. Bytes read from the port flow through one
 * unbounded channel into the raw-data stream. Connection events and read failures flow through a
 * second channel into the connection stream. ConnectionUpdate drives the port, and _serialPort is
 * the shared state that Open and Close swap under _lock and that the read loop checks to learn
 * whether its port is still current.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Channels;
using System.Threading.Tasks;
using customizerDriversLib.Entry;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Connections;
using customizerDriversLib.Protocol.Responses.Errors;

namespace customizerDriversLib.Buffer
{
    /// <summary>
    /// Serial port buffer on System.IO.Ports, 8N1 with DTR and RTS on. The port is opened on
    /// Attached and closed on Detached; Terminate closes it and completes both observables.
    /// Messages posted before Connect are held until then.
    /// </summary>
    public class SerialPortBuffer : IBuffer
    {
        private readonly string _port;
        private readonly int _baudRate;
        private readonly DeviceConfig _config;

        /// <summary>
        /// Unbounded, so ConnectionUpdate and the read loop never wait; items stay queued until
        /// Connect starts draining.
        /// </summary>
        private readonly Channel<IResponse> _responseChannel;
        private readonly Channel<byte[]> _dataChannel;
        /// <summary>
        /// Published: each observable runs one reader loop over its channel, shared by all
        /// subscribers.
        /// </summary>
        private readonly IConnectableObservable<byte[]> _rawDataObs;
        private readonly IConnectableObservable<IResponse> _commsInfoObs;
        private readonly object _lock = new object();
        private SerialPort _serialPort;

        public SerialPortBuffer(string port, int baudRate, DeviceConfig config)
        {
            _port = port;
            _baudRate = baudRate;
            _config = config;
            _responseChannel = Channel.CreateUnbounded<IResponse>();
            _dataChannel = Channel.CreateUnbounded<byte[]>();
            _rawDataObs = FromChannel(_dataChannel.Reader);
            _commsInfoObs = FromChannel(_responseChannel.Reader);
        }

        public (IConnectableObservable<byte[]> rawBuffer, IConnectableObservable<IResponse> connectionObservable) GetConnections()
        {
            return (_rawDataObs, _commsInfoObs);
        }

        public void Connect()
        {
            // Starts both drain loops; subscribe through GetConnections first, because items
            // passed on earlier are not replayed.
            _rawDataObs.Connect();
            _commsInfoObs.Connect();
        }

        public void ConnectionUpdate(IConnectionResp resp)
        {
            if (resp.ConnectionStatus == ConnectionStatusType.AttachedNew || resp.ConnectionStatus == ConnectionStatusType.Attached)
            {
                // Posted before Open, so the event is queued even if opening then fails, which
                // only logs.
                _responseChannel.Writer.TryWrite(resp);
                Open();
            }
            else if (resp.ConnectionStatus == ConnectionStatusType.Detached)
            {
                // Closed before Detached is posted, so reads from this port stop first.
                Close();
                _responseChannel.Writer.TryWrite(resp);
            }
            else if (resp.ConnectionStatus == ConnectionStatusType.Terminate)
            {
                Close();
                _responseChannel.Writer.TryWrite(resp);
                // Completing the writers lets each drain loop empty its channel and then call
                // OnCompleted; later TryWrite calls return false and drop their items.
                _responseChannel.Writer.TryComplete();
                _dataChannel.Writer.TryComplete();
            }
        }

        /// <summary>
        /// IO errors, and a write while the port is closed, are logged and not thrown.
        /// </summary>
        public async Task WriteAsync(byte[] data)
        {
            try
            {
                // Reads the field once, so the null check and the write use the same port even if
                // Close runs meanwhile.
                var port = _serialPort ?? throw new IOException("The port is closed.");
                await port.BaseStream.WriteAsync(data, 0, data.Length);
                await port.BaseStream.FlushAsync();
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is TimeoutException || e is ObjectDisposedException)
            {
                Console.WriteLine("Exception on " + _port + ": " + e.Message);
            }
        }

        /// <summary>
        /// A port that cannot be opened leaves the buffer closed.
        /// </summary>
        private void Open()
        {
            lock (_lock)
            {
                // The port is already open, so a repeated attach does nothing and only one read
                // loop runs per port.
                if (_serialPort != null)
                {
                    return;
                }

                SerialPort port = null;
                try
                {
                    port = new SerialPort(_port, _baudRate, Parity.None, 8, StopBits.One) { WriteTimeout = _config.WriteTimeout, DtrEnable = true, RtsEnable = true };
                    port.Open();
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is InvalidOperationException)
                {
                    Console.WriteLine("Cannot open " + _port + ": " + e.Message);
                    // port is still null if the constructor itself threw, hence the
                    // null-conditional Dispose.
                    port?.Dispose();
                    return;
                }

                // The field is set under the lock before the loop starts, so the loop's
                // ReferenceEquals check sees its own port as current; the loop task is not
                // awaited.
                _serialPort = port;
                _ = Task.Run(() => ReadLoop(port));
            }
        }

        private void Close()
        {
            lock (_lock)
            {
                var port = _serialPort;
                // The field is cleared before Dispose, so the read loop that fails from the
                // dispose finds its port no longer current and posts no error.
                _serialPort = null;
                try
                {
                    port?.Dispose();
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Passes each chunk read on. A failure of the open port closes it and posts ComErrorResp.
        /// </summary>
        private async Task ReadLoop(SerialPort port)
        {
            var buffer = new byte[256];
            try
            {
                int count;
                // A read of 0 bytes ends the loop the same way a caught exception does.
                while ((count = await port.BaseStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    // Copies the bytes into a new array, because the next read reuses buffer.
                    _dataChannel.Writer.TryWrite(buffer.AsSpan(0, count).ToArray());
                }
            }
            catch (Exception e) when (e is IOException || e is OperationCanceledException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }

            // Only the loop of the still-current port reports a failure; after Close or a newer
            // Open the field holds another value and nothing is posted.
            if (ReferenceEquals(port, _serialPort))
            {
                Close();
                _responseChannel.Writer.TryWrite(new ComErrorResp());
            }
        }

        private static IConnectableObservable<T> FromChannel<T>(ChannelReader<T> reader)
        {
            return Observable.Create<T>(async (subject, token) =>
            {
                // Returns false once the writer is completed and the channel is empty; disposing
                // the connection cancels token, which also ends the loop.
                while (await reader.WaitToReadAsync(token))
                {
                    // Passes on every item already queued before waiting again.
                    while (reader.TryRead(out var item))
                    {
                        subject.OnNext(item);
                    }
                }

                // In this class the writers are completed only on Terminate.
                subject.OnCompleted();
            }).Publish();
        }
    }
}
