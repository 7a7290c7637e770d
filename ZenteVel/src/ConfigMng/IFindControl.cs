using ZenteVel.ConfigSettings.Settings;

namespace ZenteVel.ConfigMng
{
    /// <summary>
    /// Finds a configuration item by its key; null for an unknown key.
    /// </summary>
    public interface IFindControl
    {
        ConfigUiItem FindControl(string Key);
    }
}
