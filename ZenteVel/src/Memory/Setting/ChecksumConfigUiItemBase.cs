using ZenteVel.ConfigSettings.Settings;

namespace ZenteVel.Memory.Setting
{
    /// <summary>
    /// Base of the configuration items that produce or check a memory checksum.
    /// </summary>
    public class ChecksumConfigUiItemBase : ConfigUiItem
    {
    }
}
