/*
 * Reads one selection-list definition from XML (found through the key source by `_Key`) and
 * coordinates selections across the SettingLists that share it. `Init` must run before any XML
 * lookup, because every helper reads through `_KeySrc` and pair values are converted with
 * `_triggerHost`. `CrossListSel` and `GetListThatSelectsListItem` walk `Members`, which
 * `SelectionListGroup.Register` fills without duplicates, and they skip lists named in the
 * `ExclusiveExceptions` attribute. That exception list and the `LoneSelection` keys are read once,
 * on first use, and cached. The pair and item builders turn `Pair` and `Heading` elements into
 * `ListPair` values or `SettingListItemBase` objects.
 */
using PelvaVio.UiCore.DataHandlers;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System;
using ZenteVel.ConfigSettings.Settings.List;
using ZenteVel.Memory;
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;

namespace PelvaVio.UiCore
{
    /***************************************************************************
     //Manage settings that belong to a selection list group
     ***************************************************************************/
    public class SelectionList : ISelectionList
    {
        #region Variables
        /// <summary>
        /// Key of the selection-list definition; the pair, type, empty-selection and exception
        /// lookups all pass it to the key source.
        /// </summary>
        private string _Key;
        /// <summary>
        /// Set only by `Init`; every XML lookup dereferences it, so calling those methods before
        /// `Init` throws `NullReferenceException`.
        /// </summary>
        private ISettingKeySource _KeySrc;
        /// <summary>
        /// Passed to the data-handler conversion in `ResolvePairValueBytes`; `Init` rejects null
        /// for it.
        /// </summary>
        private IFindControl _triggerHost;
        /// <summary>
        /// SettingLists sharing this selection list; exclusivity and cross-list lookups iterate it
        /// in insertion order.
        /// </summary>
        private List<SettingList> _Members = new List<SettingList>();
        /// <summary>
        /// Cache of the `ExclusiveExceptions` list keys, filled on the first `IsExcepted` call and
        /// not refreshed afterwards.
        /// </summary>
        private List<string> _GlobalIgnoreKeys;
        /// <summary>For lists that dictate that one of the pair be 'true'. Contains all of the
        /// pairs that have LoneSelection="true"</summary>
        private List<string> _ListLoners;
        #endregion

        #region Property
        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        internal List<SettingList> Members
        {
            get { return _Members; }
            set { _Members = value; }
        }
        #endregion

        #region public Members
        /// <summary>
        /// `keySrc` is stored without a null check, unlike the trigger host.
        /// </summary>
        public void Init(ISettingKeySource keySrc, IFindControl triggerEvaluationHost)
        {
            if (triggerEvaluationHost == null) { throw new ArgumentNullException(nameof(triggerEvaluationHost)); }

            _KeySrc = keySrc;
            _triggerHost = triggerEvaluationHost;
        }

        /// <summary>
        /// Only deselects, and always returns true. Example: members L1, L2, L3 with L3 listed in
        /// `ExclusiveExceptions`; selecting exclusive item "A" in L1 calls `L2.MakeSelection("A",
        /// false)` and leaves L3 alone. If L1 itself is excepted, nothing changes.
        /// </summary>
        internal bool CrossListSel(string listItemKey, SettingList parent, bool isSelected, bool isExclusive)
        {
            // Deselecting never affects other lists, so no cross-list work is needed.
            if (!isSelected)
            {
                return true;
            }

            //If isExclusive is set for the pair, then deselect it for all other groups in
            //the SelectionList that it is a member of.
            if (isExclusive && !IsExcepted(parent))
            {
                foreach (SettingList set in _Members)
                {
                    if (parent != set && !IsExcepted(set))
                    {
                        set.MakeSelection(listItemKey, false);
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Returns the key of the first other non-excepted member, in `Members` order, that has the
        /// item selected; returns null when none does or when the parent list is excepted.
        /// </summary>
        public string GetListThatSelectsListItem(string listItemKey, SettingList parent)
        {
            if (parent == null) { throw new ArgumentNullException(nameof(parent)); }

            string list = null;

            //Find another group in the SelectionList that has the item selected. Except for the groups that
            //have the exception tag!
            if (!IsExcepted(parent))
            {
                foreach (SettingList set in _Members)
                {
                    if (parent != set && !IsExcepted(set))
                    {
                        if (set.SelectedItems.Contains(listItemKey))
                        {
                            list = set.Key;
                            break;
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// An iterator, so the XML is read when enumeration starts, not at the call; it yields
        /// nothing when the key is unknown or has no pairs.
        /// </summary>
        public IEnumerable<ListPair> GetAllItems()
        {
            List<XElement> pairs = GetAllPairs(_Key);
            if (pairs == null)
            {
                yield break;
            }

            foreach (XElement item in pairs)
            {
                yield return CreateListItem(item);
            }
        }

        /// <summary>
        /// Because this is an iterator, the null check on `keys` throws only when enumeration
        /// begins. Results follow the XML order, not the order of `keys`, and duplicate keys do not
        /// duplicate results.
        /// </summary>
        public IEnumerable<ListPair> GetItems(List<string> keys)
        {
            if (keys == null) { throw new ArgumentNullException(nameof(keys)); }

            List<XElement> pairs = GetAllPairs(_Key);
            if (pairs == null)
            {
                yield break;
            }

            foreach (XElement item in pairs)
            {
                string key = ConfigSource.GetAttribute(item, "Key");
                // Linear scan of `keys` for every pair.
                if (keys.Any(sKey => sKey == key))
                {
                    yield return CreateListItem(item);
                }
            }
        }

        /// <summary>
        /// Builds a `ListPair` from the pair's `Key` attribute, its value bytes, and two flags that
        /// count as true only for the text "true" in any letter case.
        /// </summary>
        private ListPair CreateListItem(XElement pair)
        {
            string pairKey = ConfigSource.GetAttribute(pair, "Key");
            byte[] bytes = ResolvePairValueBytes(pair);

            string exclStr = ConfigSource.GetAttribute(pair, "Exclusive");
            // Case-insensitive here, so `Exclusive="TRUE"` gives true; `IsExclusive` below accepts
            // only exact "True".
            bool isExclusive = exclStr != null && exclStr.Equals("true", StringComparison.OrdinalIgnoreCase);

            string loneStr = ConfigSource.GetAttribute(pair, "LoneSelection");
            bool isLoneSelection = loneStr != null && loneStr.Equals("true", StringComparison.OrdinalIgnoreCase);

            return new ListPair(pairKey, bytes, isExclusive, isLoneSelection);
        }

        /// <summary>
        /// A `Value` attribute takes precedence; otherwise the children of a `Value` element act as
        /// data handlers. With neither, the result is null.
        /// </summary>
        private byte[] ResolvePairValueBytes(XElement pair)
        {
            byte[] bytes = null;

            string valueAttr = ConfigSource.GetAttribute(pair, "Value");
            if (valueAttr != null)
            {
                // The Pair uses an old attribute (Value="X"), just in case there are custom controllers.
                bytes = new BitStream(valueAttr).PeekAll();
            }
            else
            {
                XElement valueElement = pair.Element("Value");
                // A missing `Value` element becomes an empty handler list, so `bytes` stays null.
                List<XElement> handlers = valueElement != null ? valueElement.Elements().ToList() : new List<XElement>();

                if (handlers.Count > 0)
                {
                    DataHandlerFactory d = new DataHandlerFactory(handlers);
                    // The handler result is evaluated against the trigger host, turned into bytes,
                    // and read back in full through a `BitStream`.
                    bytes = new BitStream(ValConvert.ToByteArray(d.Convert(null, _triggerHost, null))).PeekAll();
                }
            }

            return bytes;
        }

        /// <summary>
        /// Returns 0 both for an unknown key and for a list with no `Pair` elements.
        /// </summary>
        public int GetNumOfSettingListItems()
        {
            int numOfItems = 0;

            List<XElement> pairs = GetAllPairs(_Key);
            if (pairs != null)
            {
                numOfItems = pairs.Count;
            }

            return numOfItems;
        }

        /// <summary>
        /// Unlike `CreateListItem`, matches only the exact attribute text "True"; an unknown pair
        /// gives false.
        /// </summary>
        public bool IsExclusive(string PairKey)
        {
            XElement PairXml = GetPairXml(_Key, PairKey);
            if (PairXml == null)
            {
                return false;
            }

            if (ConfigSource.GetAttribute(PairXml, "Exclusive") == "True")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Anything other than the exact text "Multiple", including a missing key element or Type
        /// attribute, gives Exclusive.
        /// </summary>
        public SelectionListType GetSelListType()
        {
            // Get the Key element from the xml file
            XElement keyXml = _KeySrc.GetKeyXml(_Key);
            if (keyXml == null)
            {
                return SelectionListType.Exclusive;
            }

            XElement selectionListElem = keyXml.Element("SelectionList");
            string selType = ConfigSource.GetAttribute(selectionListElem, "Type");
            if (selType == null)
            {
                return SelectionListType.Exclusive;
            }

            if (selType == "Multiple")
            {
                return SelectionListType.Multiple;
            }

            return SelectionListType.Exclusive;
        }

        /// <summary>
        /// Reads items by `SetLst.SelLst.Key`, not `_Key`. Returns null when there are no items;
        /// every descendant is visited, but only `Pair` and `Heading` elements produce entries, and
        /// others are skipped.
        /// </summary>
        internal List<SettingListItemBase> ConstructListItems(SettingList SetLst)
        {
            List<SettingListItemBase> SetLstItms = new List<SettingListItemBase>();

            // If there are no List Items, i.e., we have no list, then return a null list.
            List<XElement> xmlListItms = GetAllListItems(SetLst.SelLst.Key);
            if (xmlListItms == null)
            {
                return null;
            }

            foreach (XElement itemXml in xmlListItms)
            {
                switch (itemXml.Name.LocalName)
                {
                    case "Pair":
                        SettingListItem item = new SettingListItem
                        {
                            Key = GetPairKey(itemXml),
                            Alias = GetPairAlias(itemXml)
                        };

                        // Each item is initialised with the owning list's host and the list
                        // itself.
                        item.Init(SetLst.Host, SetLst, null);
                        SetLstItms.Add(item);
                        break;

                    case "Heading":
                        SettingListItemHeading Heading = new SettingListItemHeading
                        {
                            Key = GetPairKey(itemXml)
                        };

                        Heading.Init(SetLst.Host, SetLst, null);
                        SetLstItms.Add(Heading);
                        break;
                }
            }

            return SetLstItms;
        }

        /// <summary>
        /// Splits `EmptySelection` on commas without trimming, so "A, B" yields "A" and " B"; a
        /// missing or empty attribute gives an empty list.
        /// </summary>
        public IList<string> GetEmptySelection()
        {
            List<string> ret = new List<string>();

            string emptySel = GetEmptySelString(Key);
            if (emptySel == null)
            {
                return ret;
            }

            ret.AddRange(emptySel.Split(','));
            return ret;
        }

        /// <summary>
        /// Computed on the first call and cached; later changes in the XML are not seen.
        /// </summary>
        public IList<string> GetLoners()
        {
            if (_ListLoners == null)
            {
                _ListLoners = GetSelectionListLoners(Key);
            }
            return _ListLoners;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Collects pairs and headings at any depth under `Pairs`; returns null for an unknown key
        /// or when nothing is found, rather than an empty list.
        /// </summary>
        private List<XElement> GetAllListItems(string Key)
        {
            // Get the Key element from the xml file
            XElement keyXml = _KeySrc.GetKeyXml(Key);
            if (keyXml == null)
            {
                return null;
            }

            // Get all the items (pairs and headings) of the selection list
            List<XElement> ListItems = keyXml.Element("SelectionList").Element("Pairs").Descendants().Select(c => c).ToList();

            if (ListItems.Count != 0)
            {
                return ListItems;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the attribute is absent or empty, so callers see one "no value" case.
        /// </summary>
        private string GetEmptySelString(string Key)
        {
            // Get the Key element from the xml file
            XElement keyXml = _KeySrc.GetKeyXml(Key);
            if (keyXml == null)
            {
                return null;
            }

            XElement selectionListElem = keyXml.Element("SelectionList");

            XAttribute emptySelections = selectionListElem.Attribute("EmptySelection");

            if (emptySelections == null || string.IsNullOrEmpty(emptySelections.Value))
            {
                return null;
            }

            return emptySelections.Value;
        }

        /// <summary>
        /// Get the keys of all pairs that have the LoneSelection flag
        /// </summary>
        private List<string> GetSelectionListLoners(string SelectionListKey)
        {

            List<XElement> Pairs = GetAllPairs(SelectionListKey);
            if (Pairs == null)
            {
                return new List<string>();
            }

            List<string> ItemLoner = new List<string>();
            foreach (XElement Item in Pairs)
            {
                string TempLoner = ConfigSource.GetAttribute(Item, "LoneSelection");
                if (TempLoner != null)
                {
                    // Ordinal and case-sensitive: "true" or "TRUE" are not counted as loners here,
                    // although `CreateListItem` accepts them.
                    if (TempLoner.Equals("True", StringComparison.Ordinal))
                    {
                        ItemLoner.Add(ConfigSource.GetAttribute(Item, "Key"));
                    }
                }
            }
            return ItemLoner;
        }

        /// <summary>
        /// Get the keys of the lists that are Exclusive exceptions (e.g., Exclusive pair can be selected in more than one list)
        /// </summary>
        private List<string> GetExclusiveExceptions(string SelectionListKey)
        {
            XElement KeyXml = _KeySrc.GetKeyXml(SelectionListKey);

            if (KeyXml == null)
            {
                return new List<string>();
            }

            XElement selectionListElem = KeyXml.Element("SelectionList");
            string exceptionsStr = ConfigSource.GetAttribute(selectionListElem, "ExclusiveExceptions");

            if (exceptionsStr == null)
            {
                return new List<string>();
            }

            // No trimming: "L1, L2" stores " L2", which will not match a list keyed "L2" in the
            // ordinal comparison of `IsExcepted`.
            return new List<string>(exceptionsStr.Split(','));
        }

        private static string GetPairKey(XElement PairElement)
        {
            return ConfigSource.GetAttribute(PairElement, "Key");
        }

        private static string GetPairAlias(XElement PairElement)
        {
            return ConfigSource.GetAttribute(PairElement, "Alias");
        }

        /// <summary>
        /// Like `GetAllListItems`, but keeps only `Pair` elements; returns null instead of an empty
        /// list.
        /// </summary>
        private List<XElement> GetAllPairs(string Key)
        {

            // Get the Key element from the xml file
            XElement KeyXml = _KeySrc.GetKeyXml(Key);

            if (KeyXml == null)
            {
                return null;
            }

            // Get all the pairs of the group otherwise return null
            List<XElement> ListItems = KeyXml.Element("SelectionList").Element("Pairs").Descendants("Pair").Select(c => c).ToList();

            if (ListItems.Count != 0)
            {
                return ListItems;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first `Pair` whose `Key` matches ordinally, or null when there is none.
        /// </summary>
        private XElement GetPairXml(string Key, string PairKey)
        {

            // Get the Key element from the xml file
            XElement KeyXml = _KeySrc.GetKeyXml(Key);
            if (KeyXml == null) { return null; }

            List<XElement> Pair = KeyXml.Element("SelectionList").Element("Pairs").Descendants("Pair").Where
            (
                c => c.Attribute("Key").Value.Equals(PairKey, StringComparison.Ordinal)
            ).ToList();

            if (Pair.Count != 0)
            {
                return Pair.First();
            }

            return null;
        }

        /// <summary>
        /// True when the list's key appears, by ordinal comparison, in the cached exception keys of
        /// this selection list.
        /// </summary>
        private bool IsExcepted(SettingList Item)
        {
            if (_GlobalIgnoreKeys == null)
            {
                _GlobalIgnoreKeys = GetExclusiveExceptions(_Key);
            }

            foreach (string str in _GlobalIgnoreKeys)
            {
                if (str.Equals(Item.Key, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
