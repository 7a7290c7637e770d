namespace customizerDriversLib.Entry.Metadata
{
    /// <summary>
    /// Where an image lies in the firmware data, its type, and where its info header sits.
    /// </summary>
    public interface IHexImageSpecMetadata : IMetadata
    {
        DfuImageType? ImageType { get; }

        int? ImageStartAddress { get; }

        int? ImageSize { get; }

        int? InfoHeaderStartAddress { get; }

        int? InfoHeaderSize { get; }
    }
}
