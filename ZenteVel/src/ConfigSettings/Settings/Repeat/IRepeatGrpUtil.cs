using System.Collections.Generic;
using ZenteVel.ConfigMng;

namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    /// <summary>
    /// The source of a repeat group: its limits, its item hosts and how its slots are laid out.
    /// </summary>
    public interface IRepeatGrpUtil : ISettingSourceCommon
    {
        ICfgUiHostCons CreateHost(IFindControl Parent, int Position);
        bool ChangeNotification(ICfgUiHostCons Child);
        int MaxNumberOfItems();
        int ItemDataSize();
        string GetCompatibilityShimId();
        List<string> GetBaseSettingsKeys();
        IRepeatTypeHandler GetSubTypeHandler();
        IRepeatGrpFill GetFill(IFindControl Parent);
    }
}
