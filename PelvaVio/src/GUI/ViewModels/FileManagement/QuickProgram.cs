/*
 * Runs a window that writes a settings package, with optional firmware, to connected devices. A
 * path is accepted when its main settings can be read. An accepted package selects a UI host by
 * its settings key and builds a ReadyDevicePicker limited to devices that fit the package. On OK,
 * Program parses any firmware into a DFU image and starts one task group per device. When no group
 * remains, a timer waits DEVICE_INIT_WAIT_PERIOD ms before FinishedDelay shows the picker again.
 * Open must run before the picker is used, because cancel closes _Win.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using customizerDriversLib.Dfu;
using PelvaVio.GUI.Manager;
using PelvaVio.GUI.Support;
using PelvaVio.GUI.ViewModels.Common;
using PelvaVio.GUI.ViewModels.TaskGroupGui;
using PelvaVio.Library.IO;
using PelvaVio.Main;
using PelvaVio.Main.Entity;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel.ConfigMng;
using ZenteVel.Culture;
using ZenteVel.Devices;
using ZenteVel.GUI;
using ZenteVel.Logging;
using ZenteVel.Notification;
using ZenteVel.Package.Device;
using ZenteVel.Package.Manifest;
using ZenteVel.Setting;
using ZenteVel.Tasks;

namespace PelvaVio.GUI.ViewModels.FileManagement
{
	internal class QuickProgram : ViewBase, IGuiView
	{
		/// <summary>
		/// Milliseconds between the last task group finishing and the picker coming back.
		/// </summary>
		private const int DEVICE_INIT_WAIT_PERIOD = 2000;
		private string _FilePath;
		private SettingsPackageIo _PackIo;
		private ReadyDevicePicker _DevicePicker;
		private DfuImage _DfuImage;
		private ConfigUiHost _Host;
		private PackFirmwareInfo _FwInfo;
		private bool _IsSettingsValid;
		private bool _IsProgramming;
		private Command _CmdSettingProgramGetPath;
		/// <summary>
		/// Created disabled; TaskGroupFinished enables it once the last group ends.
		/// </summary>
		private System.Timers.Timer _Tmr_DelayForDevices = new System.Timers.Timer(DEVICE_INIT_WAIT_PERIOD);

		public QuickProgram(string FilePath)
		{
			Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>QuickProgram: started.");

			_FilePath = FilePath;

			_CmdSettingProgramGetPath = new Command(CSettingProgramGetPath, true);
			_Tmr_DelayForDevices.Enabled = false;
			_Tmr_DelayForDevices.Elapsed += FinishedDelay;
			// Elapsed is marshalled to the dispatcher of the constructing thread, so FinishedDelay
			// and its property notifications run there, not on a timer thread.
			_Tmr_DelayForDevices.SynchronizingObject = new DispatcherSynchronizingObject(System.Windows.Threading.Dispatcher.CurrentDispatcher);

			// A null path opens the window with no picker until the user browses for a file.
			if (FilePath != null)
			{
				Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>QuickProgram: filepath not null.");

				// ValidateFile nulls _FilePath when the check fails, so IsPathValid then reports
				// the result.
				ValidateFile();
				NotifyPropertyChanged("IsPathValid");
			}

			_CCloseStatusGui = new Command(CmdCloseStatusGui, true);
		}

		public bool IsPathValid
		{
			get
			{
				// A non-null path means the last ValidateFile passed, because a failed check nulls
				// the path.
				if (_FilePath != null)
				{
					return true;
				}

				return false;
			}
		}

		public bool ShowSettingsInvalidMsg
		{
			get
			{
				if(IsPathValid && !_IsSettingsValid)
				{
					return true;
				}

				return false;
			}
		}

		public bool ShowPicker
		{
			get
			{
				// The picker is hidden while programming runs and returns through FinishedDelay.
				if (IsPathValid && _IsSettingsValid && !_IsProgramming)
				{
					return true;
				}

				return false;
			}
		}

		public Command CmdSettingProgramGetPath
		{
			get
			{
				return _CmdSettingProgramGetPath;
			}
		}

		public ReadyDevicePicker DevicePicker
		{
			get
			{
				return _DevicePicker;
			}
		}
		
		public IGuiView Open()
		{
			Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>Open: started.");

			_Win = new Window();
			// The view model is both DataContext and Content, so the QuickProgram window style can
			// template it.
			_Win.DataContext = this;
			_Win.Style = (Style)Application.Current.TryFindResource("QuickProgramWindow");
			_Win.Content = _Win.DataContext;
			_Win.Activated += Win_Activated;
			_Win.Closed += Win_Closed;

			// The picker is built here only when the constructor's path passed validation.
			if (IsPathValid)
			{
				Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>Open: path is valid.");

				ReadyDevicePickerGui();
			}

			_Win.Show();
			Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>Open: ended.");

			return this;
		}

		#region GUI
		private object _StatusWindow;

		public object StatusMsg
		{
			get
			{
				return _StatusWindow;
			}
			set
			{
				_StatusWindow = value;
				NotifyPropertyChanged("StatusMsg");
			}
		}

		private Command _CCloseStatusGui;
		public Command CCloseStatusGui
		{
			get
			{
				return _CCloseStatusGui;
			}
		}

		public bool MsgClosable
		{
			get
			{
				// MsgClosable is the close command's CanExecute flag under another name.
				return _CCloseStatusGui.CanExecute;
			}
			set
			{
				_CCloseStatusGui.CanExecute = value;
			}
		}

		private void CmdCloseStatusGui()
		{
			// The close command does not close the window itself; it raises RequestClose for the
			// owner to handle.
			OnRequestClose();
		}

		private Window _Win;

		public event EventHandler Activated;
		private void OnActivated()
		{
			if (Activated != null)
			{
				Activated(this, new EventArgs());
			}
		}

		public event EventHandler Closed;
		private void OnClosed()
		{
			if (Closed != null)
			{
				Closed(this, new EventArgs());
			}
		}

		public event EventHandler RequestClose;
		private void OnRequestClose()
		{
			if (RequestClose != null)
			{
				RequestClose(this, new EventArgs());
			}
		}

		private void Win_Closed(object sender, EventArgs e)
		{
			OnClosed();
		}
		private void Win_Activated(object sender, EventArgs e)
		{
			OnActivated();
		}
		#endregion
		
		private void CSettingProgramGetPath()
		{
			Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>CSettingProgramGetPath: started.");

			ICultureSource culture = CultureMng.Get().Factory().GetCulture();
			string imgFileDesc = culture.GetUserName("com.ralsanix.rapidcore.shell.gui.FileFilterImageName");
			string allFilesDesc = culture.GetUserName("com.ralsanix.rapidcore.shell.gui.FileFilterAllName");
			// The filter pairs a description with a pattern, giving "images|*.image|all|*.*" with
			// the localized names.
			string filepath = new OpenFileDialog(Settings.GetExtension(), $"{imgFileDesc}|*.image|{allFilesDesc}|*.*").Open();
			// Cancelling the dialog leaves the current file, picker and flags unchanged.
			if (filepath == null)
			{
				return;
			}

			_FilePath = filepath;

			if(ValidateFile())
			{
				Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>CSettingProgramGetPath: file valid.");

				// ReadyDevicePickerGui returns early when a picker already exists, so it is dropped
				// first: the new file brings its own firmware info, host and device filter.
				_DevicePicker = null;
				ReadyDevicePickerGui();
			}

			// These three flags are raised after either outcome, because a failed check clears the
			// path.
			NotifyPropertyChanged("IsPathValid");
			NotifyPropertyChanged("ShowSettingsInvalidMsg");
			NotifyPropertyChanged("ShowPicker");

			Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>CSettingProgramGetPath: ended.");
		}

		private bool ValidateFile()
		{
			// A package without main settings is rejected, and both _FilePath and _PackIo are
			// cleared.
			_PackIo = new SettingsPackageIo(_FilePath);
			if (_PackIo.GetMainSettings() == null)
			{
				MessageBox.Show("Not a valid settings file.", "Program Firmware and Settings", MessageBoxButton.OK, MessageBoxImage.Error);
				_FilePath = null;
				_PackIo = null;
				Log.Logger.LogEvent(LogEventType.Error, 0, "QuickProgram>ValidateFile. File not valid.");

				return false;
			}

			return true;
		}

		private void Program(List<int> DeviceIds)
		{
			if (_FwInfo == null)
			{
				Log.Logger.LogEvent(LogEventType.Error, 0, "QuickProgram>Program: _FwInfo is null.");
			}

			if (_PackIo == null)
			{
				Log.Logger.LogEvent(LogEventType.Error, 0, "QuickProgram>Program: _PackIo is null.");
			}

			// The image is parsed only when the package carries valid firmware. A settings-only
			// package leaves _DfuImage null, and the task groups get no image.
			if (_FwInfo._IsValid)
			{
				_DfuImage = null;

				Stream image = _PackIo.GetFirmware();
				if(image != null)
				{
					using (customizerDriversLib.Dfu.Image.Parsers.DfuFileParser p = new customizerDriversLib.Dfu.Image.Parsers.DfuFileParser(image, customizerDriversLib.Entry.Metadata.DfuImageType.Application))
					{
						// The image is taken only when Parse returns false; otherwise _DfuImage
						// stays null, and the check below stops programming.
						if (!p.Parse())
						{
							_DfuImage = p.Image;
						}
					}
				}

				if(_DfuImage == null || !_DfuImage.IsValid)
				{
					Log.Logger.LogEvent(LogEventType.Error, 0, "QuickProgram>Program: DFU image is null or invalid.");
					// No device is programmed, and the picker comes back.
					MessageBox.Show("The firmware in this file is missing or not valid.", "Program Firmware and Settings", MessageBoxButton.OK, MessageBoxImage.Error);
					FinishedDelay(this, EventArgs.Empty);
					return;
				}
			}


			// Each picked device gets its own task group, and the groups run independently.
			foreach (int deviceId in DeviceIds)
			{
				DeviceEntity de = DeviceEntity.GetDeviceEntity(deviceId);
				if(de == null)
				{
					// The device is gone; it is skipped.
					Log.Logger.LogEvent(LogEventType.Error, 0, "QuickProgram>Program: de is null.");
					continue;
				}

				DeviceIdent curDeviceIdent = de.DeviceIdent;

				List<ZenteVel.Setting.Settings> allSettings = _PackIo.GetAllSettingsOc();

				DeviceIdent newDeviceIdent;
				// With firmware, the target identity becomes the device type named by the
				// firmware's VID and PID, with the serial number kept. This lets a device be
				// converted to the new type. Without firmware, the identity is unchanged.
				if (_FwInfo._IsValid)
				{
					DeviceManifestDef newDeviceManifest = ConfigManifestMng.Get().GetDevice(_FwInfo._Vid, _FwInfo._Pid);
					if(newDeviceManifest == null)
					{
						Log.Logger.LogEvent(LogEventType.Error, 0, "QuickProgram>Program: deviceDef is null.");
					}

					newDeviceIdent = new DeviceIdent(newDeviceManifest.Key, curDeviceIdent.SerialNumber);
				}
				else
				{
					newDeviceIdent = curDeviceIdent;
				}

				TaskGroup taskGroup = ConfiguratorTasks.ProgramAndWriteSettings(curDeviceIdent, de.DeviceFirmwareVersion, newDeviceIdent, _DfuImage, allSettings, new RebootDeviceInDfuView());
				// Every group reports to TaskGroupFinished, which acts only when the buffer is
				// empty.
				taskGroup.Finished += TaskGroupFinished;
				taskGroup.Start();
			}

			// With every picked device gone no group runs, and none finishes to bring the picker back.
			if (TaskGroup.NumOfGroupsInBuffer == 0)
			{
				FinishedDelay(this, EventArgs.Empty);
			}
		}

		private void TaskGroupFinished(object sender, EventArgs e)
		{
			Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>TaskGroupFinished: started.");

			// Only the last group to finish arms the delay timer; earlier ones just log.
			if (TaskGroup.NumOfGroupsInBuffer == 0)
			{
				_Tmr_DelayForDevices.Enabled = true;
			}
			else
			{
				Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>TaskGroupFinished: more task groups executing.");
			}
		}
		private void FinishedDelay(object sender, EventArgs e)
		{
			Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>FinishedDelay: started.");

			// The timer is switched off again so it fires once per programming run.
			_Tmr_DelayForDevices.Enabled = false;
			_IsProgramming = false;
			// The image is dropped, so the next run parses the package's firmware again.
			_DfuImage = null;

			NotifyPropertyChanged("ShowPicker");
		}

		/// <summary>
		/// Builds the device picker once per package. The settings key selects the UI host, and a
		/// missing host means the configuration is unsupported, so the picker stays hidden.
		/// </summary>
		private void ReadyDevicePickerGui()
		{
			Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>ReadyDevicePickerGui: started.");

			if(_DevicePicker != null)
			{
				Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>ReadyDevicePickerGui: View is already set up. Exit.");

				return;
			}

			// Relies on _PackIo having been set by a successful ValidateFile.
			Settings stg = _PackIo.GetMainSettings();
			_Host = ConfigUiHostFactory.Create(stg.GetInfo.Key);
			if (_Host == null)
			{
				_IsSettingsValid = false;
				NotifyPropertyChanged("ShowSettingsInvalidMsg");
				Log.Logger.LogEvent(LogEventType.Warning, 0, "QuickProgram>ReadyDevicePickerGui: Settings are not supported. Configuration ID: {0}.", stg.GetInfo.Key);

				return;
			}

			_IsSettingsValid = true;
			Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>ReadyDevicePickerGui: Settings are supported. Configuration ID: {0}.", stg.GetInfo.Key);

			// The host is updated with the settings before its ConfigInfo device keys are read
			// below.
			_Host.Update(stg);

			_FwInfo = _PackIo.GetFirmwareInfo();
			DeviceCollectionFilter filt;
			DeviceCollection devViews;
			if (!_FwInfo._IsValid)
			{
				Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>ReadyDevicePickerGui: No valid firmware in image file. A settings file.");

				// Settings-only package: the devices the host's configuration lists are the ones
				// allowed.
				filt = new DeviceCollectionFilter();
				foreach (string key in _Host.ConfigInfo.DeviceKeys)
				{
					filt.AddDevice(key);
				}
			}
			else
			{
				Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>ReadyDevicePickerGui: Valid firmware in image file.");

				DeviceManifestDef deviceDef = ConfigManifestMng.Get().GetDevice(_FwInfo._Vid, _FwInfo._Pid);
				// Firmware for a device type no package knows leaves the file unsupported.
				if (deviceDef == null)
				{
					_IsSettingsValid = false;
					NotifyPropertyChanged("ShowSettingsInvalidMsg");
					return;
				}

				// Firmware package: the filter starts with the firmware's device type, and every
				// other manager allowed to convert to that type is added.
				filt = new DeviceCollectionFilter(deviceDef.Key);
				foreach (DeviceMng mng in DeviceMng.Managers)
				{
					if (mng.Key == deviceDef.Key)
					{
						// The firmware's own type is already in the filter, so it is skipped here.
						continue;
					}

					if (mng.AllowedToConvertDevice(deviceDef.Key))
					{
						filt.AddDevice(mng.Key);
					}
				}
			}

			devViews = new DeviceCollection(DeviceEntity.DeviceList, filt);
			// Devices that are Ready or have NoConfig can be selected.
			devViews.DeviceSelAllowed = DeviceSelectionStates.Ready | DeviceSelectionStates.NoConfig;

			// The picker calls UserPickedDevicesHandler for both OK and Cancel.
			_DevicePicker = new ReadyDevicePicker(devViews, UserPickedDevicesHandler);
			NotifyPropertyChanged("DevicePicker");

			Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>ReadyDevicePickerGui: End.");
		}

		private void UserPickedDevicesHandler()
		{
			// Null ids mean the picker was cancelled, and a cancel closes the window.
			if (_DevicePicker.SelectedDeviceIds != null)
			{
				_IsProgramming = true;
				NotifyPropertyChanged("ShowPicker");

				Program(_DevicePicker.SelectedDeviceIds);
			}
			else
			{
				Log.Logger.LogEvent(LogEventType.Information, 0, "QuickProgram>UserPickedDevicesHandler: User clicked cancel.");

				_Win.Close();
			}
		}
	}
}
