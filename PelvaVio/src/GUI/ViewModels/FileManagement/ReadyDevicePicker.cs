/*
 * Lets the user tick devices in a DeviceCollection and reports the choice through one callback
 * used for both OK and Cancel. The owner tells the two apart by SelectedDeviceIds, which is null
 * on cancel. The collection's Checked and Update events keep the selected ids and the OK command's
 * enabled state current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PelvaVio.GUI.Manager;
using ZenteVel.GUI;

namespace PelvaVio.GUI.ViewModels.FileManagement
{
	public class ReadyDevicePicker : ViewBase
	{
		private readonly DeviceCollection _DeviceViews;
		private readonly Action _Result;
		private List<int> _SelectedDeviceIds;

		public ReadyDevicePicker(DeviceCollection DeviceViews, Action Result)
		{
			_Result = Result;
			_DeviceViews = DeviceViews;

			_DeviceViews.Checked += DeviceCheckedUpdate;
			_DeviceViews.Update += DeviceViewUpdate;

			_CmdDevicePickerCancel = new Command(CmdDevicePickerCancel_Handler, true);
			// OK starts disabled and is enabled only while at least one device is checked.
			_CmdDevicePickerOk = new Command(CmdDevicePickerOk_Handler, false);
		}

		public ObservableCollection<DeviceView> AvailableDevices
		{
			get
			{
				// A new collection is built on each read, so a change notification makes the
				// binding take a fresh list.
				return new ObservableCollection<DeviceView>(_DeviceViews.GetDeviceViewList());
			}
		}

		public List<int> SelectedDeviceIds
		{
			get
			{
				return _SelectedDeviceIds;
			}
		}

		private void DeviceViewUpdate(object sender, DeviceView.DeviceViewUpdateEventArgs e)
		{
			// A device that is only temporarily offline does not refresh the list, but the
			// selection is still recounted.
			if (e.Status != DeviceView.DeviceViewStatus.TempOffline)
			{
				NotifyPropertyChanged("AvailableDevices");
			}

			UpdateNumOfDevices();
		}

		private void DeviceCheckedUpdate(object sender, EventArgs e)
		{
			UpdateNumOfDevices();
		}

		private void UpdateNumOfDevices()
		{
			int numOfDevicesSel = _DeviceViews.GetNumOfCheckedDevices();

			// With no device checked, the ids become null and OK is disabled, so OK never reports
			// an empty choice.
			if (numOfDevicesSel == 0)
			{
				_SelectedDeviceIds = null;
				_CmdDevicePickerOk.CanExecute = false;
				return;
			}

			_SelectedDeviceIds = _DeviceViews.GetCheckedDevices();
			_CmdDevicePickerOk.CanExecute = true;
		}

		private Command _CmdDevicePickerCancel;
		public Command CmdDevicePickerCancel { get { return _CmdDevicePickerCancel; } }
		private void CmdDevicePickerOk_Handler()
		{
			_Result();
		}
		
		private Command _CmdDevicePickerOk;
		public Command CmdDevicePickerOk { get { return _CmdDevicePickerOk; } }
		private void CmdDevicePickerCancel_Handler()
		{
			// Clearing the ids before the callback makes the owner read Cancel even if devices are
			// still checked.
			_SelectedDeviceIds = null;
			_Result();
		}
	}
}
