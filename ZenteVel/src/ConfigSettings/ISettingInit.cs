using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings;

namespace ZenteVel.ConfigSettings
{
    /// <summary>
    /// An item the tree builder initialises with its host, parent and source.
    /// </summary>
    public interface ISettingInit
    {
        void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource);
    }
}
