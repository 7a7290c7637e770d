/*
 * Represents a group node in the configuration UI tree: it holds child items, tracks whether the
 * view shows it expanded, and answers GetVal property queries with its own visibility and the
 * host's mode, permissions and theme. SetUsabilityExpand opens small child groups only when the
 * tree below is one group level deep. Changing the display index reloads the group through Init
 * and then notifies the host.
 */
using System.Collections.Generic;
using ZenteVel.DataHandlers;
using ZenteVel.GUI;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings.Bool;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings.Text;
using ZenteVel.ConfigSettings.Settings.TextVisual;

namespace PelvaVio.UiCore
{
    public class SettingGroupUiItem : ConfigUiItem, ISettingInit, ISettingsChildren, IGetVal
    {
        #region Fields
        List<ConfigUiItem> _Children = new List<ConfigUiItem>();
        protected bool _IsExpanded;
        #endregion
        #region Member Properties
        /// <summary>
        /// Replacing the list raises a change; adding to or removing from the existing list does
        /// not, since List&lt;T&gt; raises no notifications.
        /// </summary>
        public List<ConfigUiItem> Children
        {
            get { return _Children; }
            set
            {
                _Children = value;
                NotifyPropertyChanged("Children");
            }
        }

        /// <summary>
        /// Used by view to expand or shrink content.  ConfigUiItems themselves have no use for 
        /// this field. 
        /// </summary>
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set 
            {
                // Notifies only on a real change, so setting the same value twice raises no extra
                // event.
                if (value != _IsExpanded)
                {
                    _IsExpanded = value;

                    NotifyPropertyChanged("IsExpanded");
                }
            }
        }		
        #endregion
        #region Method
        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);
        }

        /// <summary>
        /// Only expands, never collapses: a child group that is already expanded stays so. Groups
        /// are opened only when no child group has groups of its own.
        /// </summary>
        internal void SetUsabilityExpand()
        {
            List<SettingGroupUiItem> ChildGroups = GetChildSettingGroups();

            // Verify there are no groups within the groups...
            // There is only one layer of groups to collapse
            bool Collapsable = true;
            foreach (SettingGroupUiItem Item in ChildGroups)
            {
                if (Item.ContainsChildGroups() == true)
                {
                    Collapsable = false;
                    break;
                }
            }

            // If there were no groups within any of these groups...
            // Expand the groups if they contain fewer than seven visible items
            if (Collapsable == true)
            {
                foreach (SettingGroupUiItem Item in ChildGroups)
                {
                    // Fewer than seven visible items opens the group, e.g. 6 visible out of 10
                    // children expands it, while 7 visible does not.
                    if (Item.GetNumOfVisibleChildren() < 7)
                    {
                        Item.IsExpanded = true;
                    }
                }
            }
        }

        public int GetNumOfVisibleChildren()
        {
            int count = 0;
            foreach (ConfigUiItem Item in _Children)
            {
                // Counts only direct children whose IsVisible is true; items inside child groups
                // are not counted.
                if (Item.IsVisible)
                {
                    count++;
                }
            }
            return count;
        }

        internal List<SettingGroupUiItem> GetChildSettingGroups()
        {
            List<SettingGroupUiItem> GroupSettingsList = new List<SettingGroupUiItem>();

            foreach (ConfigUiItem Child in _Children)
            {
                // Matches on the exact runtime type name, so objects of classes derived from
                // SettingGroupUiItem are not treated as groups here or in ContainsChildGroups.
                if (Child.GetType().Name == "SettingGroupUiItem")
                {
                    GroupSettingsList.Add(Child as SettingGroupUiItem);
                }
            }

            return GroupSettingsList;
        }

        internal bool ContainsChildGroups()
        {
            foreach (ConfigUiItem Child in _Children)
            {
                if (Child.GetType().Name == "SettingGroupUiItem")
                {
                    return true;
                }
            }

            return false;
        }

        public override bool ChangeDisplayIndex(string NewIndex)
        {
            if (NewIndex != DisplayIndex)
            {
                DisplayIndex = NewIndex;

                // Order matters: the data source moves to the new index before Init runs with it,
                // and the host is notified only after the reload.
                _SetSrc.UpdateDisplayIndex(NewIndex);

                Init(Host, Parent, _SetSrc);

                Host.ChangeNotification(this);
                return true;
            }
            // The same index returns false without reloading.
            return false;
        }

        public List<ConfigUiItem> GetChildren()
        {
            // Returns the live list, not a copy.
            return _Children;
        }

        public SettingsGroupDisplay GetDisplayFlags()
        {
            // no flags for this.
            return SettingsGroupDisplay.None;

        }

        public Val GetVal(PropertyId Property)
        {
            switch (Property)
            {
                case PropertyId.Standard_Visibility:
                    // Visible items report Visible and hidden ones Collapsed.
                    return new VisibilityVal(_IsVisible ? Visibility.Visible : Visibility.Collapsed);
                case PropertyId.AdvModeIsActive:
                    return new BoolVal(Host.IsAdvancedModeActive);
                case PropertyId.PermissionCodes:
                    return new PermissionCodesVal(Host.ActivePermissionCodes);
                case PropertyId.ThemeId:
                    return new KeyVal(Host.ThemeId);
                default:
                    // Any other property yields null, which callers must handle.
                    return null;
            }
        }


        #endregion
    }    
}
