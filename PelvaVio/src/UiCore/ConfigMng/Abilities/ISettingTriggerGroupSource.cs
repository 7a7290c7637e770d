using System.Collections.Generic;
using System.Xml.Linq;

namespace PelvaVio.UiCore.ConfigMng.Abilities
{
    /// <summary>
    /// The TriggerGroup elements under a Key's Triggers; empty when there are none.
    /// </summary>
    public interface ISettingTriggerGroupSource
    {
        List<XElement> GetAllTriggerGroups(string Key);
    }
}
