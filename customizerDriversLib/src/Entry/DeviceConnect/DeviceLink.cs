/*
 * Binds one device id, an optional access level and a password to a DriverMain, so callers can run
 * commands without repeating those arguments. Both ExecuteCommand overloads forward to the driver;
 * the shorter one passes CancellationToken.None, so that call cannot be cancelled.
 */
using customizerDriversLib.Entry.Commands;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Connections;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Protocol.Responses.Errors.DeviceErrs;
using System.Threading;
using System.Threading.Tasks;

namespace customizerDriversLib.Entry.DeviceConnect
{
    public class DeviceLink : IDeviceLink
    {
        private readonly DriverMain _driver;
        private readonly int _deviceId;
        private readonly int? _accessLevel;
        /// <summary>
        /// Forwarded to the driver with each command and not exposed through any property.
        /// </summary>
        private readonly int _password;

        public DeviceLink(int deviceId, int? accessLevel, int password, DriverMain driver)
        {
            _deviceId = deviceId;
            _accessLevel = accessLevel;
            _password = password;
            _driver = driver;
        }

        public int Id => _deviceId;
        public int? AccessLevel => _accessLevel;

        public Task<IResponse> ExecuteCommand(ICmd command) =>
            ExecuteCommand(command, CancellationToken.None);

        public Task<IResponse> ExecuteCommand(ICmd command, CancellationToken cancelToken) =>
            _driver.ExecuteCommand(_deviceId, _accessLevel, _password, command, cancelToken);
    }
}
