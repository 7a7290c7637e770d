/*
 * Shows a chosen subset of child setting groups and lets the user add or remove them. A visible
 * child is shown when at least one setting its group lists in the GroupPickerUtil data source
 * reports Enabled as false or null. The other visible children are offered in an
 * ItemsPickerPopupView through the add command. Removing a shown child writes null into the
 * Standard_Value of each setting its group lists. Init, CanDoDeviceUpdate and the SetInfo Update
 * each rebuild the shown list from scratch, but only once the host has a UiCulture, and the add
 * command's CanExecute tracks whether any children remain unshown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.GUI;
using ZenteVel.Setting;
using ZenteVel.DataHandlers;
using ZenteVel.GUI.Common;



namespace PelvaVio.UiCore {
    public class GroupPickerUiItem : ConfigUiItem, ISettingsChildren, ISettingInit, ISettingsUpdate {
        GroupPickerUtil _groupPickerUtil;
        List<ConfigUiItem> _Children = new List<ConfigUiItem>();
        /// <summary>
        /// _Children holds every child this item owns, while _UiChildren holds one container per
        /// child currently shown and stays null until CreateViewableList first runs.
        /// </summary>
        List<GroupPickerChildContainer> _UiChildren;
        Command _CmdGroupPickerAddChild;
        ItemsPickerPopupView _View;

        public GroupPickerUiItem() { 
            _CmdGroupPickerAddChild = new Command(CmdGroupPickerAddChild, true);
        }

        public List<ConfigUiItem> Children { get { return _Children; } set { _Children = value; } }
        public List<GroupPickerChildContainer> UiChildren { get { return _UiChildren; } }

        public Command CGroupPickerAddChild { get { return _CmdGroupPickerAddChild; } }

        /// <summary>
        /// Clears the shown list, or creates it on the first call, then adds a container for each
        /// visible child whose group is not judged disabled. With 4 children of which 3 pass, 3
        /// containers are added, and the add command stays executable because 3 differs from 4.
        /// </summary>
        void CreateViewableList() {
            if (_UiChildren == null) {
                _UiChildren = new List<GroupPickerChildContainer>();
            }
            else {
                _UiChildren.Clear();
            }
            
            var ChildToShow = new List<ConfigUiItem>();
            foreach (var child in _Children) {
                if (child.IsVisible && !IsGroupDisabled(child.Key)) {
                    ChildToShow.Add(child);
                }
            }
            AddChildrenToView(ChildToShow);
            _CmdGroupPickerAddChild.CanExecute = _UiChildren.Count != _Children.Count;
        }

        /// <summary>
        /// Collects the keys of visible children whose group is judged disabled and that have no
        /// container yet; these are the choices the add popup offers. It reads _UiChildren, so
        /// CreateViewableList must have run first.
        /// </summary>
        List<string> CreateSelectableList() {
            var Selectable = new List<string>();
            foreach (var child in _Children) {
                if (child.IsVisible && IsGroupDisabled(child.Key)) {
                    if (_UiChildren.FindIndex(x => x.Item[0].Key == child.Key) < 0) {
                        //Make sure this child is not in the list yet
                        Selectable.Add(child.Key);
                    }
                }
            }
            return Selectable;
        }

        /// <summary>
        /// Checks to see if this group should be disabled. The group is active as soon as one of the settings it can disable is disabled; only if all of them are enabled is the group disabled.
        /// </summary>
        bool IsGroupDisabled(string GroupKey) {
            var Disabled = true;
            foreach (string key in _groupPickerUtil.GetDisableGroupSettings(GroupKey)) {
                // Each listed key is looked up as a control on the host and read through IGetVal,
                // and a null Enabled value counts the same as false. A group that lists no
                // settings stays judged disabled, since the loop never runs.
                var EnabledVal = (_Host.GetIFindControl().FindControl(key) as IGetVal).GetVal(PropertyId.Enabled);
                if (EnabledVal == null || EnabledVal == new BoolVal(false)) {
                    //If a setting is disabled, this group is active
                    Disabled = false;
                    break;
                }
            }
            return Disabled;
        }

        /// <summary>
        /// Disables all the settings that this setting group would disable if it were active
        /// </summary>
        void DisableChildSettings(string ChildKey) {
            // Goes through each control's ISetVal to null the Standard_Value of every setting the
            // child's group lists.
            foreach (var key in _groupPickerUtil.GetDisableGroupSettings(ChildKey)) {
                (_Host.GetIFindControl().FindControl(key) as ISetVal).SetVal(PropertyId.Standard_Value, null);
            }
        }
        /// <summary>
        /// Each GroupPickerChildContainer gets this as its callback and runs it when the user
        /// removes a shown child. After a removal at least one child is unshown, so adding is
        /// switched back on.
        /// </summary>
        void RemovalNotice(GroupPickerChildContainer ChildToBeRemoved) {
            //Disable Child Settings
            DisableChildSettings(ChildToBeRemoved.Item[0].Key);

            _UiChildren.Remove(ChildToBeRemoved);
            // A new list object replaces the old one before the change notice, so bindings on
            // UiChildren receive a different reference; AddChildrenToView does the same.
            _UiChildren = new List<GroupPickerChildContainer>(_UiChildren);
            NotifyPropertyChanged("UiChildren");
            _CmdGroupPickerAddChild.CanExecute = true;
        }

        void CmdGroupPickerAddChild(){
            var Selectable = CreateSelectableList();

            // The popup reports the keys the user picked back through AddChildResults.
            _View = new ItemsPickerPopupView(Selectable, _Host.UiCulture, AddChildResults);
            _View.Open();
        }

        void AddChildResults(List<string> ChildrenToAdd) {
            AddChildrenToView(ChildrenToAdd);
            // Adding is switched off once every child is shown, and RemovalNotice or a rebuild of the
            // list that hides some switches it back on.
            if (_UiChildren.Count == _Children.Count) {
                //All available children have been added.
                _CmdGroupPickerAddChild.CanExecute = false;
            }
        }

        /// <summary>
        /// Maps each key to the first child in _Children with that key, keeping the order of the
        /// keys, then shows them through the overload below.
        /// </summary>
        void AddChildrenToView(List<string> KeysOfChildrenToShow) {
            var ChildrenToShow = new List<ConfigUiItem>(KeysOfChildrenToShow.Count);
            foreach (var childKey in KeysOfChildrenToShow) {
                ChildrenToShow.Add(_Children.Find(x => x.Key == childKey));
            }
            AddChildrenToView(ChildrenToShow);
        }

        void AddChildrenToView(List<ConfigUiItem> ChildrenToShow) {
            foreach (var child in ChildrenToShow) {
                // Group children get IsExpanded set, so a newly shown group appears expanded.
                if (child is SettingGroupUiItem) {
                    ((SettingGroupUiItem)child).IsExpanded = true;
                }
                _UiChildren.Add(new GroupPickerChildContainer(child, RemovalNotice));
            }
            
            //Update UI
            _UiChildren = new List<GroupPickerChildContainer>(_UiChildren);
            NotifyPropertyChanged("UiChildren");
        }

        #region ISettingsChildren Members
        public List<ConfigUiItem> GetChildren() {
            return _Children;
        }
        #endregion
        #region ISettingsItem Members
        public SettingsGroupDisplay GetDisplayFlags() {
            return SettingsGroupDisplay.HasExpander;
        }
        #endregion

        #region ISettingInit Members
        /// <summary>
        /// The data source must be a GroupPickerUtil, or the cast throws InvalidCastException.
        /// Without a UiCulture the shown list is not built here and stays null until a later
        /// rebuild.
        /// </summary>
        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource) {
            base.Init(Host, Parent, DataSource);
            _groupPickerUtil = (GroupPickerUtil)DataSource;
            if (Host.UiCulture != null) {
                CreateViewableList();
            }
        }
        #endregion

        #region ISettingsUpdate Members

        /// <summary>
        /// Rebuilds the shown list as a side effect, then returns false so the byte-array Update
        /// below is not used.
        /// </summary>
        public bool CanDoDeviceUpdate() {
            if (base.Host.UiCulture != null) {
                CreateViewableList();
            }
            return false;
        }

        /// <summary>
        /// This should never be called if CanDoDeviceUpdate() returns false;
        /// </summary>
        public void Update(byte[] Data) {
            throw new NotImplementedException("CanDoDeviceUpdate() method returned false. This should not be called.");
        }
        /// <summary>
        /// Each settings update rebuilds the shown list, which re-evaluates every group against the
        /// current Enabled values of its settings.
        /// </summary>
        public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData, UpdateMode Mode) {
            if (base.Host.UiCulture != null) {
                CreateViewableList();
            }
        }
        #endregion
    }
}
