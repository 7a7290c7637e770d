using customizerDriversLib.Entry.Metadata;

namespace customizerDriversLib.Protocol.Responses.Connections
{
    /// <summary>
    /// A change of the device's connection, with the metadata it brings.
    /// </summary>
    public interface IConnectionResp : IResponse
    {
        ConnectionStatusType ConnectionStatus { get; }

        IMetadataProvider MetadataProvider { get; }
    }
}
