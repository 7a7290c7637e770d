using System.Collections.Generic;
using ZenteVel.ConfigSettings.Settings;

namespace ZenteVel.ConfigSettings
{
    /// <summary>
    /// An item that holds other items.
    /// </summary>
    public interface ISettingsChildren
    {
        List<ConfigUiItem> GetChildren();
        SettingsGroupDisplay GetDisplayFlags();
    }
}
