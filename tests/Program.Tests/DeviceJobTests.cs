/*
 * Runs each device job end to end against SimulatedDevice and checks the typed response or its
 * exact JSON text. The JSON comparisons depend on spacing, which differs between read and write
 * replies. Most tests build a Rig on the real default scheduler, so replies arrive in real time.
 * Tests that need a timeout or an unplug use a TestScheduler, whose virtual time Rig.Wait moves
 * forward in steps. Values such as item 1 = 42 and item 5 = 7 are whatever DeviceModel starts
 * with.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using customizerDriversLib.Entry;
using customizerDriversLib.Entry.Commands;
using customizerDriversLib.Entry.Commands.Ascii;
using customizerDriversLib.Entry.Commands.Cbor;
using customizerDriversLib.Entry.Commands.Cbor.Factory;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Protocol;
using customizerDriversLib.Protocol.Responses;
using customizerDriversLib.Protocol.Responses.Cbor.Factory;
using customizerDriversLib.Protocol.Responses.Cbor.Headers;
using customizerDriversLib.Protocol.Responses.Connections;
using customizerDriversLib.Protocol.Responses.Errors;
using customizerDriversLib.Protocol.Responses.Errors.DeviceErrs;
using customizerDriversLib.Responses;
using customizerDriversLib.Tasks;
using DeviceSimulator;
using Microsoft.Reactive.Testing;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The device jobs, each through Entry.Device joined to the simulated device as
    /// DriverMain.DeviceUpdate joins a serial port's buffer.
    /// </summary>
    public class DeviceJobTests
    {
        /// <summary>
        /// Level and Code are passed as the access level and code for jobs that need elevated
        /// access. The refusal test swaps in 9999 as a wrong code.
        /// </summary>
        private const int Level = 3;
        private const int Code = 1234;
        /// <summary>
        /// Writes item 5 = 500, which the device accepts only under elevated access. A refused
        /// write leaves it at 7.
        /// </summary>
        private const string ProtectedWrite = "{\"data\":[{\"id\":5,\"v\":500}]}";

        [Fact]
        public void Identify_ThenEnterCborMode()
        {
            var rig = new Rig();
            Assert.IsType<IdnAsciiResp>(rig.Run(new IdnAsciiCmd()));
            var app = rig.Device.GetMetadata().GetMetadata<IAppMetadata>(null);
            Assert.Equal(("SimMaker", 12, 34, "123456", "1.2.3", new Version(1, 0)),
                (app.AppManufacturer.Value, app.AppPlatform, app.AppProduct, app.AppSerial.Value, app.AppFirmwareVersion.Value, app.AppUsbProtVersion.Value));
            var info = rig.Device.GetDeviceInfo();
            Assert.Equal((7, "123456", new Version(1, 0)), (info.DeviceId, info.SerialNumber.Value, info.UsbVersion.Value));
            Assert.IsType<EnterCborModeResp>(rig.Run(new EnterCborAsciiCmd()));
        }

        [Fact]
        public void ReadItems_AlsoFromJson()
        {
            var rig = new Rig();
            // Each item type reads back in its own JSON form: an integer, a float, a string, and
            // bytes as a lowercase hex string.
            Assert.Equal("{\"error\":0,\"cmd\":0,\"data\":[{\"id\":1,\"data\":42},{\"id\":2,\"data\":1.5},{\"id\":3,\"data\":\"abc\"},{\"id\":4,\"data\":\"0102\"}]}",
                rig.Run(new ReadCmd("{\"ids\":[1,2,3,4]}")).Result);
            Assert.Equal("{\"error\":0,\"cmd\":0,\"data\":[{\"id\":1,\"data\":42}]}",
                rig.Run(CmdFactory.FromJson("{\"cmd\":0,\"ids\":[1]}")).Result);
        }

        [Fact]
        public void WriteItems_ThenReadThemBack()
        {
            var rig = new Rig();
            // The write reply has spaces after its colons, unlike the compact read replies, so the
            // expected text must match it exactly.
            Assert.Equal("{\"error\": 0, \"cmd\": 16}",
                rig.Run(new WriteCmd("{\"data\":[{\"id\":1,\"v\":77},{\"id\":2,\"v\":-2.5},{\"id\":3,\"v\":\"xyz\"},{\"id\":4,\"v\":[9,255]}]}")).Result);
            // The byte array [9,255] written above reads back as the hex string "09ff".
            Assert.Equal("{\"error\":0,\"cmd\":0,\"data\":[{\"id\":1,\"data\":77},{\"id\":2,\"data\":-2.5},{\"id\":3,\"data\":\"xyz\"},{\"id\":4,\"data\":\"09ff\"}]}",
                rig.Run(new ReadCmd("{\"ids\":[1,2,3,4]}")).Result);
        }

        [Fact]
        public void ReadItemProperties()
        {
            var rig = new Rig();
            Assert.Equal("{\"error\":0,\"cmd\":1,\"data\":[{\"id\":2,\"v\":2,\"n\":-10,\"x\":10,\"l\":0,\"p\":0,\"t\":0},{\"id\":5,\"v\":1,\"n\":0,\"x\":1000,\"l\":3,\"p\":0,\"t\":0}]}",
                rig.Run(new ReadDatabasePropertiesCmd("{\"ids\":[2,5]}")).Result);
        }

        [Fact]
        public void RawCborCommand()
        {
            var rig = new Rig();
            // {"cmd":0,"ids":[5]}
            Assert.Equal("{\"error\":0,\"cmd\":0,\"data\":[{\"id\":5,\"data\":7}]}",
                rig.Run(new GenericCborCmd(0, "a263636d6400636964738105")).Result);
        }

        [Fact]
        public void ReadTheThreeHeaders()
        {
            var rig = new Rig();
            var app = Assert.IsType<AppHeaderResp>(rig.Run(new ReadAppHeaderCmd()));
            var boot = Assert.IsType<NormalBootloaderHeaderResp>(rig.Run(new ReadNormalBootloaderCmd()));
            var recovery = Assert.IsType<RecoveryBootloaderHeaderResp>(rig.Run(new ReadRecoveryBootloaderCmd()));
            Assert.Equal(("1.2.3", "1.0.4", "1.0.1"), (app.FirmwareVersion, boot.FirmwareVersion, recovery.FirmwareVersion));
            Assert.Equal(("SimMaker", 12), (app.Manufacturer, app.PlatformId));
            var bootPage = boot.GetAllPages().Single(p => p.PType == typeof(IFwHeaderMetadata));
            Assert.Same(boot, boot.GetMetadata<IFwHeaderMetadata>(bootPage.Id));
        }

        [Fact]
        public void ElevatedAccess_ProtectedWrite_ThenEndOfAccess()
        {
            var rig = new Rig();
            Assert.IsType<WriteDatabaseResp>(rig.Run(new WriteCmd(ProtectedWrite), Level, Code));
            Assert.Equal("{\"error\":0,\"cmd\":0,\"data\":[{\"id\":5,\"data\":500}]}", rig.Run(new ReadCmd("{\"ids\":[5]}")).Result);
            // The security layer holds the token from the elevated write, and its bytes are needed
            // to end that access.
            Assert.True(rig.Device.Security.GetAuthentication(out var token));
            Assert.True(token.GetToken(out var bytes));
            Assert.IsType<EndElevatedAccessResp>(rig.Run(new EndElevatedAccessCmd(bytes)));
        }

        [Fact]
        public void EnterDfu_ThenTheSerialDeviceGoes()
        {
            var rig = new Rig();
            // The subscription is made before the job runs, because the simulator unplugs itself
            // 300 ms after a successful 0x98 reply and the event could otherwise be missed.
            var detached = rig.Device.EventObservable.FirstAsync(e => e.Event.ConnectionStatus == ConnectionStatusType.Detached).ToTask();
            Assert.IsType<EnterDfuResp>(rig.Run(new EnterDfuCmd(), Level, Code));
            rig.Wait(detached);
        }

        [Fact]
        public void ManufacturerInfo_WriteThenRead()
        {
            var rig = new Rig();
            Assert.IsType<WriteManufacturerInfoResp>(rig.Run(new WriteManufacturerInfoCmd("cfg2", "job7", "SN9", 56, 3), Level, Code));
            Assert.Equal("{\"error\":0,\"cmd\":4,\"pid\":56,\"brand\":3,\"config\":\"cfg2\",\"job\":\"job7\",\"sn\":\"SN9\"}",
                rig.Run(new ReadManufacturerInfoCmd()).Result);
        }

        [Fact]
        public void Clock_SetThenRead()
        {
            var rig = new Rig();
            Assert.IsType<WriteRtcTimeResp>(rig.Run(new WriteRtcTimeCmd(1_700_000_000, -5, 30)));
            var clock = Assert.IsType<ReadRtcTimeResp>(rig.Run(new ReadRtcTimeCmd()));
            // The device clock keeps running on real time between the set and the read, so up to 2
            // seconds of drift is allowed.
            Assert.InRange(clock.Time, 1_700_000_000, 1_700_000_002);
            Assert.Equal((-5, 30), (clock.Lhr, clock.Lmin));
        }

        [Fact]
        public void Unsecure()
        {
            var rig = new Rig();
            Assert.Equal("{\"error\": 0, \"cmd\": 151}", rig.Run(new UnsercureCmd()).Result);
        }

        [Fact]
        public void ProtectedWrite_WithWrongCodeOrWithoutAccess_IsRefused()
        {
            var rig = new Rig();
            var wrongCode = Assert.IsType<AccessDeviceErrorResp>(rig.Run(new WriteCmd(ProtectedWrite), Level, 9999));
            Assert.Equal(0xD1, wrongCode.CmdId);
            var noAccess = Assert.IsType<AccessDeviceErrorResp>(rig.Run(new WriteCmd(ProtectedWrite)));
            Assert.Equal(0x10, noAccess.CmdId);
            // After both refusals, item 5 still has its starting value.
            Assert.Equal("{\"error\":0,\"cmd\":0,\"data\":[{\"id\":5,\"data\":7}]}", rig.Run(new ReadCmd("{\"ids\":[5]}")).Result);
        }

        [Fact]
        public void UnknownItem_IsRefused()
        {
            var rig = new Rig();
            // A single unknown id, 99, fails the whole read, even though id 1 is valid.
            Assert.IsType<OutOfRangeDeviceErrorResp>(rig.Run(new ReadCmd("{\"ids\":[1,99]}")));
        }

        [Fact]
        public void SilentDevice_TimesOut()
        {
            // A virtual scheduler lets the reply timeout pass in Wait's 10 ms steps instead of in
            // real seconds. Silent is set only after the Rig is ready, so the identity line has
            // already been sent.
            var rig = new Rig(new TestScheduler());
            rig.Sim.Silent = true;
            Assert.IsType<TimeoutResp>(rig.Run(new ReadCmd("{\"ids\":[1]}")));
        }

        [Fact]
        public void CancelledCommand_BeforeOrWhileQueued()
        {
            var rig = new Rig();
            // A token that is already cancelled gives UserCanceledErrResp.
            Assert.IsType<UserCanceledErrResp>(rig.Run(new ReadCmd("{\"ids\":[1]}"), cancel: new CancellationToken(true)));
            using var cancel = new CancellationTokenSource();
            var first = rig.Device.ExecuteCommand(null, 0, new ReadCmd("{\"ids\":[1]}"), CancellationToken.None);
            // The second job queues behind the first. Cancelling it while it waits must not
            // disturb the first, which still gets its read reply.
            var queued = rig.Device.ExecuteCommand(null, 0, new ReadCmd("{\"ids\":[1]}"), cancel.Token);
            cancel.Cancel();
            Assert.IsType<ReadDatabaseResp>(rig.Wait(first));
            Assert.IsType<UserCanceledErrResp>(rig.Wait(queued));
        }

        [Fact]
        public Task QueuedTask_RunsAfterOneThatFails() => Task.Run(() =>
        {
            // On a pool thread there is no context, so the drain loop goes on inside the
            // scheduler's run and not later on another thread.
            var scheduler = new TestScheduler();
            var tasks = new DeviceTasks();
            // Responses never arrive, so the failing task cannot complete through a reply, and the
            // cancelled one must end through its token alone.
            DeviceTask Read(string json, bool cancelled) => new DeviceTask(new ReadCmd(json), null, null, Observable.Never<IResponse>(),
                new DeviceModeObservable(DeviceMode.CBOR), DeviceConfig.Default(), scheduler, () => true, new CancellationToken(cancelled));
            // "ids" is a string instead of an array; the test expects this task to fault.
            var failed = tasks.AddTask(Read("{\"ids\":\"1\"}", false), scheduler);
            var next = tasks.AddTask(Read("{\"ids\":[1]}", true), scheduler);
            // Start runs every scheduled action until the queue is empty, so both tasks must have
            // finished by the time it returns.
            scheduler.Start();
            Assert.True(failed.IsFaulted);
            Assert.True(next.IsCompleted, "the task after the failed one never ran");
            Assert.IsType<UserCanceledErrResp>(next.Result);
        });

        [Fact]
        public void CommsLost_AfterUnplug()
        {
            var rig = new Rig(new TestScheduler());
            var lost = rig.Device.EventObservable.FirstAsync(e => e.Event is CommsLostConnectionResp).ToTask();
            rig.Sim.Unplug();
            rig.Wait(lost);
            Assert.IsType<DeviceNotPresentErrorResp>(rig.Run(new ReadCmd("{\"ids\":[1]}")));
        }

        [Fact]
        public void CommandToAnUnknownDeviceId_DoesNotExist()
        {
            // No device has been added to this DriverMain, so id 99 cannot match one.
            using var driver = new DriverMain(DeviceConfig.Default());
            Assert.IsType<DeviceDoesNotExistErrorResp>(
                driver.ExecuteCommand(99, null, 0, new ReadCmd("{\"ids\":[1]}"), CancellationToken.None).Result);
        }

        /// <summary>
        /// One simulated device, plugged in and joined as DriverMain.DeviceUpdate does, connected
        /// 200 ms later, and ready once its identity line has given a USB version.
        /// </summary>
        private sealed class Rig
        {
            private readonly IScheduler _scheduler;

            public Rig(IScheduler scheduler = null)
            {
                // Without a scheduler, replies and timers run in real time.
                _scheduler = scheduler ?? Scheduler.Default;
                // Device id 7 comes back as DeviceId in the device info checked in the identify
                // test.
                Sim = new SimulatedDevice(7, _scheduler);
                // Starts in ASCII because a newly plugged simulator answers ASCII until DIAG:CBOR.
                var mode = new DeviceModeObservable(DeviceMode.ASCII);
                var responses = new CBorProt(mode.Modes, _scheduler).Start(Sim);
                Device = new Device(Sim, responses, mode, DeviceConfig.Default(), _scheduler);
                // Subscribed before Plug so the first event that carries a USB version is not
                // missed.
                var ready = Device.EventObservable.FirstAsync(e => e.Info.UsbVersion.HasValue).ToTask();
                Sim.Plug();
                // Plug writes its event and identity line before Connect. The simulator's
                // unbounded channels hold them until Connect, so this delay checks that nothing is
                // lost.
                Observable.Timer(TimeSpan.FromMilliseconds(200), _scheduler).Subscribe(_ => Sim.Connect());
                Wait(ready);
            }

            public SimulatedDevice Sim { get; }

            public Device Device { get; }

            public IResponse Run(ICmd command, int? level = null, int code = 0, CancellationToken cancel = default)
            {
                // The command runs through Device.ExecuteCommand with the given access level, code
                // and token.
                return Wait(Device.ExecuteCommand(level, code, command, cancel));
            }

            /// <summary>
            /// On a TestScheduler, moves virtual time on in 10 ms steps until the task ends.
            /// </summary>
            public T Wait<T>(Task<T> task)
            {
                // Gives up after 10,000 rounds: about 100 seconds of virtual time on a
                // TestScheduler, or at least 10 seconds of sleeping on the real scheduler.
                for (var i = 0; i < 10_000 && !task.IsCompleted; i++)
                {
                    (_scheduler as TestScheduler)?.AdvanceBy(TimeSpan.FromMilliseconds(10).Ticks);
                    Thread.Sleep(1);
                }
                Assert.True(task.IsCompleted, "no answer in time");
                // If the task faulted, Result throws its AggregateException here.
                return task.Result;
            }
        }
    }
}
