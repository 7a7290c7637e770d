using System.Collections.Generic;
using System.Windows;
using customizerLib;
using PelvaVio.GUI.ViewModels.Common;
using ZenteVel.Devices;
using ZenteVel.GUI;

namespace PelvaVio.GUI.ViewModels.StartMenu.Open_Menu
{
	/// <summary>
	/// Modal dialog that lets the user pick a configuration to convert unsupported settings to. The
	/// picker offers the configurations of the settings' devices and memory map. The window uses
	/// this object as both DataContext and Content.
	/// </summary>
	public class ConvertUnsupportedSettingsFile : ViewBase
	{
		private Window _Win;
		private NewConfigPicker _Picker;
		private string _SelectedKey;
		private string _ChosenKey;
		private readonly Command _COk;
		private readonly Command _CCancel;

		public ConvertUnsupportedSettingsFile()
		{
			_COk = new Command(CmdOk, false);
			_CCancel = new Command(CmdCancel);
		}

		public NewConfigPicker Picker
		{
			get { return _Picker; }
		}

		public Command COk
		{
			get { return _COk; }
		}

		public Command CCancel
		{
			get { return _CCancel; }
		}

		/// <summary>
		/// Blocks until the window closes. Returns the chosen configuration key, or null when the
		/// user cancels or closes the window.
		/// </summary>
		public string Open(List<string> DeviceKeys, string MemoryMap, CVersion MemMapVersion)
		{
			DeviceCollectionFilter filter = new DeviceCollectionFilter(DeviceKeys);
			filter.SetMemoryMapVersionCutoff(MemoryMap, MemMapVersion);

			_ChosenKey = null;
			_Picker = new NewConfigPicker(PickerCallback, filter);

			_Win = new Window();
			_Win.Style = (Style)Application.Current.TryFindResource("ConvertSettingsWindow");
			_Win.DataContext = this;
			_Win.Content = this;
			_Win.ShowDialog();

			return _ChosenKey;
		}

		/// <summary>
		/// A selection enables OK; a row's own command (Accept true) also accepts it.
		/// </summary>
		private void PickerCallback(string Key, bool Accept)
		{
			_SelectedKey = Key;
			_COk.CanExecute = Key != null;

			if (Accept)
			{
				CmdOk();
			}
		}

		private void CmdOk()
		{
			_ChosenKey = _SelectedKey;
			_Win.Close();
		}

		private void CmdCancel()
		{
			_Win.Close();
		}
	}
}
