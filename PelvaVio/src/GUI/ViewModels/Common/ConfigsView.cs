/*
 * Wraps one configuration key for display in a picker list. Add collects the devices the
 * configuration supports and their firmware versions. ConfigName and DeviceNameFirmwareString look
 * the configuration up again on every read and build localized text from it. The command hands
 * this instance back to the owner's callback, which NewConfigPicker uses to report the key as a
 * final choice.
 */
using System;
using System.Collections.Generic;
using customizerLib;
using PelvaVio.UiCore;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel.Culture;
using ZenteVel.GUI;

namespace PelvaVio.GUI.ViewModels.Common
{
	public class ConfigsView
	{
		readonly string _configKey;
		/// <summary>
		/// Stays null until the first Add, so Add must run at least once before
		/// DeviceNameFirmwareString is read.
		/// </summary>
		Dictionary<string, ICollection<CVersion>> _deviceFirmwareList;
		readonly Action<ConfigsView> _callback;
		readonly Command _CNewConfigPickerSelected;

		public ConfigsView(string ConfigKey, Action<ConfigsView> Callback)
		{
			_configKey = ConfigKey;
			_callback = Callback;
			_CNewConfigPickerSelected = new Command(CmdNewConfigPickerSelected, true);
		}

		public Command CNewConfigPickerSelected
		{
			get
			{
				return _CNewConfigPickerSelected;
			}
		}

		public string ConfigKey
		{
			get
			{
				return _configKey;
			}
		}

		public string ConfigName
		{
			get 
			{ 
				ConfigSource cfg = ConfigSource.GetConfig(_configKey);
				// The culture comes from the configuration's memory map together with its culture
				// source for the current culture type.
				ICultureSource culture = CultureMng.Get().Factory().GetCulture(cfg.GetConfigInfo().MemoryMap, cfg.GetCultureSrc(CultureMng.Get().Factory().CultureType));
				return culture.GetUserName(cfg.GetConfigInfo().ConfigNameCultureKey);
			}
		}

		public string DeviceNameFirmwareString
		{
			get
			{
				string rstr = "";
				ConfigSource cfg = ConfigSource.GetConfig(_configKey);
				ICultureSource culture = CultureMng.Get().Factory().GetCulture(cfg.GetConfigInfo().MemoryMap, cfg.GetCultureSrc(CultureMng.Get().Factory().CultureType));
				
				// Each device gets one line, separated by newlines. For example, device keys A
				// with 1.0 and 1.1, and B with 2.0, give "NameA (1.0, 1.1)" and then "NameB (2.0)"
				// on the next line.
				foreach(string key in _deviceFirmwareList.Keys)
				{
					if(rstr != "")
					{
						rstr += Environment.NewLine;
					}

					rstr += culture.GetUserName(key) + " (";
					rstr += String.Join(", ", _deviceFirmwareList[key]);
					rstr += ")";
				}

				return rstr;
			}
		}

		public void Add(string DeviceKey, ICollection<CVersion> FirmwareVersions)
		{
			if(_deviceFirmwareList == null)
			{
				// The capacity of 1 only sizes the first allocation; more keys still fit.
				_deviceFirmwareList = new Dictionary<string, ICollection<CVersion>>(1);
			}

			// For a duplicate device key, the first version list is kept and later lists are
			// dropped.
			if (!_deviceFirmwareList.ContainsKey(DeviceKey))
			{
				_deviceFirmwareList.Add(DeviceKey, FirmwareVersions);
			}
		}

		private void CmdNewConfigPickerSelected()
		{
			_callback(this);
		}
	}
}
