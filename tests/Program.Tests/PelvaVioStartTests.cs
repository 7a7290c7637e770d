using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using PelvaVio.GUI.ViewModels.TaskGroupGui;
using PelvaVio.Library.IO;
using PelvaVio.Main;
using PelvaVio.Main.AppEntry.CmdArgs;
using PelvaVio.Main.Entity;
using PelvaVio.Main.Tasks;
using PelvaVio.UiCore;
using PelvaVio.UiCore.ConfigMng;
using RapidCoreDriverLib.Main;
using Xunit;
using ZenteVel.Devices;
using ZenteVel.Memory;
using ZenteVel.Package.Manifest;
using ZenteVel.Tasks;
using ZenteVel.Units;

namespace Program.Tests
{
    /// <summary>
    /// The program's switches, the password check that starts quick programming's chain, and the
    /// settings tab's image file, written by quick programming's chain into the D2XX stand-in's
    /// simulated units and read back (USB 0403:6001, serial 1212079) through the device layer. The
    /// device list and the units are shared with DeviceLayerTests, so these run in its collection.
    /// </summary>
    [Collection("DeviceLayerTests")]
    public class PelvaVioStartTests : IDisposable
    {
        /// <summary>
        /// Device key named by the manifest and by both configs.
        /// </summary>
        private const string Device = "GSC400";
        /// <summary>
        /// Image file that Program writes and reads; deleted in Dispose.
        /// </summary>
        private readonly string _Image = Path.Combine(Path.GetTempPath(), "PelvaVioStartTests-" + Guid.NewGuid().ToString("N") + ".image");
        private readonly List<string> _Serials = new List<string>();
        // Held so the weak-reference buffer of ConfigSource keeps them: Level with its checksum
        // in the unit's memory, and the same past its end.
        private readonly ConfigSource[] _Configs = { Config("NEAR_CFG", 0x100), Config("FAR_CFG", 0x3FFF) };

        [DllImport("ftd2xx")]
        private static extern void simAddUnit(string serial);

        [DllImport("ftd2xx")]
        private static extern void simRemoveUnit(string serial);

        [DllImport("ftd2xx")]
        private static extern int simResets(string serial);

        /// <summary>
        /// Sets the globals each test reads: units for UnitConverter, and the manifest that
        /// ConfigManifestMng.Get returns.
        /// </summary>
        public PelvaVioStartTests()
        {
            Units units = new Units();
            units.Load();
            UnitConverter.Init(units);

            ConfigManifestMng packages = new ConfigManifestMng();
            DeviceManifestDef device = new DeviceManifestDef { Key = Device };
            device.Add(new HidHwId(0x0403, 0x6001));
            packages.Add(device);
            // Only NEAR_CFG is registered, and the password test clears even that.
            packages.Add(new ConfigManifestDef { Key = "NEAR_CFG", Devices = new List<string> { Device } });
            packages.InitFinished();
            ConfigManifestMng.Set(packages);
        }

        public void Dispose()
        {
            // Terminates the device layer first, then removes each unit Plug added.
            DeviceEntity.TerminateDevices();
            _Serials.ForEach(simRemoveUnit);
            File.Delete(_Image);
        }

        [Fact]
        public void OnlyCloseIsACommandForTheRunningInstance()
        {
            // /cn counts only as the sole argument; after /so it does not, nor do programming
            // switches or no arguments at all.
            Assert.True(CmdLineArgsHandler.IsSecondInstanceCommand(new[] { "/cn" }));
            Assert.False(CmdLineArgsHandler.IsSecondInstanceCommand(new string[0]));
            Assert.False(CmdLineArgsHandler.IsSecondInstanceCommand(new[] { "/so", "/cn" }));
            Assert.False(CmdLineArgsHandler.IsSecondInstanceCommand(new[] { "/program", "a.image", "-auto" }));
        }

        [Fact]
        public void TabSettingsAreSavedWithTheirImage_WrittenIntoTheUnitWithTheirChecksumAndTheUnitIsReset_ThenReadBack()
        {
            DeviceIdent unit = Plug("GSC-S1");

            Assert.True(Program(unit, "NEAR_CFG"));
            SettingsPackageIo saved = new SettingsPackageIo(new MemoryStream(File.ReadAllBytes(_Image)));
            // Level 7 was saved in the settings, and the dump holds it with its checksum at 0x100.
            Assert.Equal("7", saved.GetMainSettings()["Level"]["Value"]);
            // Two little-endian bytes for 7, then the checksum byte at 0x102.
            Assert.Equal(new byte[] { 7, 0, 0xF9 }, DataSegment.GetBytes(saved.GetDataDump().GetSectionData(), 0x100, 3));

            // Task that reads the three bytes at 0x100 back from the unit.
            ITask read = DeviceEntity.CreateTask(unit, ITaskType.Out, new Mem(new DataSegment(0x100, 3)));
            Assert.True(Finished(read).Wait(20000));
            // Level 7, and its checksum 0x100 - 7.
            Assert.Equal(new byte[] { 7, 0, 0xF9 }, DataSegment.GetBytes(((ITaskData)read).GetOutputDs().GetSectionData(), 0x100, 3));
            // Exactly one reset after the accepted write.
            Assert.Equal(1, simResets("GSC-S1"));
            // The read replaces the tab's preset 9 with the unit's 7.
            Assert.Equal(7, ReadInto(unit, "NEAR_CFG"));
        }

        [Fact]
        public void AWriteTheUnitRefusesEndsTheChainWithoutReset_ARefusedReadLeavesTheHostsValue()
        {
            DeviceIdent unit = Plug("GSC-S2");

            // FAR_CFG's bytes reach past the unit's memory, yet the chain still has to report
            // finished.
            Assert.True(Program(unit, "FAR_CFG"));

            // No reset once the write was refused.
            Assert.Equal(0, simResets("GSC-S2"));
            // The refused read leaves the tab's 9 in place.
            Assert.Equal(9, ReadInto(unit, "FAR_CFG"));
        }

        [Fact]
        public void APasswordCheckCancelledBeforeItStartsFinishes_AFailedOneOnAUnitWithoutConfigurationEndsInError()
        {
            // An ident built directly, not from the device list; the token is already cancelled
            // when Start is called.
            PasswordTask cancelled = new PasswordTask(new DeviceIdent(Device, 1), null);
            Assert.True(Finished(cancelled, new CancellationToken(true)).Wait(20000));
            Assert.Equal((int)DataReturnError.TaskCancelled, cancelled.GetError);

            // No configs remain, so the unit has no configuration.
            ConfigManifestMng.Get().Configs.Clear();
            PasswordTask failed = new PasswordTask(Plug("GSC-S3"), null);
            // The answer the password prompt gives after the last wrong try.
            typeof(PasswordTask).GetMethod("PasswordAuthenticationFinished", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(failed, new object[] { AuthenticationResult.ExceededGuesses });
            // Expected to end in Error with ResetDeviceError.
            Assert.Equal((TaskResult.Error, (int)DataReturnError.ResetDeviceError), (failed.TaskStatus(), failed.GetError));
        }

        /// <summary>
        /// With Address 0x100, Level takes 0x100 and 0x101, and its checksum over those two bytes
        /// sits at 0x102; FAR_CFG at 0x3FFF puts them at 0x3FFF to 0x4001. Level is storable and
        /// writable, with default 42 and range 0 to 1000.
        /// </summary>
        private static ConfigSource Config(string Key, int Address)
        {
            return new ConfigSource(XElement.Parse($@"
<Config Key='{Key}' Version='1.0' Rank='1' MemMapKey='MM' DeviceKeys='{Device}'>
  <Groups><SettingGroupUiItem Key='Main'><SettingNumber Key='Level'/></SettingGroupUiItem></Groups>
  <Key Key='Level'>
    <Displays><Display Index='0' CanStore='True' RWType='WRITEABLE' Format='0' EnabledDefaultValue='42'><MmiEntry Min='0' Max='1000'/></Display></Displays>
    <MemoryMaps><MemoryMap Index='0'><Mem Address='{Address}' NumOfBytes='2'/>
      <Checksum><TgChecksum><Location><Mem Address='{Address + 2}' NumOfBytes='1'/></Location><Data><Mem Address='{Address}' NumOfBytes='2'/></Data></TgChecksum></Checksum>
    </MemoryMap></MemoryMaps>
  </Key>
</Config>"));
        }

        /// <summary>
        /// The listed unit of a new serial.
        /// </summary>
        private DeviceIdent Plug(string Serial)
        {
            // Recorded first, so Dispose removes the unit even if the wait below fails.
            _Serials.Add(Serial);
            simAddUnit(Serial);
            DeviceBuffer.Init();
            // Waits up to 20 s for exactly one listed unit whose status has left Unknown; earlier
            // tests removed theirs in Dispose.
            Assert.True(SpinWait.SpinUntil(() => DeviceEntity.DeviceList.GetEntities().Count == 1 && DeviceEntity.GetStatus(DeviceEntity.DeviceList.GetEntities()[0].DeviceIdent) != DeviceStatus.Unknown, 20000));
            return DeviceEntity.DeviceList.GetEntities()[0].DeviceIdent;
        }

        /// <summary>
        /// Saves a tab's settings, with Level set to 7, as the image file, then runs quick
        /// programming's chain for that file; true when it has finished.
        /// </summary>
        private bool Program(DeviceIdent Unit, string ConfigKey)
        {
            // A fresh tab host for the config on each call.
            ConfigUiHost host = ConfigUiHostFactory.Create(ConfigKey);
            ((SettingNumber)host.FindControl("Level")).UserValue = "7";
            // The image must be saved before its settings are read back for the chain.
            Assert.True(Finished(ConfiguratorTasks.SaveImage(host, _Image)));

            // The chain gets the unit, its reported firmware version and the settings read back
            // from the saved image.
            return Finished(ConfiguratorTasks.ProgramAndWriteSettings(Unit, DeviceEntity.GetDeviceEntityInformation(Unit).DeviceFirmwareVersion, Unit, null, new SettingsPackageIo(_Image).GetAllSettingsOc(), new RebootDeviceInDfuView()));
        }

        /// <summary>
        /// Reads the unit into a tab's settings whose Level is 9; the Level it shows then.
        /// </summary>
        private static decimal ReadInto(DeviceIdent Unit, string ConfigKey)
        {
            ConfigUiHost host = ConfigUiHostFactory.Create(ConfigKey);
            SettingNumber level = (SettingNumber)host.FindControl("Level");
            // The preset differs from Program's 7, so the returned value shows whether the read
            // changed it.
            level.UserValue = "9";
            Assert.True(Finished(ConfiguratorTasks.ReadIntoHost(host, Unit)));
            return level.Value;
        }

        /// <summary>
        /// Subscribes before Start so that a quick finish is not missed, and returns false when
        /// Finished does not fire within 20 s; TrySetResult lets the event fire more than once.
        /// </summary>
        private static bool Finished(TaskGroup Group)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            Group.Finished += (s, e) => done.TrySetResult(true);
            Group.Start();
            return done.Task.Wait(20000);
        }

        /// <summary>
        /// Starts the task with the token and returns a task settled by its first Update: true if
        /// that update is Finished, false otherwise. Callers wait on it with their own timeout.
        /// </summary>
        private static Task Finished(ITask Task, CancellationToken Token = default)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            Task.Update += (s, e) => done.TrySetResult(e.Reason == TaskUpdateType.Finished);
            Task.Start(null, Token);
            return done.Task;
        }
    }
}
