/*
 * Exercises DeviceFactory against simulated units, which functions exported by the loaded ftd2xx
 * library add, remove and make fail. The test class is also the subscriber that receives the
 * factory's callbacks. Those callbacks fill thread-safe collections keyed by request or device id,
 * and the helpers spin on these collections for up to Wait. A typical test plugs a unit, starts
 * the factory, waits for Ready, sends DataRequests and waits for their results. Dispose stops the
 * factory and removes every unit the test plugged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using RapidCoreDriver.Device;
using RapidCoreDriver.Device_Factory;
using RapidCoreDriver.Main.Entry_Point;
using RapidCoreDriverLib.Main;
using Xunit;
using ZenteVel.Memory;
using State = RapidCoreDriver.Device.sDeviceInfo.DeviceStateEnum;

namespace Program.Tests
{
    /// <summary>
    /// The GSC400 driver through its DeviceFactory, as the device layer uses it, over the D2XX
    /// stand-in in stubs/Ftd2xx (its units' identity block: hardware 2.05, firmware 3.01
    /// revision 4, serial 1212079). Calls to the factory's arrival and removal handler stand for
    /// Windows' notices. The class is the factory's subscriber.
    /// </summary>
    public class RapidCoreDriverTests : IDeviceHasUpdate, IDisposable
    {
        /// <summary>
        /// The upper bound for every spin wait, so a driver that hangs fails the test instead of
        /// blocking it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        private readonly DeviceFactory _factory;
        /// <summary>
        /// Serials this test added; Dispose removes them so no unit carries over into the next
        /// test.
        /// </summary>
        private readonly List<string> _serials = new List<string>();
        private readonly ConcurrentDictionary<int, MessageUpdateType> _results = new ConcurrentDictionary<int, MessageUpdateType>();
        private readonly ConcurrentDictionary<int, int> _progress = new ConcurrentDictionary<int, int>();
        /// <summary>
        /// Each device notice together with the state read at that moment; the state is null when
        /// the device is already gone.
        /// </summary>
        private readonly ConcurrentQueue<(int Id, DevEvtStatus Status, State? State)> _events = new ConcurrentQueue<(int, DevEvtStatus, State?)>();

        [DllImport("ftd2xx")]
        private static extern void simAddUnit(string serial);

        [DllImport("ftd2xx")]
        private static extern void simRemoveUnit(string serial);

        [DllImport("ftd2xx")]
        private static extern void simFailNextTransfer(string serial);

        [DllImport("ftd2xx")]
        private static extern int simRefusals(string serial);

        public RapidCoreDriverTests()
        {
            // The factory reports to this instance through IDeviceHasUpdate.
            _factory = new DeviceFactory(this);
        }

        public void Dispose()
        {
            // Stops the factory and then removes each unit this test added; xUnit calls this even
            // after a failed test.
            _factory.Stop();
            _serials.ForEach(simRemoveUnit);
        }

        [Fact]
        public void PresentUnitIsFoundAndReadsItsIdentity()
        {
            // The unit is present before Start.
            int id = StartWith("GSC-P1");

            var info = _factory.GetDeviceInfo(id);
            // The firmware version prints as major, minor and revision with two digits each:
            // 3.01.04.
            Assert.Equal(("2.05", "3.01.04", "1212079"), (info.DeviceHardwareVersion, info.DeviceFirmwareVersion.ToString(), info.DeviceSerialNumber));
        }

        [Fact]
        public void WriteIsVerifiedAndReadBack_RefusedReadIsRetriedAndEndsInError_ResetIsAnswered()
        {
            int id = StartWith("GSC-M1");
            byte[] first = { 1, 2, 3, 4 }, second = { 0xA5, 0x5A };

            // Two segments in one write request, at 0x100 and at 0x3000.
            var write = Request(id, RequestTypeEnum.WriteMem, new DataSegment(0x100, 4, first), new DataSegment(0x3000, 2, second));
            Assert.Equal(MessageUpdateType.OK, Send(write));
            // The last progress reported for the write is 100.
            Assert.Equal(100, _progress[write.GetId]);
            // Empty segments whose Bytes the read fills in.
            DataSegment[] back = { new DataSegment(0x100, 4), new DataSegment(0x3000, 2) };
            Assert.Equal(MessageUpdateType.OK, Send(Request(id, RequestTypeEnum.ReadMem, back)));
            Assert.Equal(first, back[0].Bytes);
            Assert.Equal(second, back[1].Bytes);

            // 0x20 bytes from 0x3FF0 run up to 0x4010; the unit refuses this read, the driver
            // tries three times in all and then reports Error.
            Assert.Equal(MessageUpdateType.Error, Send(Request(id, RequestTypeEnum.ReadMem, new DataSegment(0x3FF0, 0x20))));
            Assert.Equal(3, simRefusals("GSC-M1"));
            // After the failed read, Reset is answered OK and leaves the unit Ready.
            Assert.Equal(MessageUpdateType.OK, Send(Request(id, RequestTypeEnum.Reset)));
            Assert.Equal(State.Ready, _factory.GetDeviceInfo(id).DeviceState);
            // SendMsg refuses a request for an unknown device id and returns false.
            Assert.False(_factory.SendMsg(Request(id + 100, RequestTypeEnum.Reset), CancellationToken.None));
        }

        [Fact]
        public void IoErrorReconnects_RemovedUnitFailsToOpenUntilAddedAgain()
        {
            int id = StartWith("GSC-R1");

            // Notices seen so far are skipped, so only those caused by the failure are checked.
            int seen = States(id).Count;
            // The next transfer fails; the driver passes through FileOpenFail back to Ready and
            // still answers the read with OK.
            simFailNextTransfer("GSC-R1");
            Assert.Equal(MessageUpdateType.OK, Send(Request(id, RequestTypeEnum.ReadMem, new DataSegment(0, 4))));
            Assert.Equal(new State?[] { State.FileOpenFail, State.Ready }, States(id).Skip(seen).Take(2));

            simRemoveUnit("GSC-R1");
            var pending = Request(id, RequestTypeEnum.ReadMem, new DataSegment(0, 4));
            // The request is accepted even though the unit is gone, and it waits while the driver
            // retries the open.
            Assert.True(_factory.SendMsg(pending, CancellationToken.None));
            Assert.True(SpinWait.SpinUntil(() => _factory.GetDeviceInfo(id).DeviceState == State.FileOpenFail, Wait));
            // Past one 2000 ms retry of the open.
            Thread.Sleep(2500);
            // The open still fails after a retry, and the request has no result yet.
            Assert.Equal(State.FileOpenFail, _factory.GetDeviceInfo(id).DeviceState);
            Assert.False(_results.ContainsKey(pending.GetId));

            simAddUnit("GSC-R1");
            // Once the unit is back, the same pending request completes with OK.
            Assert.Equal(MessageUpdateType.OK, Await(pending));
            Assert.Equal(State.Ready, _factory.GetDeviceInfo(id).DeviceState);
        }

        [Fact]
        public void UnitArrivingLaterIsAdded_ItsRemovalRemovesIt()
        {
            _factory.Start();
            // The unit is added after Start, so the factory sees it only through the arrival
            // notice below.
            Plug("GSC-L1");

            // Plays the part of the Windows arrival notice, with the unit's device path.
            _factory.OnDeviceDetect(true, PathOf("GSC-L1"));
            int id = ReportedId("GSC-L1");
            Assert.True(SpinWait.SpinUntil(() => _factory.GetDeviceInfo(id).DeviceState == State.Ready, Wait));
            Assert.Contains(_events, e => e.Id == id && e.Status == DevEvtStatus.Added);

            simRemoveUnit("GSC-L1");
            _factory.OnDeviceDetect(false, PathOf("GSC-L1"));
            // After the removal notice the factory no longer knows the device.
            Assert.Null(_factory.GetDeviceInfo(id));
            Assert.Contains(_events, e => e.Id == id && e.Status == DevEvtStatus.Removed);
        }

        void IDeviceHasUpdate.MessageUpdate(int DeviceId, DataRequest Request, MessageUpdateType UpdateType)
        {
            // Holds the last result for each request id.
            _results[Request.GetId] = UpdateType;
        }

        void IDeviceHasUpdate.ProgressUpdate(int DeviceId, DataRequest Request, int Progress)
        {
            _progress[Request.GetId] = Progress;
        }

        void IDeviceHasUpdate.DeviceInfoUpdate(int DeviceId, DevEvtStatus Status)
        {
            // The state is read during the callback, and is null for a device the factory no
            // longer has.
            _events.Enqueue((DeviceId, Status, _factory.GetDeviceInfo(DeviceId)?.DeviceState));
        }

        private static string PathOf(string serial)
        {
            // Builds a device interface path with USB vendor id 0403, product id 6001 and the
            // serial as the instance; ReportedId matches it against DevicePath.
            return @"\\?\USB#VID_0403&PID_6001#" + serial + "#{219d0508-57a8-4ff5-97a1-bd86587c6c7e}";
        }

        private void Plug(string serial)
        {
            // Recorded so that Dispose removes the unit.
            _serials.Add(serial);
            simAddUnit(serial);
        }

        /// <summary>The unit is present at Start; returns its device id once it is Ready.</summary>
        private int StartWith(string serial)
        {
            Plug(serial);
            // Start finds the unit that is already present.
            _factory.Start();
            int id = ReportedId(serial);
            Assert.True(SpinWait.SpinUntil(() => _factory.GetDeviceInfo(id).DeviceState == State.Ready, Wait));
            return id;
        }

        /// <summary>The id the factory reports the unit under.</summary>
        private int ReportedId(string serial)
        {
            // Notices from other or removed devices give no path match, and 0 means the unit has
            // not been reported yet.
            Func<int> added = () => _events.Where(e => _factory.GetDeviceInfo(e.Id)?.DevicePath == PathOf(serial)).Select(e => e.Id).FirstOrDefault();
            Assert.True(SpinWait.SpinUntil(() => added() != 0, Wait));
            return added();
        }

        private List<State?> States(int id)
        {
            // States in the order the notices arrived.
            return _events.Where(e => e.Id == id).Select(e => e.State).ToList();
        }

        private static DataRequest Request(int device, RequestTypeEnum type, params DataSegment[] segments)
        {
            var request = new DataRequest { Type = type, Device = device };
            // Requests without segments, such as Reset, leave Data unset.
            if (segments.Length > 0)
            {
                request.Data = new Mem();
                request.Data.AddRange(segments);
            }
            return request;
        }

        private MessageUpdateType Send(DataRequest request)
        {
            // SendMsg returns false when the factory refuses the request.
            Assert.True(_factory.SendMsg(request, CancellationToken.None));
            return Await(request);
        }

        private MessageUpdateType Await(DataRequest request)
        {
            // Results arrive on the factory's threads, so this spins until one is stored.
            Assert.True(SpinWait.SpinUntil(() => _results.ContainsKey(request.GetId), Wait));
            return _results[request.GetId];
        }
    }
}
