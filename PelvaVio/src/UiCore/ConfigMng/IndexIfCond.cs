using System.Xml.Linq;
using PelvaVio.UiCore.Evaluation;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings;

namespace PelvaVio.UiCore.ConfigMng
{
    /// <summary>
    /// The factories of a childless condition element that switches other settings to another
    /// display:
    /// &lt;IndexIfCond Key="..." Setting="Mode" Property="SettingsListCollectionValue" Op="EqualToAny" Value="Fan" Target="Temp,Rate" Index="1"/&gt;
    /// Setting, Property, Op and Value form a condition as in a trigger (TriggerGroups); while it
    /// holds, the host gives each Target the display Index. The item has no source.
    /// </summary>
    public class IndexIfCond : ConfigSet
    {
        public IndexIfCond()
        {
            Setting = (Name, Key, Element, InstId) => new Condition(Key, Element);
            Utility = (UiItem, ConfigInfo, DisplaySource, KeySource, SenderTableSource, Ui) => null;
        }

        /// <summary>
        /// The hidden item an IndexIfCond element becomes in the tree.
        /// </summary>
        public class Condition : ConfigUiItem
        {
            private readonly XElement _Element;

            public Condition(string Key, XElement Element)
            {
                _Key = Key;
                _Element = Element;
                _IsVisible = false;
            }

            /// <summary>
            /// When the condition holds, changes the display index of the targets found through
            /// Host; true when one changed.
            /// </summary>
            internal bool Apply(IFindControl Host)
            {
                bool changed = false;
                if (TriggerGroups.IsMet(Host, ConfigSource.GetAttribute(_Element, "Setting"), _Element))
                {
                    foreach (string target in (ConfigSource.GetAttribute(_Element, "Target") ?? "").Split(','))
                    {
                        ConfigUiItem item = Host.FindControl(target);
                        changed |= item != null && item.ChangeDisplayIndex(ConfigSource.GetAttribute(_Element, "Index"));
                    }
                }
                return changed;
            }
        }
    }
}
