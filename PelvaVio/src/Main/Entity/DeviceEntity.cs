using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using customizerLib;
using PelvaVio.UiCore;
using PelvaVio.UiCore.ConfigMng;
using RapidCoreDriver.Device;
using RapidCoreDriverLib.Main;
using ZenteVel.ConfigMng;
using ZenteVel.Culture;
using ZenteVel.DataMon;
using ZenteVel.Devices;
using ZenteVel.Memory;
using ZenteVel.Package.Device;
using ZenteVel.Package.Manifest;
using ZenteVel.Tasks;

namespace PelvaVio.Main.Entity
{
    /// <summary>
    /// One listed device, known by the driver's device id. Its key is the packages' device type
    /// for the unit's USB VID and PID. Its status is Ready when a configuration supports the key
    /// and the firmware, NoConfig when none does, and Unknown while its identity is not read
    /// (reconnecting, or the read failed). The static members are the program's way to devices;
    /// a DeviceIdent finds a device by key and serial.
    /// </summary>
    public class DeviceEntity : DeviceEntityInformation
    {
        private static readonly Regex UsbIds = new Regex("VID_([0-9A-F]{4})&PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);

        private readonly int _DeviceId;
        private readonly string _Key;
        private readonly DataMonSource _DataMon = new DataMonSource(1, new ProDataMonCultureFactory());
        private sDeviceInfo.DeviceStateEnum _State;
        private ITask _Reading;

        internal DeviceEntity(sDeviceInfo Info)
        {
            _DeviceId = Info.DeviceId;
            Match ids = UsbIds.Match(Info.DevicePath ?? "");
            ConfigManifestMng packages = ConfigManifestMng.Get();
            DeviceManifestDef def = ids.Success && packages != null
                ? packages.GetDevice(Convert.ToInt32(ids.Groups[1].Value, 16), Convert.ToInt32(ids.Groups[2].Value, 16))
                : null;
            _Key = def?.Key;
            // The culture's name of the device type, else its key.
            DisplayName = def == null ? null : CultureMng.Get().Factory().GetCulture(def.MemoryMapKey)?.GetUserName(_Key) ?? _Key;
        }

        public static DeviceEntityList DeviceList { get; } = new DeviceEntityList();

        public static DeviceEntityFactory Factory { get; } = new DeviceEntityFactory(DeviceList);

        public DeviceIdent DeviceIdent
        {
            get { return new DeviceIdent(_Key, SerialNumber, _DeviceId); }
        }

        internal string Key
        {
            get { return _Key; }
        }

        internal DeviceStatus Status
        {
            get
            {
                if (_State != sDeviceInfo.DeviceStateEnum.Ready)
                {
                    return DeviceStatus.Unknown;
                }
                return _ConfigKey != null ? DeviceStatus.Ready : DeviceStatus.NoConfig;
            }
        }

        /// <summary>
        /// Takes the driver's state; a read identity also brings the serial, the versions and the
        /// configuration.
        /// </summary>
        internal void Update(sDeviceInfo Info, sDeviceInfo.DeviceStateEnum State)
        {
            _State = State;
            if (State != sDeviceInfo.DeviceStateEnum.Ready)
            {
                return;
            }

            int serial;
            SerialNumber = int.TryParse(Info.DeviceSerialNumber, NumberStyles.None, CultureInfo.InvariantCulture, out serial) ? serial : 0;
            HardwareVersion = Info.DeviceHardwareVersion;
            DeviceFirmwareVersion = Info.DeviceFirmwareVersion;
            _ConfigKey = FindConfig(_Key, DeviceFirmwareVersion)?.Key;
        }

        /// <summary>
        /// The highest-ranked configuration for the device key that names no memory map versions,
        /// or one whose firmware, as the device's file lists it, is the device's.
        /// </summary>
        private static ConfigManifestDef FindConfig(string Key, CVersion Firmware)
        {
            ConfigManifestMng packages = ConfigManifestMng.Get();
            if (Key == null || Firmware == null || packages == null)
            {
                return null;
            }

            return packages.Configs
                .Where(c => c.Devices != null && c.DeviceSupported(Key) && (c.MemoryMapVersions == null
                    || c.MemoryMapVersions.Any(v => DeviceMng.Create(Key).GetFirmwareVersions(v)?.Exists(f => f.IsEqual(Firmware)) == true)))
                .OrderByDescending(c => c.Rank)
                .FirstOrDefault();
        }

        public static void TerminateDevices()
        {
            Factory.Stop();
            DeviceList.Clear();
        }

        public static DeviceEntity GetDeviceEntity(int DeviceId)
        {
            return DeviceList.Find(DeviceId);
        }

        public static DeviceEntityInformation GetDeviceEntityInformation(DeviceIdent Device)
        {
            return DeviceList.Find(Device);
        }

        public static DeviceIdent GetDeviceId(int DeviceId)
        {
            return GetDeviceEntity(DeviceId)?.DeviceIdent;
        }

        /// <summary>
        /// The device's newest reading as text; null before it has one. Starts the next reading
        /// when none is running.
        /// </summary>
        public static string GetData(DeviceIdent Device)
        {
            DeviceEntity entity = DeviceList.Find(Device);
            entity?.StartReading();
            return entity?._DataMon.GetViewAsString();
        }

        /// <summary>
        /// Reads the settings of the device's configuration into a host of it; once read, each
        /// setting's value (and unit) is a line of the frame added. A failed read adds none.
        /// </summary>
        private void StartReading()
        {
            ConfigUiHost host = _Reading == null ? ConfigUiHostFactory.Create(_ConfigKey) : null;
            if (host == null)
            {
                return;
            }

            ITask read = _Reading = CreateReadTask(DeviceIdent, host.ConfigInfo);
            read.Update += (s, e) =>
            {
                if (e.Reason != TaskUpdateType.Finished)
                {
                    return;
                }
                _Reading = null;
                if (read.TaskStatus() == TaskResult.Finished)
                {
                    host.Update(((ITaskData)read).GetOutputDs());
                    _DataMon.Add(new DataFrame(host.GetSettings().Data.Where(d => d.Value != null && d.Value.ContainsKey("Value"))
                        .Select(d => d.Key + ": " + d.Value["Value"] + (string.IsNullOrEmpty(d.Value.GetValueOrDefault("Unit")) ? "" : " " + d.Value["Unit"]))));
                }
            };
            read.Start(null, CancellationToken.None);
        }

        public static string GetDeviceTypeUserName(int DeviceId)
        {
            return GetDeviceEntity(DeviceId)?.DisplayName;
        }

        public static string GetSerial(int DeviceId)
        {
            return GetDeviceEntity(DeviceId)?.SerialNumber.ToString(CultureInfo.InvariantCulture);
        }

        public static string GetFirmwareVersion(int DeviceId)
        {
            return GetDeviceEntity(DeviceId)?.FirmwareVersion;
        }

        public static string GetHardwareVersion(int DeviceId)
        {
            return GetDeviceEntity(DeviceId)?.HardwareVersion;
        }

        public static DeviceStatus GetStatus(DeviceIdent Device)
        {
            DeviceEntity entity = DeviceList.Find(Device);
            return entity == null ? DeviceStatus.Unknown : entity.Status;
        }

        /// <summary>
        /// Out reads the ranges of Data (the task's output then holds them at their addresses), In
        /// writes the output image of the task before it (Data unused), Reset resets the unit.
        /// </summary>
        public static ITask CreateTask(DeviceIdent Device, ITaskType Type, Mem Data)
        {
            return new DeviceTask(Device, Type, Data);
        }

        /// <summary>
        /// Reads every location of the configuration's settings, their checksums included.
        /// </summary>
        public static ITask CreateReadTask(DeviceIdent Device, ConfigXmlInfo Info)
        {
            ConfigSource source = ConfigSource.GetConfig(Info?.Key);
            Mem locations = null;
            if (source != null)
            {
                locations = new Mem();
                foreach (string key in source.GetSettingObjectTreeXml().DescendantsAndSelf().Select(x => (string)x.Attribute("Key")).Where(k => k != null))
                {
                    foreach (sMem mem in source.GetMemoryMap(key).GetAllMems())
                    {
                        locations.Add(new DataSegment(mem.Address, Math.Max(mem.NumOfBytes, (mem.StartBit + mem.NumOfBits + 7) / 8)));
                    }
                }
            }
            return CreateTask(Device, ITaskType.Out, locations);
        }
    }
}
