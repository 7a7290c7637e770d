using ZenteVel.Memory.Checksum;

namespace ZenteVel.ConfigSettings.Settings.Checksum
{
    /// <summary>
    /// The source of a checksum generator: how and over what the checksum is calculated.
    /// </summary>
    public interface IChecksumGeneratorUtil : ISettingSourceCommon
    {
        IMemChecksum GetChecksumInfo();
    }
}
