using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Checksum;

namespace ZenteVel.Memory.Setting
{
    /// <summary>
    /// Configuration item that holds the checksum definition of a memory map; VerifyChecksum finds
    /// it by key.
    /// </summary>
    public class ChecksumGenerator : ChecksumConfigUiItemBase, ISettingInit
    {
        public ChecksumGenerator()
            : base()
        {
        }

        public new IChecksumGeneratorUtil SetSrc
        {
            get { return (IChecksumGeneratorUtil)_SetSrc; }
        }
    }
}
