/*
 * Represents a terminated connection as a fixed, stateless response with status Terminate, a
 * connection response type, no command id, no error and an empty JSON object as Result. Each read
 * of MetadataProvider creates a new EmptyMetadataProvider, and each read of the obsolete
 * DeviceInfo creates a new default DeviceInfo.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using customizerDriversLib.Entry.Metadata;

namespace customizerDriversLib.Protocol.Responses.Connections
{
	public class TerminatedConnectionResp : IConnectionResp
	{
		public TerminatedConnectionResp() {}

		public ConnectionStatusType ConnectionStatus => ConnectionStatusType.Terminate;

		[System.Obsolete("The property DeviceInfo is obsolete and will be removed in the next version.  Use the MetadataProvider provider property instead. Example: MetadataProvider.GetMetadata<IDeviceInfo>(null)")]
		public IDeviceInfo DeviceInfo => new DeviceInfo();

		public IMetadataProvider MetadataProvider => new EmptyMetadataProvider();

		public ResponseType RType { get => ResponseType.connection; }

		public int? CmdId => null;

		public Protocol.Responses.Errors.ResponseError Error => Errors.ResponseError.NoError;

		public string Result => "{}";

		public override string ToString() => $"{nameof(TerminatedConnectionResp)}";
	}
}
