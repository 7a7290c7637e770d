/*
 * Drives a cascading picker with three levels: a single-select controller list, a firmware list
 * for the chosen controller, and the configurations that match both. A controller change rebuilds
 * the firmware list, which rebuilds the config list. That step selects the first config and
 * reports its key to the owner with false. A double-click on a config reports its key with true. A
 * DeviceConfigSelector, built from the device filter and executed in the constructor, supplies the
 * firmware mappings and the config data.
 */
using System;
using System.Collections.Generic;
using customizerLib;
using PelvaVio.Library;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel.ConfigMng;
using ZenteVel.Culture;
using ZenteVel.Devices;
using ZenteVel.GUI;
using ZenteVel.GUI.Common;
using ZenteVel.Package.Device;
using ZenteVel.Package.Manifest;

namespace PelvaVio.GUI.ViewModels.Common
{
	public class NewConfigPicker : ViewBase
	{
		readonly Action<string, bool> _callback;
		readonly DeviceConfigSelector _handler;
		ListBoxCustom<string> _deviceList;
		ListBoxCustom<CVersion> _firmwareList;
		List<ConfigsView> _configList;
		bool _controllersSelected;

		/// <summary>
		/// The first constructor uses this empty filter, and the second constructor replaces it
		/// with the caller's filter.
		/// </summary>
		private readonly DeviceCollectionFilter _filter = new DeviceCollectionFilter();
		private ConfigsView _selectedConfig;
		
		public NewConfigPicker(Action<string, bool> Callback)
		{
			_callback = Callback;

			_handler = new DeviceConfigSelector(_filter);
			// Execute runs before the lists are built, because the later steps query _handler for
			// firmware mappings and config data.
			_handler.Execute();
			UpdateControllerList();
		}

		public NewConfigPicker(Action<string, bool> Callback, DeviceCollectionFilter Filter)
		{
			_callback = Callback;
			_filter = Filter;

			_handler = new DeviceConfigSelector(_filter);
			_handler.Execute();
			UpdateControllerList();
		}

		public ICollection<CustomListItem<string>> ControllerListItems
		{
			get
			{
				return _deviceList.Items;
			}
		}

		public bool ControllersSelected
		{
			get
			{
				return _controllersSelected;
			}
		}

		public ICollection<CustomListItem<CVersion>> FirmwareListItems
		{
			get
			{
				// Stays null until a controller is selected, and is set back to null when the
				// selection is cleared.
				if (_firmwareList == null)
				{
					return null;
				}

				return _firmwareList.Items;
			}
		}

		public bool FirmwareNotAvailable
		{
			get
			{
				// With no controller chosen, the "no firmware" hint stays hidden. It shows only
				// when a controller is chosen and its firmware list is null or empty.
				if (!ControllersSelected)
				{
					return false;
				}

				if (FirmwareListItems == null || FirmwareListItems.Count == 0)
				{
					return true;
				}

				return false;
			}
		}

		public ICollection<ConfigsView> ConfigList
		{
			get
			{
				return _configList;
			}
		}

		public ConfigsView SelectedConfig
		{
			get
			{
				return _selectedConfig;
			}
			
			set
			{
				// Assigning the same value does nothing, so the owner's callback is not raised
				// twice for one selection.
				if (_selectedConfig != value)
				{
					_selectedConfig = value;
					NotifyPropertyChanged("SelectedConfig");
					
					if(_selectedConfig != null)
					{
						// The false flag marks a provisional selection; DoubleClickCallback passes
						// true for a confirmed one.
						_callback(_selectedConfig.ConfigKey, false);
					}
					else
					{
						_callback(null, false);
					}
				}
			}

		}

		private void ControllerSelectionChanged(List<string> Selections)
		{
			_controllersSelected = Selections.Count > 0;
			NotifyPropertyChanged("ControllersSelected");

			UpdateFirmwareList(Selections);
		}

		private void FirmwareSelectionChanged(List<CVersion> Selections)
		{
			UpdateConfigsView(Selections);
		}

		private void UpdateControllerList()
		{
			List<string> devKeyList = ConfigManifestMng.Get().GetAllDeviceKeys();
			// If the filter removes every key, the full unfiltered list is used instead of showing
			// an empty list.
			devKeyList = _filter.FilterDevices(devKeyList);

			// The filter found no controllers - use the full list of controllers
			if(devKeyList.Count == 0)
			{
				devKeyList = ConfigManifestMng.Get().GetAllDeviceKeys();
			}

			List<KeyValuePair<string, string>> displayList = CreateDeviceKeyList(devKeyList);
			// Controllers are ordered by display name ignoring case, so "beta" comes before
			// "Gamma".
			displayList.Sort(
				delegate(KeyValuePair<string, string> firstPair,
					KeyValuePair<string, string> nextPair)
				{
					return String.Compare(firstPair.Value, nextPair.Value, StringComparison.OrdinalIgnoreCase);
				}
			);
			
			// Single selection matters because the later steps read only element 0 of the selected
			// keys.
			_deviceList = new ListBoxCustom<string>(displayList, ControllerSelectionChanged, ListBoxCustomMode.SingleSelection);
			NotifyPropertyChanged("ControllerListItems");

			DeviceMng.PreLoadAll();
		}

		private void UpdateFirmwareList(List<string> deviceSelections)
		{
			if (deviceSelections.Count > 0)
			{				
				// Only the first selected controller is used to look up its firmware mapping.
				_firmwareList = new ListBoxCustom<CVersion>(
					_handler.GetMemMapFwMapping(deviceSelections[0]),
					FirmwareSelectionChanged);
			}
			else
			{
				_firmwareList = null;
			}

			NotifyPropertyChanged("FirmwareListItems");
			NotifyPropertyChanged("FirmwareNotAvailable");
			
			if (_firmwareList != null)
			{
				// The new list's initial selection rebuilds the configurations at once, without
				// waiting for the user to pick firmware.
				UpdateConfigsView(_firmwareList.SelectedKeys);
			}
		}

		private void UpdateConfigsView(List<CVersion> memMapVersions)
		{
			// Needs a selected controller; this runs only after a firmware list exists, which
			// requires one.
			ICollection<DeviceConfigData> configData = _handler.GetDeviceConfigInfo(_deviceList.SelectedKeys[0], memMapVersions);
			_configList = new List<ConfigsView>();

			foreach (DeviceConfigData data in configData)
			{
				ConfigsView configsView = new ConfigsView(data.ConfigKey, DoubleClickCallback);

				foreach (DeviceFirmwareVersionData devData in data.DeviceData)
				{
					configsView.Add(devData.DeviceKey, devData.FirmwareVersions);
				}

				_configList.Add(configsView);
			}

			NotifyPropertyChanged("ConfigList");
			
			//SelectedConfig must set after the collection is sent to the GUI
			if (_configList.Count > 0)
			{
				SelectedConfig = _configList[0];
			}
			else
			{
				SelectedConfig = null;

			}
		}

		private void DoubleClickCallback(ConfigsView View)
		{
			_callback(View.ConfigKey, true);
		}

		private static List<KeyValuePair<string, string>> CreateDeviceKeyList(List<string> DeviceKeys)
		{
			// A null key list produces an empty display list.
			if (DeviceKeys == null)
			{
				return new List<KeyValuePair<string, string>>();
			}

			List<KeyValuePair<string, string>> rList = new List<KeyValuePair<string, string>>(DeviceKeys.Count);
			foreach (string key in DeviceKeys)
			{
				rList.Add(new KeyValuePair<string, string>(key, GetDeviceUserName(key)));
			}

			return rList;
		}

		private static string GetDeviceUserName(string DeviceKey)
		{
			DeviceManifestDef def = ConfigManifestMng.Get().GetDevice(DeviceKey);
			ICultureSource cultureSource = CultureMng.Get().Factory().GetCulture(def.MemoryMapKey);

			// Without a culture for the device's memory map, the raw device key is shown instead.
			if (cultureSource == null)
			{
				return DeviceKey;
			}
			else
			{
				return cultureSource.GetUserName(DeviceKey);
			}
		}
	}
}
