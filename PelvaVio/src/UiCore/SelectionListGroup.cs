using System.Collections.Generic;
using ZenteVel.ConfigMng;
using ZenteVel.Logging;

namespace PelvaVio.UiCore
{
    /***************************************************************************
     //Holds a group of settings that belong to a unique "Host" scope type
     ***************************************************************************/
    public class SelectionListGroup
    {
        // This host is the internal group scope, i.e a unique scope. It holds a 
        // list of Settinglist that belong to the scope.
        private readonly IConfigUiHostH _Host;
        private readonly List<SelectionList> _SelectionTypes = new List<SelectionList>();
        /// <summary>
        /// A static registry shared by all instances. Groups are only ever added here, never
        /// removed.
        /// </summary>
        private static readonly List<SelectionListGroup> _SelGroup = new List<SelectionListGroup>();

        public static void Add(SelectionListGroup Group)
        {
            _SelGroup.Add(Group);
        }

        /// <summary>
        /// Adds SetList to the SelectionList with the same key in the nearest matching scope, at
        /// most once, and returns that list. Returns null when the list has no selection key or no
        /// scope holds that key.
        /// </summary>
        internal static SelectionList Register(SettingList SetList)
        {
            string key = SetList.ListUtil.GetSelectionListKey();

            if (key == null)
            {
                return null;
            }

            SelectionListGroup grp = FindParentGroup(SetList.Host, key);

            if (grp == null)
            {
                return null;
            }

            foreach (SelectionList list in grp.SelectionTypes)
            {
                if (list.Key.Equals(key, System.StringComparison.Ordinal))
                {
                    if (list.Members.IndexOf(SetList) == -1)
                    {
                        list.Members.Add(SetList);
                    }
                    return list;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks from the host's level up through its parents. At each level it looks for a group
        /// whose host matches and that holds a list with this key, so the nearest scope wins. The
        /// Fatal log calls below only log and do not stop execution, except that a host with no
        /// starting level gives null.
        /// </summary>
        private static SelectionListGroup FindParentGroup(IConfigUiHost HostToMatch, string SettingListKey)
        {
            if (HostToMatch == null)
                Log.Logger.LogEvent(LogEventType.Fatal, 0, "SelectionListGroup>FindParentGroup: HostToMatch argument is null");

            if (SettingListKey == null)
                Log.Logger.LogEvent(LogEventType.Fatal, 0, "SelectionListGroup>FindParentGroup: SettingListKey argument is null");

            if (_SelGroup.Count == 0)
            {
                Log.Logger.LogEvent(LogEventType.Debug, 0, "SelectionListGroup>FindParentGroup: selection group is empty.");
                return null;
            }

            SelectionListGroup grpFound = null;

            if (_SelGroup[0]._Host == null)
                Log.Logger.LogEvent(LogEventType.Fatal, 0, "SelectionListGroup>FindParentGroup: _SelGroup[0]._Host cannot be null.");

            // The starting level is obtained through the host of the first registered group.
            IConfigUiHostH currentHost = _SelGroup[0]._Host.GetHostH(HostToMatch);

            if (currentHost == null)
            {
                Log.Logger.LogEvent(LogEventType.Fatal, 0, "SelectionListGroup>FindParentGroup: currentHost cannot be null.");
                return null;
            }

            do
            {
                foreach (SelectionListGroup selGrp in _SelGroup)
                {
                    if (selGrp._Host == null)
                        Log.Logger.LogEvent(LogEventType.Fatal, 0, "SelectionListGroup>FindParentGroup: selGrp._Host cannot be null.");

                    if (selGrp._Host.IsMatch(currentHost))
                    {
                        if (selGrp._SelectionTypes == null)
                            Log.Logger.LogEvent(LogEventType.Fatal, 0, "SelectionListGroup>FindParentGroup: selGrp._SelectionTypes cannot be null.");

                        foreach (SelectionList list in selGrp._SelectionTypes)
                        {
                            if (list.Key == null)
                                Log.Logger.LogEvent(LogEventType.Fatal, 0, "SelectionListGroup>FindParentGroup: list.Key cannot be null.");

                            if (list.Key == SettingListKey)
                            {
                                grpFound = selGrp;
                                break;
                            }
                        }
                        if (grpFound != null)
                        {
                            break;
                        }
                    }
                }
                // Moves up one level even after a match. The loop condition then ends the search.
                currentHost = currentHost.GetParent();
            }
            while ((currentHost != null) && (grpFound == null));

            return grpFound;
        }

        public SelectionListGroup(IConfigUiHostH Host)
        {
            _Host = Host;
        }

        public List<SelectionList> SelectionTypes => _SelectionTypes;
    }
}
