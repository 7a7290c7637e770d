/*
 * Reports a USB COM-port connection change with a status chosen by the caller. The Win32DriverInfo
 * given to the constructor is exposed as the metadata provider. The obsolete DeviceInfo ignores
 * that info and returns a new default DeviceInfo on each read.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using customizerDriversLib.Entry.Metadata;
using customizerDriversLib.Interop.Windows;

namespace customizerDriversLib.Protocol.Responses.Connections
{
	public class Win32UsbComPortConnectionResp : IConnectionResp
	{
		public Win32UsbComPortConnectionResp(ConnectionStatusType status, Win32DriverInfo info)
		{
			_status = status;
			_driverInfo = info;
		}

		public ConnectionStatusType ConnectionStatus => _status;

		[System.Obsolete("The property DeviceInfo is obsolete and will be removed in the next version.  Use the MetadataProvider provider property instead. Example: MetadataProvider.GetMetadata<IDeviceInfo>(null)")]
		public IDeviceInfo DeviceInfo => new DeviceInfo();

		public IMetadataProvider MetadataProvider { get => _driverInfo; }

		public ResponseType RType { get => ResponseType.connection; }

		public int? CmdId => null;

		public Protocol.Responses.Errors.ResponseError Error => Errors.ResponseError.NoError;

		public string Result => "{}";

		/// <summary>
		/// Reads DeviceId from the stored driver info, so formatting needs the constructor to have
		/// received a non-null info.
		/// </summary>
		public override string ToString() => $"{nameof(Win32UsbComPortConnectionResp)} <Status: {_status}, DeviceId: {_driverInfo.DeviceId} >";

		private readonly ConnectionStatusType _status;
		private readonly Win32DriverInfo _driverInfo;
	}
}
