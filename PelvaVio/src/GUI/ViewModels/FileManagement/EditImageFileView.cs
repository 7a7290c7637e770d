using System.Collections.Generic;
using System.IO;
using System.Windows;
using customizerDriversLib.Dfu;
using customizerDriversLib.Entry.Metadata;
using PelvaVio.GUI.ViewModels.Common;
using PelvaVio.Library;
using PelvaVio.Library.IO;
using ZenteVel.GUI;
using ZenteVel.Setting;

namespace PelvaVio.GUI.ViewModels.FileManagement
{
	/// <summary>
	/// View model for the window that edits an image file: its firmware and its chain of settings
	/// parts. Changes are made to the file's in-memory copy and reach disk only through Save. The
	/// window uses this object as both DataContext and Content.
	/// </summary>
	public class EditImageFileView : ViewBase
	{
		private const string TITLE = "Edit Image File";
		private string _FilePath;
		private SettingsPackageIo _PackIo;
		private PackFirmwareInfo _FwInfo;
		private List<SettingsPart> _Parts;
		private SettingsPart _SelectedSettingsPart;
		private Window _Win;
		private readonly Command _COpenImage;
		private readonly Command _CAddFirmware;
		private readonly Command _CRemoveFirmware;
		private readonly Command _CAddSettingsPart;
		private readonly Command _CRemoveSettingsPart;
		private readonly Command _CSave;

		/// <summary>
		/// With a null path the window opens with only the command that picks a file.
		/// </summary>
		public EditImageFileView(string FilePath)
		{
			_COpenImage = new Command(CmdOpenImage);
			_CAddFirmware = new Command(CmdAddFirmware, false);
			_CRemoveFirmware = new Command(CmdRemoveFirmware, false);
			_CAddSettingsPart = new Command(CmdAddSettingsPart, false);
			_CRemoveSettingsPart = new Command(CmdRemoveSettingsPart, false);
			_CSave = new Command(CmdSave, false);

			if (FilePath != null)
			{
				Load(FilePath);
			}
		}

		public string FilePath
		{
			get { return _FilePath; }
		}

		/// <summary>
		/// The firmware's USB ids and version, or null when the image has none.
		/// </summary>
		public string Firmware
		{
			get
			{
				if (_FwInfo == null || !_FwInfo._IsValid)
				{
					return null;
				}

				return $"{_FwInfo._Vid:X4}:{_FwInfo._Pid:X4} {_FwInfo._Version}";
			}
		}

		/// <summary>
		/// The settings parts in chain order; the first is the main settings.
		/// </summary>
		public List<SettingsPart> SettingsParts
		{
			get { return _Parts; }
		}

		/// <summary>
		/// Any part but the main settings can be removed.
		/// </summary>
		public SettingsPart SelectedSettingsPart
		{
			get { return _SelectedSettingsPart; }
			set
			{
				_SelectedSettingsPart = value;
				_CRemoveSettingsPart.CanExecute = value != null && _Parts.IndexOf(value) > 0;
				NotifyPropertyChanged("SelectedSettingsPart");
			}
		}

		public Command COpenImage
		{
			get { return _COpenImage; }
		}

		public Command CAddFirmware
		{
			get { return _CAddFirmware; }
		}

		public Command CRemoveFirmware
		{
			get { return _CRemoveFirmware; }
		}

		public Command CAddSettingsPart
		{
			get { return _CAddSettingsPart; }
		}

		public Command CRemoveSettingsPart
		{
			get { return _CRemoveSettingsPart; }
		}

		public Command CSave
		{
			get { return _CSave; }
		}

		public void Open()
		{
			_Win = new Window();
			_Win.Style = (Style)Application.Current.TryFindResource("EditImageFileWindow");
			_Win.DataContext = this;
			_Win.Content = this;
			_Win.Show();
		}

		/// <summary>
		/// Only a package with main settings is taken; otherwise the current one stays.
		/// </summary>
		private void Load(string FilePath)
		{
			SettingsPackageIo packIo = new SettingsPackageIo(FilePath);
			if (!packIo.IsSettingsFile() || packIo.GetMainSettings() == null)
			{
				MessageBox.Show("Not a valid settings file.", TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			_FilePath = FilePath;
			_PackIo = packIo;
			Refresh();
		}

		private void Refresh()
		{
			_FwInfo = _PackIo.GetFirmwareInfo();
			_Parts = _PackIo.GetAllSettingsPartsInPackOc();

			_CAddFirmware.CanExecute = true;
			_CRemoveFirmware.CanExecute = _FwInfo._IsValid;
			_CAddSettingsPart.CanExecute = true;
			_CSave.CanExecute = true;

			NotifyPropertyChanged("FilePath");
			NotifyPropertyChanged("Firmware");
			NotifyPropertyChanged("SettingsParts");
			SelectedSettingsPart = null;
		}

		private void CmdOpenImage()
		{
			string path = new OpenFileDialog("image", "Image files|*.image|All files|*.*").Open();
			if (path != null)
			{
				Load(path);
			}
		}

		/// <summary>
		/// The DFU file replaces any firmware, stored under a relationship id that carries its USB
		/// ids and version as GetFirmwareInfo reads them.
		/// </summary>
		private void CmdAddFirmware()
		{
			string path = new OpenFileDialog("dfu", "DFU files|*.dfu|All files|*.*").Open();
			if (path == null)
			{
				return;
			}

			DfuImage image = DfuUtil.OpenDfu(path);
			if (image == null)
			{
				MessageBox.Show("Not a valid DFU file.", TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			IDfuFileMetadata info = image.Metadata.GetMetadata<IDfuFileMetadata>(null);
			using (MemoryStream firmware = new MemoryStream(File.ReadAllBytes(path)))
			{
				// A relationship id takes no '+', so the version's build part is left out.
				_PackIo.SaveFirmware(Path.GetFileName(path), firmware, $"fw_{info.UsbVid:X4}_{info.UsbPid:X4}_{info.FirmwareVersion.Value.ToString().Split('+')[0]}");
			}

			Refresh();
		}

		private void CmdRemoveFirmware()
		{
			_PackIo.RemoveFirmware();
			Refresh();
		}

		/// <summary>
		/// Adds a settings file, named after it, at the end of the chain.
		/// </summary>
		private void CmdAddSettingsPart()
		{
			string path = new OpenFileDialog(Settings.GetExtension(), $"Settings files|*.{Settings.GetExtension()}|All files|*.*").Open();
			if (path == null)
			{
				return;
			}

			SettingsFactory factory = new SettingsFactory();
			using (FileStream file = File.OpenRead(path))
			{
				factory.CreateSettingsFromXmlStream(file);
			}

			if (factory.Settings == null)
			{
				MessageBox.Show("Not a valid settings file.", TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			SettingsPart part = new SettingsPart(Path.GetFileNameWithoutExtension(path), null);
			if (_Parts.Exists(p => p.PartUrl == _PackIo.CreateSettingsPartUrl(part.PartName)))
			{
				MessageBox.Show("The image already holds settings of this name.", TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			MemoryStream data = new MemoryStream();
			factory.Settings.Save(data);
			_PackIo.AddSettingsPartOc(part, data);

			List<SettingsPart> chain = new List<SettingsPart>(_Parts);
			chain.Add(part);
			_PackIo.AddSettingRelationshipChainsOc(chain);

			Refresh();
		}

		/// <summary>
		/// Deletes the selected part and links its neighbours.
		/// </summary>
		private void CmdRemoveSettingsPart()
		{
			List<SettingsPart> chain = new List<SettingsPart>(_Parts);
			chain.Remove(_SelectedSettingsPart);

			_PackIo.DeleteSettingsPartsOc(new List<SettingsPart> { _SelectedSettingsPart });
			_PackIo.AddSettingRelationshipChainsOc(chain);

			Refresh();
		}

		private void CmdSave()
		{
			_PackIo.SaveToFile();
		}
	}
}
