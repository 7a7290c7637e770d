using customizerDriversLib.Utility;

namespace customizerDriversLib.Entry.Metadata
{
    /// <summary>
    /// Fields of a firmware image's info header.
    /// </summary>
    public interface IFwHeaderMetadata : IMetadata
    {
        int? ImgPlatform { get; }

        RefParam<string> ImgFirmwareVersion { get; }
    }
}
