namespace customizerDriversLib.Security
{
    using System;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;
    using System.Threading.Tasks;
    using Entry.Commands;
    using Entry.DeviceConnect;
    using Entry.Metadata;
    using Protocol.Responses;
    using Protocol.Responses.Connections;
    using Protocol.Responses.Errors;
    using Protocol.Responses.Errors.DeviceErrs;
    using Responses;
    using Tasks;

    /// <summary>
    /// Elevated access to one device: asks for a seed, answers the challenge with the key of the
    /// device's algorithm and holds the granted token for the commands, until the connection
    /// changes or a new access ends it on the device.
    /// </summary>
    public class DeviceAccess : ISecurityAccess
    {
        private readonly IKeyAlgorithm _algorithm;

        private readonly IScheduler _scheduler;

        private volatile string _serialNumber;

        private volatile byte[] _token;

        public DeviceAccess(IObservable<IResponse> responses, IObservable<IDeviceInfo> deviceInfo, IKeyAlgorithm algorithm, IScheduler scheduler)
        {
            this._algorithm = algorithm;
            this._scheduler = scheduler;
            // The device info is replayed, so the latest serial number arrives at once.
            deviceInfo.Subscribe(info => this._serialNumber = info.SerialNumber.Value);
            // Attach, detach and termination end the access; heartbeat and identity replies are
            // informational and keep it.
            responses.OfType<IConnectionResp>()
                .Where(r => r.ConnectionStatus != ConnectionStatusType.Informational)
                .Subscribe(r => this._token = null);
        }

        public bool GetAuthentication(out ISecurityToken auth)
        {
            var token = this._token;
            auth = token == null ? new NoSecurityToken() : new HeldToken(token);
            return token != null;
        }

        /// <summary>
        /// Runs once on Start and yields the challenge reply when access is granted, else the
        /// failing reply.
        /// </summary>
        public IDeviceTask AccessTask(int password, int? accessLevel, IProgress<DeviceTaskProgress> progress, IDeviceLink link, CancellationToken cancel)
        {
            return new AccessDeviceTask(Observable
                .FromAsync(() => this.Access(password, accessLevel.Value, progress, link, cancel), this._scheduler)
                .PublishLast());
        }

        private async Task<IResponse> Access(int password, int level, IProgress<DeviceTaskProgress> progress, IDeviceLink link, CancellationToken cancel)
        {
            progress?.Report(DeviceTaskProgress.Started);
            if (cancel.IsCancellationRequested)
            {
                return new UserCanceledErrResp();
            }

            // A held token is given up on the device before new access is requested.
            var held = this._token;
            if (held is { Length: > 0 })
            {
                this._token = null;
                await link.ExecuteCommand(new EndElevatedAccessCmd(held), cancel);
            }

            var reply = await link.ExecuteCommand(new ElevateAccessRequestCmd(level), cancel);
            if (!(reply is ElevateAccessRequestResp request))
            {
                return Failure(reply, 0xD0);
            }

            // The algorithm may change the seed in place and reuse its key buffer, so both are
            // copied.
            var key = (byte[])this._algorithm.CalculateKey(level, password, (byte[])request.Data.Clone(), this._serialNumber).Clone();
            reply = await link.ExecuteCommand(new ElevateAccessChallengeCmd(level, key), cancel);
            if (!(reply is ElevateAccessChallengeResp challenge))
            {
                return Failure(reply, 0xD1);
            }

            this._token = challenge.Token;
            return challenge;
        }

        /// <summary>
        /// An error reply is passed on; anything else that ends the exchange without an error,
        /// such as the device going away, is a failed authentication.
        /// </summary>
        private static IResponse Failure(IResponse reply, int cmdId)
        {
            return reply != null && reply.Error != ResponseError.NoError
                ? reply
                : new AuthenticationErrorResp(cmdId, ResponseError.NotAuthenticated);
        }

        private class HeldToken : ISecurityToken
        {
            private readonly byte[] _token;

            public HeldToken(byte[] token)
            {
                this._token = token;
            }

            public bool IsRequired => true;

            public bool GetToken(out byte[] token)
            {
                token = this._token;
                return true;
            }
        }

        private class AccessDeviceTask : IDeviceTask
        {
            private readonly IConnectableObservable<IResponse> _obs;

            public AccessDeviceTask(IConnectableObservable<IResponse> obs)
            {
                this._obs = obs;
            }

            public IObservable<IResponse> GetObservable()
            {
                return this._obs;
            }

            public IObservable<IResponse> Start()
            {
                this._obs.Connect();
                return this._obs;
            }
        }
    }
}
