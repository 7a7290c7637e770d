using System.Collections.Generic;
using ZenteVel.ConfigSettings;

namespace ZenteVel.Units
{
    /// <summary>
    /// The source of a unit coordinator: the keys of the settings it drives.
    /// </summary>
    public interface IUnitCoordinatorUtil : ISettingSourceCommon
    {
        List<string> GetSettingKeys();
    }
}
