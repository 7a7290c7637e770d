using ZenteVel.ConfigMng;

namespace ZenteVel.Setting
{
    /// <summary>
    /// The header of a settings file: the configuration the settings were saved from.
    /// </summary>
    public class SettingsXmlInfo : ConfigXmlInfo
    {
    }
}
