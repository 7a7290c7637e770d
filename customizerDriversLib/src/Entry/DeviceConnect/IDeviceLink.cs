using customizerDriversLib.Entry.Commands;
using customizerDriversLib.Protocol.Responses;
using System.Threading.Tasks;

namespace customizerDriversLib.Entry.DeviceConnect
{
    /// <summary>
    /// Contract for communicating with the device.
    /// </summary>
    public interface IDeviceLink
    {
        /// <summary>
        /// The unique identifier of the device.
        /// </summary>
        int Id { get; }
        /// <summary>
        /// Access level in app which is set internally. Managed by context
        /// </summary>
        int? AccessLevel { get; }

        /// <summary>
        /// Execute command that is tagged with the device. Can send a null command and responses that come without a command tag will be discarded.
        /// </summary>
        /// <param name="command">The command with a tag. This will be used to send the command response back directly.</param>
        /// <returns>Command response when it is ready</returns>
        Task<IResponse> ExecuteCommand(ICmd command);

        /// <summary>
        /// Execute command that is tagged with the device and can be cancelled. Can send a null command and responses that come without a command tag will be discarded.
        /// </summary>
        /// <param name="command">The command with a tag. This will be used to send the command response back directly.</param>
        /// <param name="cancelToken">A potential cancel token to terminate the command early. May seed cancel on a a Task.Delay to limit wait times for a result.</param>
        /// <returns>Command response when it is ready</returns>
        Task<IResponse> ExecuteCommand(ICmd command, System.Threading.CancellationToken cancelToken);
    }
}
