/*
 * Holds whether a password is enabled and how many tries are allowed, and moves these values
 * between the UI, a settings dictionary and a 36-byte device block. GetLowLevelData and
 * Update(byte[]) write and read the same byte layout. GetSettingsDictionary and Update(SetInfo)
 * write and read the same Enabled and NumOfTries keys.
 */
using System;
using System.Collections.Generic;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigMng;
using ZenteVel.Memory;
using ZenteVel.Setting;
using System.Globalization;
using PelvaVio.UiCore.ConfigMng;
using PelvaVio.UiCore.Settings;
using PelvaVio.UiCore.Settings.Password;

namespace PelvaVio.UiCore {
	public class SettingPassword : ConfigUiItem, ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate {
		bool _IsPasswordEnabled;
		/// <summary>
		/// The default of 10 matches the count Update(byte[]) restores when a block shows the
		/// password disabled.
		/// </summary>
		int _NumberOfTries = 10;

		public SettingPassword(string Key, ConfigUiHost ConfigHost, ConfigUiItem Parent, ConfigSource ConfigSrc) {
			_Key = Key;
			var SetSrc = new SetPassXmlUtil(Key, ConfigSrc);
			Init(ConfigHost, Parent, SetSrc);
		}

		public SetPassXmlUtil SetSrc { get { return (SetPassXmlUtil)_SetSrc; } }

		public bool IsPasswordEnabled {
			get { return _IsPasswordEnabled; }
			set {
				if (value != _IsPasswordEnabled) {
					_IsPasswordEnabled = value;
					NotifyPropertyChanged("IsPasswordEnabled");
				}
			}
		}
		public int NumberOfTries {
			get { return _NumberOfTries; }
			set {
				if (value != _NumberOfTries) {
					_NumberOfTries = value;
					NotifyPropertyChanged("NumberOfTries");
				}
			}
		}
		/// <summary>
		/// Each read returns a new array listing 3 to 10, and every one of these fits the single
		/// byte GetLowLevelData stores.
		/// </summary>
		public int[] NumberOfTriesOptions {
			get { return new int[] { 3, 4, 5, 6, 7, 8, 9, 10 }; }
		}

		#region ISettingsGetData Members

		public bool CanWrite(bool SingleWrite) {
			return true;
		}

		/// <summary>
		/// When the password is enabled, the UserValue of the front-panel password setting is
		/// hashed, the hash's first 35 bytes fill bytes 0 to 34, and the try count goes in byte 35;
		/// Buffer.BlockCopy throws if the hash is shorter. When it is disabled, all 36 bytes are
		/// 0xFF. The second tuple item is always null.
		/// </summary>
		public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData) {
			var Data = new byte[36];
			//WriteData
			if (_IsPasswordEnabled) {
				string PasswordKey = SetSrc.GetFrontPanelPasswordSetting();
				Buffer.BlockCopy(PasswordHash.CreateHash(((SettingNumber)_Host.GetIFindControl().FindControl(PasswordKey)).UserValue), 0, Data, 0, 35);
				Data[35] = (byte)_NumberOfTries;
			}
			else {
				for (int i = 0; i < Data.Length; i++) {
					Data[i] = 0xFF;
				}
			}
			return new Tuple<byte[], byte[]>(Data, null);
		}
		#endregion

		#region ISettingsGetDictionary Members

		public void GetSettingsDictionary(ISettingsPopulate Populator) {
			var Dict = new Dictionary<string, string>(3);
			Dict.Add("Key", Key);
			// bool.ToString gives "True" or "False", and Update(SetInfo) reads these back with
			// Convert.ToBoolean.
			Dict.Add("Enabled", _IsPasswordEnabled.ToString(new CultureInfo(string.Empty)));
			Dict.Add("NumOfTries", _NumberOfTries.ToString(new CultureInfo(string.Empty)));

			Populator.AddSetting(Key, Dict);
		}

		#endregion
		#region ISettingsUpdate Members
		public bool CanDoDeviceUpdate() {
			return true;
		}

		public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData, UpdateMode Mode) {
			//This should not happen
			if (Data.IsEmpty) {
				return;
			}
			if (Convert.ToBoolean(Data["Enabled"], new CultureInfo(string.Empty))) {
				IsPasswordEnabled = true;
			}
			else {
				IsPasswordEnabled = false;
			}
			NumberOfTries = Convert.ToInt32(Data["NumOfTries"], new CultureInfo(string.Empty));
		}
		/// <summary>
		/// This should never be called if CanDoDeviceUpdate returns false;
		/// </summary>
		public void Update(byte[] Data) {
			// This reads the layout GetLowLevelData writes, so Data needs at least 36 bytes. For
			// example, byte 35 = 5 gives an enabled password with 5 tries, and 0xFF gives a
			// disabled one with the count reset to 10.
			if (Data[35] != 0xFF) {
				//This byte starts with 0xFF if the password is not enabled. Otherwise, it is a number.
				IsPasswordEnabled = true;
				NumberOfTries = Data[35];
			}
			else {
				IsPasswordEnabled = false;
				NumberOfTries = 0x0A;
			}
		}
		#endregion
	}
}
