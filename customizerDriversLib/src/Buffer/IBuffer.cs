using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Connections;

namespace customizerDriversLib.Buffer
{
    /// <summary>
    /// Call GetConnections to wire subscribers, then Connect to start producing. ConnectionUpdate
    /// opens and closes the port. In the shown implementations, Terminate completes both
    /// observables.
    /// </summary>
    public interface IBuffer
    {
        /// <summary>
        /// Gets observables that are used to create path in processing pipline
        /// </summary>
        /// <returns>(data buffer observable, device state observable)</returns>
        (IConnectableObservable<byte[]> rawBuffer, IConnectableObservable<IResponse> connectionObservable) GetConnections();

        /// <summary>
        /// Starts the observables.
        /// </summary>
        void Connect();

        /// <summary>
        /// Update device state.
        /// </summary>
        /// <param name="resp">Device state message</param>
        void ConnectionUpdate(IConnectionResp resp);

        /// <summary>
        /// Send a packet to the available device
        /// </summary>
        /// <param name="data">Data to send</param>
        Task WriteAsync(byte[] data);
    }
}
