/*
 * Holds a configuration setting whose value is a set of selected list-item keys, and the item and
 * numeric helper types it works with. The committed selection in _SelectedItems comes in from four
 * places: device bytes decoded by Update(byte[]), a saved settings entry parsed by Update(SetInfo,
 * ...), the selection window and modifiers going through MakeSelection, and SetVal. It goes out
 * through GetLowLevelData and GetSettingsDictionary. Candidate selections are edited on a separate
 * collection, checked with CheckAndMakeSelection/CheckSelections, and then stored, with the header
 * text rebuilt and the host notified. Init must run before any other member, because it creates
 * the hidden list, the shared SelectionList and the starting selection.
 */
using PelvaVio.UiCore.Settings.List.Errors;
using ZenteVel.ConfigErrorInfo;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.List;
using ZenteVel.DataHandlers;
using ZenteVel.GUI;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using PelvaVio.UiCore.ConfigMng;

namespace PelvaVio.UiCore
{
    /// <summary>
    /// Never edits the committed selection in place. Each change builds a new list, and
    /// CommitSelection or one of the Update overloads replaces _SelectedItems with it.
    /// </summary>
    public class SettingList : ZenteVel.ConfigSettings.Settings.ConfigUiItem, ISettingInit, ZenteVel.ConfigSettings.ISettingsGetData, ISettingsGetDictionary, ZenteVel.ConfigSettings.ISettingsUpdate, IGetVal, ISetVal
    {
        /// <summary>
        /// Set in Init by casting the data source. Supplies the list type, block size, list
        /// constant, maximum count, defaults and modifiers.
        /// </summary>
        private ListUtility _ListUtil;
        /// <summary>
        /// Returned by SelectionListGroup.Register in Init. It answers the exclusive, loner,
        /// empty-selection and cross-list questions for this list.
        /// </summary>
        private SelectionList _SelLst;
        /// <summary>
        /// The committed selection. It starts as the enabled defaults in Init and is replaced, not
        /// mutated, on every change.
        /// </summary>
        private List<string> _SelectedItems;
        /// <summary>
        /// Keys hidden by "Hide" modifiers. It is created in Init, so it is null before Init runs.
        /// A hidden key can stay selected, and CheckSelections reports it.
        /// </summary>
        private List<string> _HiddenItems;
        /// <summary>
        /// Header text built by CreateHeaderText. It is null when nothing is selected and is cut to
        /// 35 characters plus "..." when longer.
        /// </summary>
        private string _SelectionText;
        /// <summary>
        /// Taken from ListUtil.GetMaxItems. CheckSelections applies the limit only when it is above
        /// zero.
        /// </summary>
        private int _MaxAllowedSelections;
        private Command _CSetListOpenView;

        #region properties

        /// <summary>
        /// Returns the live committed list, not a copy. Copy it before handing it to code that
        /// edits its argument.
        /// </summary>
        public List<string> SelectedItems
        {
            get { return _SelectedItems; }
        }


        public ListUtility ListUtil
        {
            get { return _ListUtil; }
        }

        #endregion properties

        #region internalProperties

        public SelectionList SelLst
        {
            get { return _SelLst; }
            set { _SelLst = value; }
        }


        public String SelectionText
        {
            get { return this._SelectionText; }
        }


        public Command CSetListOpenView
        {
            get { return this._CSetListOpenView; }
        }

        #endregion internalProperties

        public SettingList()
            : base()
        {
            // The command opens the item selection window through CmdSetListOpenView.
            _CSetListOpenView = new Command(this.CmdSetListOpenView, true);
        }

        #region Processing Functions
        /// <summary>
        /// Applies each key in turn to a fresh list and then replaces the contents of the caller's
        /// collection with the result. For example, on an exclusive list the input {A, B} comes
        /// back as {B}. The returned errors come from the last call, and that call checks the whole
        /// accumulated list.
        /// </summary>
        public IEnumerable<IListSettingError> CheckAndMakeSelections(ICollection<string> selectionsToCheck)
        {
            if (selectionsToCheck == null)
            {
                throw new ArgumentNullException("selectionsToCheck");
            }

            List<string> MadeSelection = new List<string>();
            IEnumerable<IListSettingError> Errors = new List<IListSettingError>();

            if (selectionsToCheck.Count == 0)
            {
                // A null key and null flag make no edit, so an empty input only gets the list's
                // empty selection and a check.
                Errors = CheckAndMakeSelection(null, null, MadeSelection);
            }
            else
            {
                foreach (string sel in selectionsToCheck)
                {
                    Errors = CheckAndMakeSelection(sel, true, MadeSelection);
                }
            }
            // Rewriting the input in place is what lets Update(byte[]) keep the normalized list in
            // CurrentSelectedItems after the check.
            selectionsToCheck.Clear();
            foreach (string s in MadeSelection)
            {
                selectionsToCheck.Add(s);
            }
            return Errors;
        }


        /// <summary>
        /// With isSelected null nothing is edited, true adds the key and false removes it. The
        /// result is left in currentSelections and then checked. Adding a key that is already
        /// present adds it again, which is why MakeSelection rejects that case first.
        /// </summary>
        public IEnumerable<IListSettingError> CheckAndMakeSelection(string itemKey, bool? isSelected, ICollection<string> currentSelections)
        {
            if (currentSelections == null)
            {
                throw new ArgumentNullException("currentSelections");
            }

            if (isSelected != null)
            {
                if ((bool)isSelected)
                {
                    // On an exclusive list a newly selected key replaces everything else.
                    if (_SelLst.GetSelListType() == SelectionListType.Exclusive)
                    {
                        currentSelections.Clear();
                        currentSelections.Add(itemKey);
                    }
                    else
                    {
                        currentSelections.Add(itemKey);
                        // With loners {N}: adding N to {A, B} leaves {N}, and adding A to {N}
                        // gives {N, A}, after which N is removed, leaving {A}.
                        ProcessLoners(itemKey, currentSelections);
                    }
                }
                else
                {
                    currentSelections.Remove(itemKey);    
                }
            }

            // Removing the last key refills the collection from the list's empty selection, so it
            // stays non-empty unless GetEmptySelection returns nothing.
            if (currentSelections.Count == 0)
            {
                EmptySelections(currentSelections);
            }

            // The check gets its own copy, so what it does with its input cannot affect the
            // collection the caller keeps.
            return CheckSelections(new List<string>(currentSelections));
        }

        /// <summary>
        /// NOTE!!! 
        /// if sending in the array that's in the selected items, make sure its a copy of the collection, and not the collection itself
        /// otherwise there is no way to tell the difference between _SelectedItems and CurrentSelection, so nothing will happen.
        /// </summary>
        /// <param name="CurrentSelections"></param>
        /// <returns></returns>
        public IEnumerable<IListSettingError> CheckSelections(IEnumerable<string> currentSelections)
        {
            if (currentSelections == null)
            {
                throw new ArgumentNullException("currentSelections");
            }

            // Collects every finding. Whether a finding blocks a commit depends only on its Err
            // value, as NoErrors reads it.
            Collection<IListSettingError> Errors = new Collection<IListSettingError>();
            int count = 0;
            foreach (string key in currentSelections)
            {
                //Hidden items are selected. 
                if (_HiddenItems.Contains(key))
                {
                    Errors.Add(new ItemHiddenSettingListInfo(key));
                }

                // An exclusive key that another list already selects gives a warning naming that
                // list's key.
                if (_SelLst.IsExclusive(key))
                {
                    string ListKey = _SelLst.GetListThatSelectsListItem(key, this);
                    if (ListKey != null)
                    {
                        Errors.Add(new ItemAlreadySelectedWarn(key, ListKey));
                    }
                }
                // Counts every key, duplicates included, so the limit below counts occurrences
                // rather than distinct keys.
                count++;
            }

            //If there are more items selected than are allowed.
            if ((_MaxAllowedSelections > 0) && (count > _MaxAllowedSelections))
            {
                Errors.Add(new MoreThanMaxItemsSelectedError(count, _MaxAllowedSelections));
            }

            return Errors;
        }

        /// <summary>
        /// Stores a copy of currentSelections only when it differs from the committed list, and
        /// returns whether it did. It runs no checks of its own, so callers must validate first, as
        /// MakeSelection does.
        /// </summary>
        public bool CommitSelection(ICollection<string> currentSelections)
        {
            bool Changed = false;

            if (currentSelections == null)
            {
                throw new ArgumentNullException("currentSelections");
            }

            if (!ListSearch.IsEqual(currentSelections, _SelectedItems))
            {
                _SelectedItems = new List<string>(currentSelections);
                Changed = true;
                foreach (string si in currentSelections)
                {
                    // Tells the shared selection list about every selected key, passing whether
                    // each key is exclusive, so other lists can react to it.
                    _SelLst.CrossListSel(si, this, true, _SelLst.IsExclusive(si));
                }
                CreateHeaderText();
                // The header text changed, so bound views are told to read SelectionText again.
                NotifyPropertyChanged("SelectionText");
                _Host.ChangeNotification(this);
            }

            return Changed;
        }

        /// <summary>
        /// Returns false only when the request matches the current state. Otherwise it returns
        /// true, even when a Failure stops the commit. ProcessModifier takes this return value as
        /// its "changed" result.
        /// </summary>
        public bool MakeSelection(string ItemKey, bool IsSelected)
        {

            if (!IsSelected && !_SelectedItems.Contains(ItemKey))
            {
                return false;
            }

            if (IsSelected && _SelectedItems.Contains(ItemKey))
            {
                return false;
            }

            // Works on a copy so that a rejected change leaves _SelectedItems untouched.
            List<string> CurrentSelectedItems = new List<string>(_SelectedItems);

            if (NoErrors(CheckAndMakeSelection(ItemKey, IsSelected, CurrentSelectedItems)))
            {
                CommitSelection(CurrentSelectedItems);
            }

            return true;
        }

        /// <summary>
        /// Only ErrorType.Failure counts as an error, so warnings and info findings still pass. An
        /// empty list passes.
        /// </summary>
        public static bool NoErrors(IEnumerable<IListSettingError> ErrorList)
        {
            if (ErrorList == null)
            {
                throw new ArgumentNullException("ErrorList");
            }

            foreach (IListSettingError x in ErrorList)
            {
                if (x.Err == ErrorType.Failure)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Re-runs Init after storing the new index. That rebuilds the hidden list, registers again
        /// with SelectionListGroup and resets the selection to the enabled defaults before the host
        /// is told.
        /// </summary>
        public override bool ChangeDisplayIndex(String NewIndex)
        {
            if (NewIndex != DisplayIndex)
            {
                _DisplayIndex = NewIndex;
                _ListUtil.UpdateDisplayIndex(NewIndex);
                Init(_Host, _Parent, _ListUtil);
                Host.ChangeNotification(this);
                return true;
            }
            return false;
        }
        #endregion

        #region auxHelperFunctions

        private void CmdSetListOpenView()
        {
            CreateListItemSelectionGui();
        }

        private void CreateListItemSelectionGui()
        {
            // Builds the item list from the shared selection list and leaves out hidden keys
            // before the window sees it.
            List<SettingListItemBase> itms = RemoveHiddenItems(SelLst.ConstructListItems(this));

            ListSelectionView win = new ListSelectionView(this, Host.UiCulture, itms);

            // The window is given the live committed list as its starting state.
            win.Show(_SelectedItems);
        }

        /// <summary>
        /// Edits the passed list in place, removing the first item whose Key matches each hidden
        /// key. Hidden keys with no matching item are skipped.
        /// </summary>
        private List<SettingListItemBase> RemoveHiddenItems(List<SettingListItemBase> Items)
        {
            if (_HiddenItems.Count == 0) return Items;

            foreach (string hiddenItem in _HiddenItems)
            {
                SettingListItemBase item = Items.Find(i => i.Key == hiddenItem);
                if (item != null)
                {
                    Items.Remove(item);
                }
            }

            return Items;
        }

        /// <summary>
        /// The list type chooses the encoder. Only type 3 uses ListConst and only type 4 uses
        /// BlockSize. Any type outside 1 to 4 throws ArgumentOutOfRangeException.
        /// </summary>
        private static Tuple<byte[], byte[]> GetInfoForWrite(List<string> SelectedItems, ISelectionList SelectionList,
            int Type, int BlockSize, int ListConst)
        {
            Tuple<byte[], byte[]> retValue;

            switch (Type)
            {
                case 1:
                    retValue = Type1List.GetInfoForWrite(SelectedItems, SelectionList);
                    break;
                case 2:
                    retValue = Type2List.GetInfoForWrite(SelectedItems, SelectionList);
                    break;
                case 3:
                    retValue = Type3List.GetInfoForWrite(SelectedItems, SelectionList, ListConst);
                    break;
                case 4:
                    retValue = Type4List.GetInfoForWrite(SelectedItems, SelectionList, BlockSize);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Type");
            }

            return retValue;

        }

        /// <summary>
        /// Decodes device bytes with the same list-type switch as GetInfoForWrite, then normalizes
        /// and checks the result before storing it.
        /// </summary>
        private void Update(byte[] Data, ISelectionList SelectionList, int Type, int BlockSize, int ListConst)
        {
            List<string> CurrentSelectedItems = new List<string>();

            switch (Type)
            {
                case 1:
                    CurrentSelectedItems = Type1List.Update(Data, SelectionList);
                    break;
                case 2:
                    CurrentSelectedItems = Type2List.Update(Data, SelectionList);
                    break;
                case 3:
                    CurrentSelectedItems = Type3List.Update(Data, SelectionList, ListConst);
                    break;
                case 4:
                    CurrentSelectedItems = Type4List.Update(Data, SelectionList, BlockSize);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Type");
            }

            // If any Failure remains after normalization, the device value is dropped and the
            // enabled defaults are used instead.
            if (!NoErrors(CheckAndMakeSelections(CurrentSelectedItems)))
            {
                CurrentSelectedItems = _ListUtil.GetEnabledDefaultSel();
            }
            

            // Unlike CommitSelection, this path makes no CrossListSel calls and raises no
            // SelectionText property change. It only rebuilds the header and notifies the host.
            if (!ListSearch.IsEqual(CurrentSelectedItems, _SelectedItems))
            {
                _SelectedItems = CurrentSelectedItems;
                CreateHeaderText();
                _Host.ChangeNotification(this);
            }
        }

        /// <summary>
        /// Joins the user names of the selected keys with ", ". If UiCulture is null, the previous
        /// text is kept. An empty selection yields null.
        /// </summary>
        private void CreateHeaderText()
        {
            if (Host.UiCulture == null) return;
            _SelectionText = null;

            foreach (string s in _SelectedItems)
            {
                if (_SelectionText != null)
                {
                    _SelectionText = _SelectionText + ", ";
                }

                _SelectionText = _SelectionText + _Host.UiCulture.CultureSource.GetUserName(s);

                // Example: once the joined text grows past 35 characters it is cut to its first 35
                // and "..." is appended. The result is therefore at most 38 characters, and later
                // keys are not added.
                if (_SelectionText.Length > 35)
                {
                    _SelectionText = _SelectionText.Substring(0, 35);
                    _SelectionText = _SelectionText + "...";
                    return;
                }

            }
        }

        /// <summary>
        /// Appends to the collection without clearing it. It is only called when the collection is
        /// already empty.
        /// </summary>
        private void EmptySelections(ICollection<string> CurrentSelections)
        {
            IList<string> EmptySel = _SelLst.GetEmptySelection();
            foreach (string s in EmptySel)
            {
                CurrentSelections.Add(s);
            }
        }

        /// <summary>
        /// A loner key can only be selected on its own. Selecting a loner clears everything else,
        /// and selecting any other key removes every loner that is present.
        /// </summary>
        private void ProcessLoners(string listItemKey, ICollection<string> currentSelectedItems)
        {
            IList<string> Loners = _SelLst.GetLoners();
            if (Loners.Count == 0) return;

            if (Loners.Contains(listItemKey))
            {
                currentSelectedItems.Clear();
                currentSelectedItems.Add(listItemKey);
                return;
            }
            else
            {
                foreach (string s in Loners)
                {
                    if (currentSelectedItems.Contains(s))
                    {
                        currentSelectedItems.Remove(s);
                    }
                }
            }
        }

        /// <summary>
        /// Called from Init after the defaults are loaded, so Check and UnCheck modifiers edit the
        /// default selection through MakeSelection.
        /// </summary>
        private void InitModifyList()
        {
            ModifyList(ListUtil.GetModifyList());
        }

        private bool ModifyList(ModifySetListVal Val)
        {
            bool Changed = false;
            foreach (ModifyListItem list in Val)
            {
                foreach (String m in list.Modifiers())
                {
                    // The non-short-circuit | makes every modifier run even after an earlier one
                    // has reported a change.
                    Changed = Changed | ProcessModifier(list.Key, m);
                }
            }
            return Changed;
        }
        /// <summary>
        /// Matches the modifier names exactly, including case. Any other string is ignored and
        /// returns false. Hide and Show only edit _HiddenItems and leave the selection as it is.
        /// </summary>
        private bool ProcessModifier(string SettingListItem, string modifier)
        {
            bool changed = false;

            switch (modifier)
            {
                case "Hide":
                    if (!_HiddenItems.Contains(SettingListItem))
                    {
                        _HiddenItems.Add(SettingListItem);
                        changed = true;
                    }
                    break;
                case "Show":
                    if (_HiddenItems.Contains(SettingListItem))
                    {
                        _HiddenItems.Remove(SettingListItem);
                        changed = true;
                    }
                    break;
                case "UnCheck":
                    changed = MakeSelection(SettingListItem, false);
                    break;
                case "Check":
                    changed = MakeSelection(SettingListItem, true);
                    break;
            }

            return changed;
        }

        #endregion auxHelperFunctions

        #region InterfaceImplementations

        #region ConfigSettingInterfaces

        /// <summary>
        /// The order matters. _HiddenItems must exist before modifiers run, _SelLst must be
        /// registered and _SelectedItems set before InitModifyList calls MakeSelection, and the
        /// header is built last. A data source that is not a ListUtility throws
        /// InvalidCastException.
        /// </summary>
        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ZenteVel.ConfigSettings.ISettingSourceCommon DataSource)
        {
            _HiddenItems = new List<string>();
            _ListUtil = (ListUtility)DataSource;
            _MaxAllowedSelections = _ListUtil.GetMaxItems();
            base.Init(Host, Parent, DataSource);
            this.SelLst = SelectionListGroup.Register(this);
            _SelectedItems = this._ListUtil.GetEnabledDefaultSel();
            InitModifyList();
            CreateHeaderText();
        }

        public bool CanWrite(bool SingleWrite)
        {
            return CanWriteCanUpdateHelper.CanWrite(_RwType, SingleWrite);
        }

        /// <summary>
        /// Encodes the committed selection using the list type, block size and constant that
        /// ListUtil currently reports.
        /// </summary>
        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            int listType = ListUtil.GetListType();
            int blockSize = ListUtil.GetBlockSize();
            int listConst = ListUtil.GetListConst();
            return GetInfoForWrite(_SelectedItems, _SelLst, listType, blockSize, listConst);
        }

        /// <summary>
        /// Writes Key and the comma-joined selection as Value. For example, {A, B} becomes "A,B",
        /// the form that Update(SetInfo, ...) splits apart again.
        /// </summary>
        public void GetSettingsDictionary(ZenteVel.Setting.ISettingsPopulate Populator)
        {
            Dictionary<string, string> retVal = new Dictionary<string, string>(2);
            retVal.Add("Key", this.Key);
            retVal.Add("Value", String.Join(",", _SelectedItems));
            Populator.AddSetting(this.Key, retVal);
        }

        #endregion ConfigSettingInterfaces

        #region Misc Interfaces

        public bool CanDoDeviceUpdate()
        {
            return CanWriteCanUpdateHelper.CanUpdate(_RwType);
        }

        /// <summary>
        /// Applies device bytes using the layout parameters that ListUtil currently reports.
        /// </summary>
        public void Update(byte[] Data)
        {
            if (Data == null)
            {
                throw new ArgumentNullException("Data");
            }

            int listType = ListUtil.GetListType();
            int blockSize = ListUtil.GetBlockSize();
            int listConst = ListUtil.GetListConst();
            Update(Data, _SelLst, listType, blockSize, listConst);
        }

        /// <summary>
        /// Things to consider in this method.  If then user has made the gui changes, and then wants to save
        /// it to a file, even though the settings may not be compatible, or the list settings are null.
        /// in this case all we have is what the user has selected.  The next opportunity for error chercking
        /// will be when the PC is connected to the device. This class works fine in the case because when 
        /// CheckAndMakeSelections is called in this method, it Enables the Enabled items, and Selects the
        /// selected items.  When CheckAndMakeSelections is called in the ListSelectionView it allows 
        /// failures. 
        /// 
        /// The only thing not handled in this case is making the disabled items default sel if enabled items are not selected
        /// For example list is settings A, B, C, D.  A is disabled when B is selected, D is disabled when C is selected.
        /// B, C are Default.  When clicking default button, error says if A, and D, are avoided then set A to default, and switch A and B
        /// Below is basically the same thing.
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="FullSettingsData"></param>
        public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData, UpdateMode Mode)
        {

            // An empty entry or a missing Value leaves the selection unchanged.
            if (Data.IsEmpty)
            {
                return;
            }

            String Val = Data["Value"];

            if (Val == null)
            {
                return;
            }

            List<String> DesiredSelection = new List<string>(1);

            //Check if the data is in true/false form
            if (Val.Equals("true", StringComparison.OrdinalIgnoreCase) || Val.Equals("false", StringComparison.OrdinalIgnoreCase))
            {
                List<SettingListItem> Items = SelLst.ConstructListItems(this).OfType<SettingListItem>().ToList();
                if (Val.Equals("false", StringComparison.OrdinalIgnoreCase))
                {
                    DesiredSelection = new List<string>() {Items[0].Key};
                }
                else
                {
                    DesiredSelection = new List<string>() {Items[1].Key};
                }
            }
            else if (!String.IsNullOrEmpty(Val))
            {
                DesiredSelection = new List<string>(Val.Split(','));
            }

            if (DesiredSelection.Count > 0)
            {
                // above we get the string from the file which can be a single item or comma delimited list of
                // items.  We need to parse the string were it was comma delimited, and make sure that items match to the 
                // UserNames in our setting source fine.  If the UI culture changes the UserName and also
                // the SelLst.GetItems call then looks for items based on userName and precedence order is taken into account.
                // in this case both of these alternatives are taken care of, and also if nothing was found in the file.
                // then the values used are the defaults.  Finally, we make sure that the current selection matches
                // the selections found in the file, and if they are not then we made the change, and (back above) notify the host
                // that changes have been made.

                List<String> CleanList = new List<string>(DesiredSelection.Count);
                // Keeps only the keys that the shared list resolves from the requested strings. If
                // none resolve, the enabled defaults are used.
                foreach (ListPair o in _SelLst.GetItems(DesiredSelection))
                {
                    CleanList.Add(o.Key);
                }

                if (CleanList.Count == 0)
                {
                    CleanList = _ListUtil.GetEnabledDefaultSel();
                }

                // DesiredSelection takes the resolved keys whenever they differ from the raw
                // strings.
                if (!ListSearch.IsEqual(CleanList, DesiredSelection))
                {
                    DesiredSelection = CleanList;
                }

            }

            // As in Update(byte[]), a change here rebuilds the header and notifies the host but
            // makes no CrossListSel calls.
            if (!ListSearch.IsEqual(DesiredSelection, _SelectedItems))
            {
                _SelectedItems = DesiredSelection;
                this.CreateHeaderText();
                _Host.ChangeNotification(this);
            }

        }

        #endregion Misc Interfaces

        #region IGetVal
        /// <summary>
        /// Unhandled property ids return null rather than a Val.
        /// </summary>
        public Val GetVal(PropertyId Property)
        {
            switch (Property)
            {
                case PropertyId.SettingListInternalVisibility:
                    return new VisibilityVal((_IsVisible) ? Visibility.Visible : Visibility.Collapsed);
                case PropertyId.SettingListDefaultState:
                    List<String> enabledSettingsDefaultSel = _ListUtil.GetEnabledDefaultSel();
                    // Reports the default state only when the counts match and every default is
                    // selected. For example, defaults {B, C} with selection {C, B} gives true, and
                    // with {B} gives false.
                    if ((enabledSettingsDefaultSel.Count == _SelectedItems.Count) && ListSearch.ContainsAll(_SelectedItems, enabledSettingsDefaultSel))
                    {
                        return new BoolVal(true);
                    }
                    return new BoolVal(false);
                case PropertyId.SettingsListCollectionValue:
                    return new KeyVal(_SelectedItems);
                case PropertyId.SettingListDisabledSettingState:
                    String name = _ListUtil.GetDisabledListItem();
                    // True only when exactly one key is selected and that key is the list's
                    // disabled item.
                    if (_SelectedItems.Count == 1)
                    {
                        if (ListSearch.ContainsAll(_SelectedItems, new List<String>() { name }))
                        {
                            return new BoolVal(true);
                        }
                    }
                    return new BoolVal(false);
            }
            return null;
        }
        #endregion IGetVal


        #region ISetVal
        /// <summary>
        /// Returns whether the property changed anything. Unhandled ids return false.
        /// </summary>
        public bool SetVal(PropertyId prop, Val value)
        {
            switch (prop)
            {
                case PropertyId.SettingsListCollectionValue:
                    if (value != null && value.ValueType == ValType.Key)
                    {
                        // Commits a copy of the given keys directly, without running
                        // CheckSelections on them.
                        return CommitSelection(new List<string>(((KeyVal)value).Value));
                    }
                    return false;
                case PropertyId.InternalCheckDisabled:
                    String name = _ListUtil.GetDisabledListItem();
                    // Forces the selection to the disabled item alone. It does nothing when there
                    // is no disabled item or when that item is already the only selection.
                    if (name != null && !ListSearch.IsEqual(_SelectedItems, new List<String>() { name }))
                    {
                        _SelectedItems = new List<string>() { name };
                        this.CreateHeaderText();
                        base.NotifyPropertyChanged("SelectionText");
                        _Host.ChangeNotification(this);
                        return true;
                    }
                    return false;
                case PropertyId.SettingsListModify:
                    ModifySetListVal ModVal = value as ModifySetListVal;
                    if (ModVal != null)
                    {
                        // Applies the same modifier rules that Init applies from ListUtil, and
                        // returns whether any of them changed something.
                        return ModifyList(ModVal);
                    }
                    return false;
            }
            return false;
        }
        #endregion ISetVal

        #endregion Interface Implementations
    }

    /// <summary>
    /// A selectable row that also carries an alias and a disabled flag.
    /// </summary>
    public class SettingListItem : SettingListItemBase
    {

        private bool _IsDisabled;
        private string _Alias;
        private System.Action<string, bool> _SelectionChangedAction;

        public string Alias
        {
            get
            {
                return _Alias;
            }
            set
            {
                _Alias = value;
            }
        }

        public bool IsDisabled
        {
            get
            {
                return this._IsDisabled;
            }
            set
            {
                this._IsDisabled = value;
                NotifyPropertyChanged("IsDisabled");
            }
        }

        /// <summary>
        /// Derived from _IsDisabled. Only "IsDisabled" is announced when that flag changes.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _IsDisabled == false;
            }
        }


        /// <summary>
        /// Stores the action in this class's own field, which is separate from the notifier that
        /// SetNotifier installs in the base class.
        /// </summary>
        public void SetAction(System.Action<string, bool> SelectionChangedAction)
        {
            _SelectionChangedAction = SelectionChangedAction;
        }
    }

    /// <summary>
    /// A list row whose selection changes are passed to a notifier callback. By default the
    /// callback does nothing, so the setter never needs a null check.
    /// </summary>
    public class SettingListItemBase : ConfigUiItem
    {
        private System.Action<string, bool> _SelectionChanged;
        private bool _IsSelected;

        public SettingListItemBase()
        {
            _SelectionChanged = DummyAction;
        }

        public bool IsSelected
        {
            get
            {
                return this._IsSelected;
            }

            set
            {
                // Only a real change calls the notifier, and it is called before the property
                // change is raised.
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    _SelectionChanged(this._Key, _IsSelected);
                    this.NotifyPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// this allows you to change the state without telling anybody. This is used for ListSelection because
        /// if you cancell out of the window its easier to change the state back through this method rather then sending this.IsSelected = bool.
        /// that way the host, nor external settings are notified, so they do not need to be told about the change, when you cancel.
        /// </summary>
        /// <param name="IsSelected"></param>
        public void QuietChange(bool IsSelected)
        {
            // Skips the notifier, so only bound views learn of the change.
            _IsSelected = IsSelected;
            this.NotifyPropertyChanged("IsSelected");
        }

        /// <summary>
        /// this should be a hook into the selection list.
        /// </summary>
        /// <param name="Notifier"></param>
        public void SetNotifier(System.Action<string, bool> Notifier)
        {
            // Replaces the no-op default, so later IsSelected changes reach this notifier.
            _SelectionChanged = Notifier;
        }

        private void DummyAction(string itemKey, bool isSelected)
        {
        }

    }
    /// <summary>
    /// Adds nothing to the base item.
    /// </summary>
    class SettingListItemHeading : SettingListItemBase
    {
        public SettingListItemHeading()
            : base()
        {
        }
    }

    /// <summary>
    /// The same as the base, except that a disabled value of "True" stands for -1, and it also adds
    /// readers for an optional Disable checkbox element.
    /// </summary>
    public class SetNumUtility : SetNumUtilityBase
    {
        public SetNumUtility(String Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }


        public override decimal? GetDisabledValue()
        {
            int disabledValueNegativeOne = -1;

            decimal? retValue = null;
            string DisabledVal = GetDisabledValStr();
            if (DisabledVal != null)
            {

                // Only the exact text "True" maps to -1. Any other text is parsed with the current
                // culture by Convert.ToDecimal.
                if (DisabledVal == "True")
                {
                    retValue = disabledValueNegativeOne;
                }
                else
                {
                    retValue = Convert.ToDecimal(DisabledVal);
                }
            }

            return retValue;
        }

        public bool ShowCheckbox()
        {
            // True whenever the display XML contains a Disable element, however deeply nested.
            if (GetCheckBoxXml() == null) return false;
            return true;
        }

        public string GetChkTextKey()
        {
            System.Xml.Linq.XElement el = GetCheckBoxXml();
            if (el == null)
            {
                return null;
            }
            else
            {
                // The Disable element must carry a TextKey attribute. Reading Value on a missing
                // attribute throws.
                return el.Attribute("TextKey").Value;
            }
        }

        public bool GetDefaultIsChecked()
        {
            System.Xml.Linq.XElement el = GetCheckBoxXml();

            if (el == null)
            {
                return false;
            }
            else
            {
                // Only the exact text "Unchecked" gives false. Any other Default value gives true,
                // and no Disable element at all gives false.
                if (el.Attribute("Default").Value == "Unchecked")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// this goes in the Check Element "Value"
        /// If the checkbox is checked then this is ignored, but if its unchecked then
        /// this value is sent to the device
        /// </summary>
        /// <returns></returns>
        public string GetCheckboxCheckedValue()
        {
            System.Xml.Linq.XElement el = GetCheckBoxXml();

            if (el == null)
            {
                return null;
            }
            else
            {
                // As with TextKey, a Disable element without a Value attribute throws here.
                return el.Attribute("Value").Value;
            }
        }

        private System.Xml.Linq.XElement GetCheckBoxXml()
        {
            // Takes the first Disable descendant of this setting's display XML, or null when there
            // is none.
            var q = from c in Source.GetDisplayXml(Key, DisplayIndex).Descendants("Disable")
                    select c;

            List<System.Xml.Linq.XElement> val = q.ToList<System.Xml.Linq.XElement>();

            if (val.Count() == 0) return null;

            return val.First();

        }
    }

    /// <summary>
    /// used in settingHourMeter
    /// </summary>
    public class SetNumUtilityBase : Settings.SettingsSource
    {
        public SetNumUtilityBase(String Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }

        /// <summary>
        /// Null when no disabled value is configured. Otherwise the text is parsed with the current
        /// culture, unlike the invariant-culture parses below.
        /// </summary>
        public virtual decimal? GetDisabledValue()
        {
            decimal? retValue = null;
            string DisabledVal = GetDisabledValStr();
            if (DisabledVal != null)
            {
                retValue = Convert.ToDecimal(DisabledVal);
            }

            return retValue;
        }

        public decimal GetGain()
        {
            System.Xml.Linq.XElement el = Source.GetDisplayXml(Key, DisplayIndex);
            if (el == null)
            {
                // With no display element the gain is 1, so values pass through unscaled.
                return decimal.One;
            }

            string val = ConfigSource.GetAttribute(el, "Gain");

            if (val == null)
            {
                return decimal.One;
            }

            // new CultureInfo(String.Empty) is the invariant culture, so "1.5" reads the same
            // whatever the user's locale is.
            return Convert.ToDecimal(val, new System.Globalization.CultureInfo(String.Empty));
        }

        public decimal GetOffset()
        {
            System.Xml.Linq.XElement el = Source.GetDisplayXml(Key, DisplayIndex);

            if (el == null)
            {
                // With no display element or Offset attribute, the offset is 0.
                return decimal.Zero;
            }

            string val = ConfigSource.GetAttribute(el, "Offset");

            if (val == null)
            {
                return decimal.Zero;
            }

            return Convert.ToDecimal(val, new System.Globalization.CultureInfo(String.Empty));
        }

        public decimal GetSettingNumberDefaultValue()
        {
            System.Xml.Linq.XElement el = Source.GetDisplayXml(Key, DisplayIndex);

            if (el == null)
            {
                return decimal.Zero;
            }

            // If GetAttribute yields null, Convert.ToDecimal returns 0 rather than throwing.
            return Convert.ToDecimal(ConfigSource.GetAttribute(el, "EnabledDefaultValue"), new System.Globalization.CultureInfo(String.Empty));
        }

        public string GetSettingNumberInternalUnits()
        {
            System.Xml.Linq.XElement el = Source.GetDisplayXml(Key, DisplayIndex);

            if (el == null)
            {
                return null;
            }

            return ConfigSource.GetAttribute(el, "InternalUnits");
        }

        public string GetFormatString()
        {
            System.Xml.Linq.XElement el = Source.GetDisplayXml(Key, DisplayIndex);

            if (el == null)
            {
                return null;
            }
            else
            {
                return ConfigSource.GetAttribute(el, "Format");
            }
        }

        /// <summary>
        /// Counts the characters after the first '.' in the Format attribute. For example, "0.00"
        /// gives 2, and "0" or a missing format gives 0.
        /// </summary>
        public int GetNumOfDecimals()
        {
            System.Xml.Linq.XElement el = Source.GetDisplayXml(Key, DisplayIndex);

            if (el == null)
            {
                return 0;
            }

            string format = ConfigSource.GetAttribute(el, "Format");

            if (format == null)
            {
                return 0;
            }

            string[] res = format.Split('.');

            if (res.Length == 1)
            {
                return 0;
            }
            else
            {
                return res[1].Length;
            }
        }

        /// <summary>
        /// Reads every MmiEntry below the display element, in document order. Max is required, Min
        /// defaults to 0 and Interval becomes Increment with a default of 1, all parsed with the
        /// invariant culture.
        /// </summary>
        public ZenteVel.ConfigSettings.Settings.Number.MmiEntry[] GetMmiEntries()
        {
            System.Xml.Linq.XElement el = Source.GetDisplayXml(Key, DisplayIndex);

            if (el == null)
            {
                return null;
            }

            var q = from c in el.Descendants("MmiEntry")
                    select c;

            List<System.Xml.Linq.XElement> MmiEntries = q.ToList<System.Xml.Linq.XElement>();

            ZenteVel.ConfigSettings.Settings.Number.MmiEntry[] rv = new ZenteVel.ConfigSettings.Settings.Number.MmiEntry[MmiEntries.Count];

            for (int i = 0; i < MmiEntries.Count; i++)
            {
                // A missing Max attribute throws here, because Value is read directly.
                rv[i].Max = Convert.ToDecimal(MmiEntries[i].Attribute("Max").Value, new System.Globalization.CultureInfo(""));
                //Min and Interval are optional
                String attempt = ConfigSource.GetAttribute(MmiEntries[i], "Min");
                if (attempt == null)
                {
                    rv[i].Min = 0;
                }
                else
                {
                    rv[i].Min = Convert.ToDecimal(attempt, new System.Globalization.CultureInfo(""));
                }

                attempt = ConfigSource.GetAttribute(MmiEntries[i], "Interval");
                if (attempt == null)
                {
                    rv[i].Increment = 1;
                }
                else
                {
                    rv[i].Increment = Convert.ToDecimal(attempt, new System.Globalization.CultureInfo(""));
                }
            }

            // An element with no MmiEntry children gives null, not an empty array, just as a
            // missing display element does.
            if (rv.Length == 0)
            {
                return null;
            }

            else
            {
                return rv;
            }
        }
    }
}

namespace PelvaVio.UiCore
{
    /// <summary>
    /// A number setting that also acts as a group. Its children are shown in a vertical frame.
    /// </summary>
    public class SettingHourMeter : SettingNumberBase, ISettingsChildren
    {
        private List<ZenteVel.ConfigSettings.Settings.ConfigUiItem> _Children = new List<ZenteVel.ConfigSettings.Settings.ConfigUiItem>();

        public List<ZenteVel.ConfigSettings.Settings.ConfigUiItem> Children
        {
            get { return _Children; }
            set { _Children = value; }
        }

        public List<ZenteVel.ConfigSettings.Settings.ConfigUiItem> GetChildren()
        {
            // Returns the live list, so callers that change it change this setting's children.
            return _Children;
        }

        public SettingsGroupDisplay GetDisplayFlags()
        {
            return SettingsGroupDisplay.VerticalFramed;
        }
    }

    /// <summary>
    /// Adds nothing to the base, so a disabled value of "True" is not mapped to -1 here and is
    /// handed to Convert.ToDecimal as it stands.
    /// </summary>
    public class SettingHourMeterUtility : SetNumUtilityBase
    {
        public SettingHourMeterUtility(String Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }
    }
}
