/*
 * Builds and queries an index that maps each device key to memory-map versions, and each version
 * to the configurations and firmware versions that apply. Execute keeps the manifest configs that
 * pass the filter and files each one under every device it lists and every memory-map version it
 * names. It then fills in firmware versions per device and drops versions the device cannot
 * resolve. The result replaces _mapping only at the end, and both query methods read it, so
 * Execute must run before either of them.
 */
using ZenteVel.Devices;
using ZenteVel.Package.Manifest;
using System;
using System.Collections.Generic;
using System.Linq;

using customizerLib;
using ZenteVel.Package.Device;

namespace PelvaVio.Library
{
    public class DeviceConfigSelector
    {
        private readonly DeviceCollectionFilter _filter;
        /// <summary>
        /// Maps device key to memory-map version to bucket; null until Execute completes.
        /// </summary>
        private Dictionary<string, Dictionary<CVersion, MemMapVerData>> _mapping;

        public DeviceConfigSelector(DeviceCollectionFilter filter)
        {
            this._filter = filter;
        }

        /// <summary>
        /// Bucket for one device and memory-map version: the configs filed under it and the
        /// firmware versions the device reports for it.
        /// </summary>
        private sealed class MemMapVerData
        {
            public MemMapVerData()
            {
                _firmwareVersion = new List<CVersion>();
                _configs = new List<ConfigManifestDef>();
            }

            public List<CVersion> FirmwareVersions
            {
                get
                {
                    return _firmwareVersion;
                }
            }

            public List<ConfigManifestDef> Configs
            {
                get
                {
                    return _configs;
                }
            }

            private readonly List<CVersion> _firmwareVersion;
            private readonly List<ConfigManifestDef> _configs;

            public void AddFirmwareVersions(List<CVersion> versions)
            {
                _firmwareVersion.AddRange(versions);
            }

            public void AddConfig(ConfigManifestDef config)
            {
                _configs.Add(config);
            }
        }

        public void Execute()
        {
            List<ConfigManifestDef> filtered = new List<ConfigManifestDef>();
            Dictionary<string, Dictionary<CVersion, MemMapVerData>> mapping =
                new Dictionary<string, Dictionary<CVersion, MemMapVerData>>();

            // A config passes only when it matches at least one filtered device and also meets the
            // memory-map constraint.
            foreach (ConfigManifestDef cm in ConfigManifestMng.Get().Configs)
            {
                if (_filter.DoesMeetAnyDevice(cm.Devices) &&
                    _filter.DoesMeetMemoryMap(cm.MemoryMapKey, cm.MemoryMapVersions))
                {
                    filtered.Add(cm);
                }
            }

            foreach (ConfigManifestDef cm in filtered)
            {
                foreach (string deviceKey in cm.Devices)
                {
                    if (!mapping.TryGetValue(deviceKey, out Dictionary<CVersion, MemMapVerData> memmapDict))
                    {
                        mapping.Add(deviceKey, new Dictionary<CVersion, MemMapVerData>());
                    }

                    List<CVersion> versions = cm.MemoryMapVersions;

                    // Configs with no memory-map versions are filed under a default-constructed
                    // CVersion key, which is skipped for firmware lookup and always added back in
                    // GetDeviceConfigInfo.
                    if (versions == null)
                    {
                        versions = new List<CVersion>();
                        versions.Add(new CVersion());
                    }

                    foreach (CVersion cv in versions)
                    {
                        if (!mapping[deviceKey].TryGetValue(cv, out MemMapVerData memmapData))
                        {
                            mapping[deviceKey].Add(cv, new MemMapVerData());
                        }

                        mapping[deviceKey][cv].AddConfig(cm);
                    }
                }
            }

            foreach (string deviceKey in mapping.Keys)
            {
                DeviceMng device = DeviceMng.Create(deviceKey);

                // When the device has no memory map, its version keys are kept but get no firmware
                // versions.
                if (device.MemoryMap != null)
                {
                    List<CVersion> toRemove = new List<CVersion>();

                    // Removals are collected and applied after the loop because a dictionary
                    // cannot change while its Keys are enumerated.
                    foreach (CVersion cv in mapping[deviceKey].Keys)
                    {
                        if (cv == new CVersion())
                        {
                            continue;
                        }

                        List<CVersion> versions = device.GetFirmwareVersions(cv);

                        // A version for which the device returns null is dropped, so its configs
                        // can no longer be reached through that version for this device.
                        if (versions == null)
                        {
                            toRemove.Add(cv);
                        }
                        else
                        {
                            mapping[deviceKey][cv].AddFirmwareVersions(versions);
                        }
                    }

                    foreach (CVersion cv in toRemove)
                    {
                        mapping[deviceKey].Remove(cv);
                    }
                }
            }

            // Assigned only after the whole build, so an exception partway through leaves the
            // previous mapping in place.
            _mapping = mapping;
        }

        public ICollection<KeyValuePair<CVersion, string>> GetMemMapFwMapping(string deviceKey)
        {
            List<KeyValuePair<CVersion, string>> results = new List<KeyValuePair<CVersion, string>>();

            // Throws if Execute has not run; an unknown device key yields an empty list.
            if (_mapping.TryGetValue(deviceKey, out Dictionary<CVersion, MemMapVerData> memmapDict))
            {
                foreach (CVersion memmapKey in memmapDict.Keys)
                {
                    if (memmapKey == new CVersion())
                    {
                        continue;
                    }

                    // The label is the firmware versions' text joined by commas, and it is empty
                    // when none were added.
                    string label = string.Join(",", memmapDict[memmapKey].FirmwareVersions);
                    results.Add(new KeyValuePair<CVersion, string>(memmapKey, label));
                }
            }

            // Sorted by label text in descending string order, not by memory-map version.
            return (from x in results
                    orderby x.Value descending
                    select x).ToList();
        }

        public ICollection<DeviceConfigData> GetDeviceConfigInfo(string deviceKey,
            ICollection<CVersion> memMapVersions)
        {
            if (deviceKey == null)
            {
                throw new ArgumentNullException(nameof(deviceKey));
            }

            if (memMapVersions == null)
            {
                throw new ArgumentNullException(nameof(memMapVersions));
            }

            List<DeviceConfigData> retVal = new List<DeviceConfigData>();
            List<ConfigManifestDef> configs = new List<ConfigManifestDef>();

            // Each requested version must be a key for this device, such as one returned by
            // GetMemMapFwMapping, or the indexer throws KeyNotFoundException.
            foreach (CVersion memmapVersion in memMapVersions)
            {
                configs.AddRange(_mapping[deviceKey][memmapVersion].Configs);
            }

            if (_mapping[deviceKey].ContainsKey(new CVersion()))
            {
                configs.AddRange(_mapping[deviceKey][new CVersion()].Configs);
            }

            // A config filed under several requested versions would otherwise appear once per
            // version.
            configs = (configs.Distinct()).ToList();

            foreach (ConfigManifestDef cm in configs)
            {
                List<DeviceFirmwareVersionData> deviceFw = new List<DeviceFirmwareVersionData>();
                // Every device a config lists is a key in _mapping, because Execute added all
                // devices of each kept config, so the indexer below finds it.
                foreach (string oDeviceKey in cm.Devices)
                {
                    List<CVersion> fwVersionGroup = new List<CVersion>();

                    foreach (CVersion memVer in _mapping[oDeviceKey].Keys)
                    {
                        // Firmware versions are pooled from every memory-map version of that
                        // device that the config supports, not only from the requested ones.
                        if (!cm.MemMapVersionSupported(memVer))
                        {
                            continue;
                        }

                        fwVersionGroup.AddRange(_mapping[oDeviceKey][memVer].FirmwareVersions);
                    }

                    deviceFw.Add(new DeviceFirmwareVersionData(oDeviceKey, fwVersionGroup));
                }

                retVal.Add(new DeviceConfigData(cm.Key, deviceFw));
            }

            return retVal;
        }
    }
}
