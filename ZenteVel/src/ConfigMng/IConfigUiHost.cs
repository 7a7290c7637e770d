using System.Collections.Generic;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.GUI;

namespace ZenteVel.ConfigMng
{
    /// <summary>
    /// The host that owns a tree of configuration items. Items reach it only through this
    /// interface. UiCulture is null for a headless host.
    /// </summary>
    public interface IConfigUiHost
    {
        UiCulture UiCulture { get; }
        bool IsAdvancedModeActive { get; }
        ICollection<int> ActivePermissionCodes { get; }
        string ThemeId { get; }

        /// <summary>Never null.</summary>
        IFindControl GetIFindControl();

        /// <summary>
        /// Called after every value change of an item; true when anything else changed in turn.
        /// </summary>
        bool ChangeNotification(ConfigUiItem Item);
    }
}
