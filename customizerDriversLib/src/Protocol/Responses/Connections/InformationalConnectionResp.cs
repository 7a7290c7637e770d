/*
 * Wraps one device-info record in a connection response with status Informational. The object
 * serves that record through its own metadata lookup, so MetadataProvider returns the response
 * itself. The obsolete DeviceInfo property and GetMetadata return the same instance that was
 * passed to the constructor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using customizerDriversLib.Entry.Metadata;

namespace customizerDriversLib.Protocol.Responses.Connections
{
	public class InformationalConnectionResp : IConnectionResp, IMetadataProvider
	{
		public InformationalConnectionResp(IDeviceInfo deviceInfo)
		{
			_deviceInfo = deviceInfo;
		}

		public ConnectionStatusType ConnectionStatus => ConnectionStatusType.Informational;

		[System.Obsolete("The property DeviceInfo is obsolete and will be removed in the next version.  Use the MetadataProvider provider property instead. Example: MetadataProvider.GetMetadata<IDeviceInfo>(null)")]
		public IDeviceInfo DeviceInfo { get => _deviceInfo; }

		public IMetadataProvider MetadataProvider => this;

		public ResponseType RType { get => ResponseType.connection; }

		public int? CmdId => null;

		public Protocol.Responses.Errors.ResponseError Error => Errors.ResponseError.NoError;

		public string Result => "{}";

		public override string ToString() => $"{nameof(InformationalConnectionResp)} <Status: {ConnectionStatus}, Info: {_deviceInfo}>";

		#region Dictionary

		/// <summary>
		/// Only the unkeyed IDeviceInfo lookup matches. A null id with T exactly IDeviceInfo
		/// returns the stored record. Any other id, or any other T (including a base interface such
		/// as IMetadata), yields default.
		/// </summary>
		public T? GetMetadata<T>(string? id) where T : IMetadata
		{
			T? returnValue = default(T);

			if (id == null && typeof(T) == typeof(IDeviceInfo))
			{
				returnValue = (T)_deviceInfo;
			}

			return returnValue;
		}

		public IReadOnlyCollection<T> GetMetadata<T>() where T : IMetadata
		{
			// Reuses the keyed lookup with a null id. The result holds one element when T is
			// IDeviceInfo and the stored record is non-null, and is empty otherwise.
			if (this.GetMetadata<T>(null) != null)
			{
				return new ReadOnlyCollection<T>(new List<T> { this.GetMetadata<T>(null)! });
			}
			else
			{
				return new ReadOnlyCollection<T>(new List<T> { });
			}
		}

		public IReadOnlyCollection<IMetadata> GetAllMetadata()
		{
			// The stored record is always the single entry, including when the constructor was
			// given null.
			return new ReadOnlyCollection<IMetadata>(new List<IMetadata> { _deviceInfo });
		}

		#endregion

		private readonly IDeviceInfo _deviceInfo;
	}
}
