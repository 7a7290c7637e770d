/*
 * Runs the device layer against simulated units held by the native ftd2xx library, which the three
 * sim* imports add, remove and count refused reads for. The constructor loads units, the unit
 * converter and the UI context, then publishes the package set. Each test plugs a unit by serial,
 * calls DeviceBuffer.Init and waits in Listed for the one entity. Dispose then terminates the
 * devices and unplugs every serial the test plugged. Single tasks are started through Start, which
 * posts Start to the shared UiThread and completes a TaskCompletionSource on the task's Finished
 * update. Task groups are posted there directly, and OnUi runs any other call on that thread and
 * blocks for its result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using PelvaVio.GUI.Manager;
using PelvaVio.Main;
using PelvaVio.Main.Entity;
using PelvaVio.Main.EventLog;
using PelvaVio.Main.Programmer;
using PelvaVio.Main.Tasks;
using PelvaVio.UiCore;
using PelvaVio.UiCore.ConfigMng;
using RapidCoreDriverLib.Main;
using Xunit;
using ZenteVel;
using ZenteVel.Culture;
using ZenteVel.Devices;
using ZenteVel.EventLog;
using ZenteVel.GeneralUtilities;
using ZenteVel.Memory;
using ZenteVel.Package.Manifest;
using ZenteVel.Tasks;
using ZenteVel.Units;

namespace Program.Tests
{
    /// <summary>
    /// The device layer (DeviceBuffer, DeviceEntity, DeviceCollection) and the device tasks over
    /// the D2XX stand-in's simulated units (USB 0403:6001; hardware 2.05, firmware 3.01.04, serial
    /// 1212079), with packages holding that device type and, for Ready, a configuration. The
    /// static device list and the stand-in's units are shared, so these tests run alone.
    /// </summary>
    [CollectionDefinition(nameof(DeviceLayerTests), DisableParallelization = true)]
    [Collection(nameof(DeviceLayerTests))]
    public class DeviceLayerTests : IDisposable
    {
        /// <summary>
        /// Device key that the DeviceManifestDef carries and the configuration's DeviceKeys names;
        /// every listed entity is expected to report it.
        /// </summary>
        private const string Key = "GSC400";
        /// <summary>
        /// One-setting configuration: Level is a writable two-byte value at memory address 256,
        /// with default 42 in kPa and range 0 to 1000. The tests read 42 back after writing
        /// defaults and expect live text of the form "Level: &lt;n&gt; kPa".
        /// </summary>
        private const string Config = @"
<Config Key='GSC_CFG' Version='1.0' Rank='1' MemMapKey='MM' DeviceKeys='GSC400'>
  <Groups><SettingGroupUiItem Key='Main'><SettingNumber Key='Level'/></SettingGroupUiItem></Groups>
  <SettingMenuHooks><Password Key='Password'/></SettingMenuHooks>
  <Key Key='Level'>
    <Displays><Display Index='0' CanStore='True' RWType='WRITEABLE' Format='0' EnabledDefaultValue='42' InternalUnits='kPa'><MmiEntry Min='0' Max='1000'/></Display></Displays>
    <MemoryMaps><MemoryMap Index='0'><Mem Address='256' NumOfBytes='2'/></MemoryMap></MemoryMaps>
  </Key>
</Config>";

        /// <summary>
        /// Upper bound for waits on tasks, groups, listings and live data, so a stuck step fails
        /// its assert instead of hanging the run.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Static, so every test instance posts to the same single thread.
        /// </summary>
        private static readonly UiThread Ui = new UiThread();
        // Held so the weak-reference buffer of ConfigSource keeps the configuration.
        private readonly ConfigSource _Config = new ConfigSource(XElement.Parse(Config));
        /// <summary>
        /// Serials this test plugged; Dispose removes each of them even when an assert failed
        /// partway through.
        /// </summary>
        private readonly List<string> _Serials = new List<string>();

        [DllImport("ftd2xx")]
        private static extern void simAddUnit(string serial);

        [DllImport("ftd2xx")]
        private static extern void simRemoveUnit(string serial);

        /// <summary>
        /// Count of reads the simulated unit has refused so far; the live-data test compares it
        /// before and after a wait.
        /// </summary>
        [DllImport("ftd2xx")]
        private static extern int simRefusals(string serial);

        /// <summary>
        /// Sets up units and the converter first, then runs UiContext.Init on the UI thread, then
        /// publishes packages with the configuration, so a test's DeviceBuffer.Init sees all three.
        /// </summary>
        public DeviceLayerTests()
        {
            Units units = new Units();
            units.Load();
            UnitConverter.Init(units);
            OnUi(() => { UiContext.Init(); return 0; });
            Packages(true);
        }

        public void Dispose()
        {
            // Devices are ended before their simulated units are removed.
            DeviceEntity.TerminateDevices();
            _Serials.ForEach(simRemoveUnit);
        }

        /// <summary>
        /// With the configuration in the packages, the unit lists as Ready with its identity and
        /// _Config as its source. Rebuilt without the configuration, it lists as NoConfig and
        /// counts as no ready device, until NoConfig is allowed in the selection.
        /// </summary>
        [Fact]
        public void PresentUnitIsListedReadyWithItsKeyAndIdentity_NoConfigWithoutAConfiguration()
        {
            Plug("GSC-E1");
            DeviceBuffer.Init();

            DeviceEntity entity = Listed();
            Assert.Equal((Key, 1212079, "3.01.04", "2.05"), (entity.DeviceIdent.Key, entity.SerialNumber, entity.FirmwareVersion, entity.HardwareVersion));
            // A fresh DeviceIdent built from key and serial is expected to find the listed entry.
            Assert.Equal(DeviceStatus.Ready, DeviceEntity.GetStatus(new DeviceIdent(Key, 1212079)));
            Assert.Same(_Config, DeviceEntity.GetDeviceEntityInformation(entity.DeviceIdent).ConfigSrc);

            // The list is cleared and the packages are republished without the configuration
            // before the buffer is rebuilt, so the same unit is read again under the new packages.
            DeviceEntity.TerminateDevices();
            Packages(false);
            DeviceBuffer.Init();
            entity = Listed();
            Assert.Equal(DeviceStatus.NoConfig, DeviceEntity.GetStatus(entity.DeviceIdent));
            Assert.Null(DeviceEntity.GetDeviceEntityInformation(entity.DeviceIdent).ConfigSrc);
            // Built on the UI thread and disposed at the end of the block; the filter admits only
            // entities of Key.
            using (DeviceCollection views = OnUi(() => new DeviceCollection(DeviceEntity.DeviceList, new DeviceCollectionFilter(Key))))
            {
                Assert.Equal(0, OnUi(views.GetNumOfReadyDevices));
                // Allowing NoConfig alongside Ready makes the NoConfig unit count in
                // GetReadyDevices.
                OnUi(() => views.DeviceSelAllowed = DeviceSelectionStates.Ready | DeviceSelectionStates.NoConfig);
                Assert.Equal(new[] { entity.DeviceIdent.DeviceId }, OnUi(() => views.GetReadyDevices().Select(d => d.DeviceId).ToArray()));
            }
        }

        [Fact]
        public void PasswordOffPasses_DefaultsImageWrittenInIsReadBackOut_RefusedReadFails_ResetIsSentOnlyToAListedUnit()
        {
            Plug("GSC-E2");
            DeviceBuffer.Init();
            DeviceIdent device = Listed().DeviceIdent;
            // The password task with a null password finishes on this unit.
            Assert.Equal(TaskResult.Finished, Run(new PasswordTask(device, null)));

            // Created first but run last: the group reads the configuration from the unit, fills
            // in defaults, then writes them in, and this task's own status is checked after the
            // group ends.
            ITask write = DeviceEntity.CreateTask(device, ITaskType.In, null);
            TaskGroup group = new TaskGroup(null);
            group.AddTask(DeviceEntity.CreateReadTask(device, _Config.ConfigInfo), null);
            group.AddTask(ConfigUiHost.CreateDefaultTask("GSC_CFG"), null);
            group.AddTask(write, null);
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            // TrySetResult does not throw if Finished is raised more than once.
            group.Finished += (s, e) => done.TrySetResult(true);
            Ui.Post(_ => group.Start(), null);
            Assert.True(done.Task.Wait(Wait));
            Assert.Equal(TaskResult.Finished, write.TaskStatus());

            // Reads Level's two bytes at 256. The default 42 comes back little-endian as 42, 0.
            ITask read = DeviceEntity.CreateTask(device, ITaskType.Out, new Mem(new DataSegment(256, 2)));
            Assert.Equal(TaskResult.Finished, Run(read));
            Assert.Equal(new byte[] { 42, 0 }, DataSegment.GetBytes(((ITaskData)read).GetOutputDs().GetSectionData(), 256, 2));
            // A read of 0x20 bytes from 0x3FF0 is refused by the simulated unit, and the task ends
            // in Error with CommunicationFailed.
            ITask refused = DeviceEntity.CreateTask(device, ITaskType.Out, new Mem(new DataSegment(0x3FF0, 0x20)));
            Assert.Equal(TaskResult.Error, Run(refused));
            Assert.Equal(KnownError.CommunicationFailed, ((TaskBase)refused).GetError);

            Assert.Equal(TaskResult.Finished, Run(new ResetDeviceTask(device)));
            // No unit with serial 1 is listed, so the reset ends in Error; the error is cast to
            // int to compare with GetError.
            ResetDeviceTask absent = new ResetDeviceTask(new DeviceIdent(Key, 1));
            Assert.Equal(TaskResult.Error, Run(absent));
            Assert.Equal((int)DataReturnError.ResetDeviceError, absent.GetError);
        }

        [Fact]
        public void WaitEndsWhenAMatchingUnitArrives_LeaveDfuModeEndsWhenTheUnitIsBack()
        {
            DeviceBuffer.Init();
            // Waits for any unit passing the Key filter. It is started before the unit is plugged,
            // so only the arrival can end it.
            WaitForDevicesToAppearTask wait = new WaitForDevicesToAppearTask(new DeviceCollectionFilter(Key), null, true);
            Task<TaskResult> waiting = Start(wait);
            Plug("GSC-E3");
            // The arrival is reported to the factory directly, using the unit's device path.
            DeviceEntity.Factory.OnDeviceDetect(true, PathOf("GSC-E3"));

            Assert.Equal(TaskResult.Finished, Await(waiting));
            // The unit before and after is the same one, so both report Key and 1212079.
            Assert.Equal((Key, 1212079, Key, 1212079), (wait.DeviceToUpgrade.Key, wait.DeviceToUpgrade.SerialNumber, wait.DeviceAfterUpgrade.Key, wait.DeviceAfterUpgrade.SerialNumber));
            Assert.Equal("3.01.04", wait.DeviceToUgradeVersion.ToString());

            // Removed and reported gone, so LeaveDfuModeTask starts with the unit absent.
            simRemoveUnit("GSC-E3");
            DeviceEntity.Factory.OnDeviceDetect(false, PathOf("GSC-E3"));
            Task<TaskResult> leaving = Start(new LeaveDfuModeTask(wait.DeviceAfterUpgrade));
            // Past one check of the task, which looks every second.
            Assert.False(leaving.Wait(1500));
            simAddUnit("GSC-E3");
            DeviceEntity.Factory.OnDeviceDetect(true, PathOf("GSC-E3"));
            // The unit's return is what lets the task finish.
            Assert.Equal(TaskResult.Finished, Await(leaving));
        }

        [Fact]
        public void EventLogIsReadFromTheUnitRecordByRecordInItsKindsLayout_AStaticTitleShowsItsOwnKeysName()
        {
            // Event log of three ten-byte records from address 512. Each Field's Offset counts
            // within its record, and fields start at 1; a record's Kind names the culture text of
            // its list type.
            ConfigSource config = new ConfigSource(XElement.Parse(@"
<Config Key='GSC_LOG' Version='1.0' MemMapKey='MM'><EventLog Address='512' Count='3' Size='10'>
  <Record Code='1' Kind='WARNING'>
    <Field Title='Title' Offset='1' Size='1'><Key Code='7' Key='OVERHEAT'/></Field>
    <Field Title='Month' Offset='2' Size='1'/><Field Title='Date' Offset='3' Size='1'/>
    <Field Title='Hour-12Hr' Offset='4' Size='1'/><Field Title='AmPm' Offset='5' Size='1'/><Field Title='Minute' Offset='6' Size='1'/>
  </Record>
  <Record Code='2' Kind='J1939'>
    <Field Title='Month' Offset='1' Size='1'/><Field Title='Date' Offset='2' Size='1'/><Field Title='Hour' Offset='3' Size='1'/><Field Title='Minute' Offset='4' Size='1'/>
    <Field Title='J1939-SPN' Offset='5' Size='3'/><Field Title='J1939-FMI' Offset='8' Size='1'/><Field Title='J1939-OC' Offset='9' Size='1'/>
  </Record>
</EventLog></Config>"));
            Plug("GSC-EVENTS");
            DeviceBuffer.Init();
            DeviceIdent device = Listed().DeviceIdent;
            // A warning and a J1939 record; the third stays erased (0xFF), a kind no Record has.
            byte[] records = { 1, 7, 3, 14, 3, 1, 5, 0, 0, 0, 2, 3, 14, 15, 5, 0x00, 0xF0, 0x07, 1, 3 };
            // Only twenty bytes, two records, are written, so the third record keeps the unit's
            // erased bytes.
            WriteUnit(device, 512, records);

            TaskCompletionSource<EventLogHandler> read = new TaskCompletionSource<EventLogHandler>();
            // ReadEventLog only builds the group; read.SetResult receives the handler once the
            // group has read the log.
            TaskGroup group = ConfiguratorTasks.ReadEventLog(config, device, read.SetResult);
            Ui.Post(_ => group.Start(), null);
            Assert.True(read.Task.Wait(Wait));
            List<EventLogListItem> items = read.Task.Result.EventLog;
            // A record whose kind matches no Record is listed as Invalid.
            Assert.Equal(new[] { "WARNING", "J1939", "Invalid" }, items.Select(i => i.ListTypeCulture));

            EventLogView view = new EventLogView();
            // The view's culture source is private, so reflection sets one holding just the three
            // texts the two bodies use.
            typeof(EventLogView).GetField("_CultureSrc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(view, new XmlCultureSource(XElement.Parse(
                "<Culture><Text Key='WARNING' UserName='Warning'/><Text Key='OVERHEAT' UserName='Engine overheat'/><Text Key='J1939' UserName='Engine fault'/></Culture>")));
            // The warning body is its Kind text, then its Title key's text, then month, day and a
            // 12-hour time.
            Assert.Equal("Warning - Engine overheat\nMarch 14  3:05 PM", new EventLogItemView(view, items[0], 1).Body);
            // The J1939 layout has no Title field, so nothing follows the dash. Its time is
            // 24-hour, and a third line carries SPN, FMI and OC.
            Assert.Equal("Engine fault - \nMarch 14  15:05\nSPN 520192 FMI 1 OC 3", new J1939ItemView(view, items[1], 2).Body);
        }

        [Fact]
        public void LiveDataIsTheNewestReadingOfTheUnitsSettings_ReadingsFollowItsMemory_AFailedReadKeepsTheLastText()
        {
            Plug("GSC-LIVE");
            DeviceBuffer.Init();
            DeviceIdent device = Listed().DeviceIdent;
            // 312 as a ushort, written little-endian into Level's two bytes.
            WriteUnit(device, 256, BitConverter.GetBytes((ushort)312));
            // The first ask starts the first reading.
            Assert.Null(OnUi(() => DeviceEntity.GetData(device)));
            // Readings arrive later than the first ask, so the test spins until the text matches
            // or Wait runs out.
            Assert.True(SpinWait.SpinUntil(() => OnUi(() => DeviceEntity.GetData(device)) == "Level: 312 kPa", Wait));

            WriteUnit(device, 256, BitConverter.GetBytes((ushort)500));
            Assert.True(SpinWait.SpinUntil(() => OnUi(() => DeviceEntity.GetData(device)) == "Level: 500 kPa", Wait));

            // A configuration whose setting lies past the unit's memory: the unit refuses its reads.
            ConfigSource beyond = new ConfigSource(XElement.Parse(Config.Replace("Address='256'", "Address='16383'")));
            // Refusals are counted from here, so only reads made after the new configuration
            // exists count.
            int refused = simRefusals("GSC-LIVE");
            // For three seconds the text must stay the last good reading, while the refused reads
            // go on.
            Assert.False(SpinWait.SpinUntil(() => OnUi(() => DeviceEntity.GetData(device)) != "Level: 500 kPa", 3000));
            Assert.True(simRefusals("GSC-LIVE") > refused);
            // Keeps beyond reachable through the checks, as _Config is held, since ConfigSource's
            // buffer keeps configurations only by weak reference.
            GC.KeepAlive(beyond);
        }

        /// <summary>
        /// Writes the bytes into the unit's memory from the address.
        /// </summary>
        private static void WriteUnit(DeviceIdent device, int address, byte[] bytes)
        {
            // The In task is started with the Out task holding the bytes as its Source; as in the
            // defaults group, the In task is the one that writes. The pair must finish.
            Assert.Equal(TaskResult.Finished, Run(DeviceEntity.CreateTask(device, ITaskType.In, null), DeviceEntity.CreateTask(device, ITaskType.Out, new Mem(new DataSegment(address, bytes.Length, bytes)))));
        }

        /// <summary>
        /// Replaces the global package set: one device of Key matched by USB ids 0403:6001, plus,
        /// when WithConfig is set, the GSC_CFG configuration listing that device. InitFinished
        /// comes before Set.
        /// </summary>
        private static void Packages(bool WithConfig)
        {
            ConfigManifestMng packages = new ConfigManifestMng();
            DeviceManifestDef device = new DeviceManifestDef { Key = Key };
            device.Add(new HidHwId(0x0403, 0x6001));
            packages.Add(device);
            if (WithConfig)
            {
                packages.Add(new ConfigManifestDef { Key = "GSC_CFG", Devices = new List<string> { Key } });
            }
            packages.InitFinished();
            ConfigManifestMng.Set(packages);
        }

        /// <summary>
        /// Path the factory is told about for the serial; the serial sits between the USB ids and
        /// the trailing interface id.
        /// </summary>
        private static string PathOf(string serial)
        {
            return @"\\?\USB#VID_0403&PID_6001#" + serial + "#{219d0508-57a8-4ff5-97a1-bd86587c6c7e}";
        }

        private void Plug(string serial)
        {
            // Recorded before the unit is added, so Dispose removes it even if adding fails
            // partway.
            _Serials.Add(serial);
            simAddUnit(serial);
        }

        /// <summary>
        /// The one listed device, once its identity is read.
        /// </summary>
        private static DeviceEntity Listed()
        {
            // Waits for exactly one entity. Each test plugs one unit, so a leftover unit would
            // time this out.
            Assert.True(SpinWait.SpinUntil(() => DeviceEntity.DeviceList.GetEntities().Count == 1, Wait));
            DeviceEntity entity = DeviceEntity.DeviceList.GetEntities()[0];
            // The count alone does not mean the identity was read, so Unknown is ruled out here.
            Assert.NotEqual(DeviceStatus.Unknown, DeviceEntity.GetStatus(entity.DeviceIdent));
            return entity;
        }

        /// <summary>
        /// Update is hooked before Start is posted, so a Finished raised at once is not missed. The
        /// result is TaskStatus at the moment Finished arrives.
        /// </summary>
        private static Task<TaskResult> Start(ITask task, ITask Source = null)
        {
            TaskCompletionSource<TaskResult> done = new TaskCompletionSource<TaskResult>();
            task.Update += (s, e) =>
            {
                if (e.Reason == TaskUpdateType.Finished)
                {
                    done.TrySetResult(task.TaskStatus());
                }
            };
            Ui.Post(_ => task.Start(Source, CancellationToken.None), null);
            return done.Task;
        }

        private static TaskResult Await(Task<TaskResult> finished)
        {
            // Fails after Wait instead of blocking forever; once the wait succeeds, Result is
            // already set.
            Assert.True(finished.Wait(Wait));
            return finished.Result;
        }

        private static TaskResult Run(ITask task, ITask Source = null)
        {
            return Await(Start(task, Source));
        }

        /// <summary>
        /// Blocks the caller until the UI thread has run the work; calling it from the UI thread
        /// itself would never return.
        /// </summary>
        private static T OnUi<T>(Func<T> work)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            Ui.Post(_ => done.SetResult(work()), null);
            return done.Task.Result;
        }

        /// <summary>
        /// The program's UI thread: runs what is posted to it one at a time, in order.
        /// </summary>
        private sealed class UiThread : SynchronizationContext
        {
            /// <summary>
            /// Work the thread drains in order. Adding is never completed, so the loop waits for
            /// more work for the life of the process.
            /// </summary>
            private readonly BlockingCollection<Action> _Queue = new BlockingCollection<Action>();

            public UiThread()
            {
                Thread thread = new Thread(() =>
                {
                    // Installed on its own thread, so code running there that posts to
                    // SynchronizationContext.Current comes back to this queue.
                    SetSynchronizationContext(this);
                    foreach (Action work in _Queue.GetConsumingEnumerable())
                    {
                        work();
                    }
                });
                // Background, so the endlessly blocking loop does not keep the test process alive.
                thread.IsBackground = true;
                thread.Start();
            }

            /// <summary>
            /// Only Post is queued. Send is not overridden, so the base Send runs the callback on
            /// the caller's thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                _Queue.Add(() => d(state));
            }
        }
    }
}
