/*
 * Holds one ConfigUiItem for a group picker and exposes a command. When run, the command passes
 * this container to the removal callback given at construction, leaving the actual removal to the
 * owner.
 */
using System;
using System.Collections.Generic;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.GUI;

namespace PelvaVio.UiCore
{
    public class GroupPickerChildContainer
    {
        private ConfigUiItem _Item;
        private bool _IsVisible;
        private Action<GroupPickerChildContainer> _RemovalNotice;
        private Command _CmdGroupPickerRemoveChild;
        public GroupPickerChildContainer(ConfigUiItem Item, Action<GroupPickerChildContainer> RemovalNotice)
        {
            _Item = Item;
            _RemovalNotice = RemovalNotice;
            _CmdGroupPickerRemoveChild = new Command(CmdGroupPickerRemoveChild, true);
        }

        public List<ConfigUiItem> Item
        {
            get
            {
                // A new one-element list is built on every read, so callers that change the list
                // do not affect the held item.
                return new List<ConfigUiItem>() { _Item };
            }
        }

        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }

            set
            {
                // The setter only stores the flag; no change notification is raised.
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                }
            }
        }

        public Command CGroupPickerRemoveChild
        {
            get { return _CmdGroupPickerRemoveChild; }
        }

        void CmdGroupPickerRemoveChild()
        {
            _RemovalNotice(this);
        }
    }
}
