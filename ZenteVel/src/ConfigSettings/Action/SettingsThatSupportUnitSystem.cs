/*
 * Pass it to a host's Visit, then read Settings for the matching items in visit order.
 */
using System.Collections.Generic;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings;

namespace ZenteVel.ConfigSettings.Action
{
    /// <summary>
    /// Collects every visited item, group or leaf, whose units follow the unit system.
    /// </summary>
    public class SettingsThatSupportUnitSystem : IVisitConfigHost
    {
        /// <summary>
        /// It is never cleared, so reusing this visitor appends to earlier results.
        /// </summary>
        private readonly List<IActChangeUnitSystem> _Settings = new List<IActChangeUnitSystem>();

        /// <summary>
        /// Exposes the live list, not a copy.
        /// </summary>
        public IEnumerable<IActChangeUnitSystem> Settings
        {
            get { return _Settings; }
        }

        public void VistedStarted(IConfigUiHost Host, ConfigXmlInfo Info)
        {
        }

        public void Visit(ConfigUiItem Item)
        {
            Add(Item);
        }

        /// <summary>
        /// Adding at group start puts each group before its children.
        /// </summary>
        public void GroupStarted(ConfigUiItem Item)
        {
            Add(Item);
        }

        public void GroupEnded(ConfigUiItem Item)
        {
        }

        public void VisitEnded()
        {
        }

        private void Add(ConfigUiItem Item)
        {
            if (Item is IActChangeUnitSystem setting)
            {
                _Settings.Add(setting);
            }
        }
    }
}
