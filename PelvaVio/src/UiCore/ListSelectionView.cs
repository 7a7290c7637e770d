/*
 * Runs a list-selection prompt for a SettingList, keeping a working copy of the selected keys
 * apart from the list's committed selection. Each item toggle goes to the SettingList for
 * checking, and the errors that come back decide whether Apply and Ok can run. Every item's
 * checked state is then redrawn from the working copy. Apply commits the working copy and keeps
 * the prompt open, Ok commits and closes, and Cancel closes without committing.
 */
using System;
using PelvaVio.UiCore.Settings.List.Errors;
using ZenteVel.GUI;
using System.Collections.Generic;

namespace PelvaVio.UiCore {

    public class ListSelectionView : ViewBase {

        readonly SettingList _List;
        readonly UiCulture _Ui;
        readonly List<SettingListItemBase> _ListItems;
        /// <summary>
        /// The working copy of selected keys is cleared and refilled in place, and this same list
        /// object is passed to the SettingList on each check and commit.
        /// </summary>
        readonly List<string> _CurrentlySelectedItems;
        IEnumerable<IListSettingError> _Errors;

        //Commands
        readonly Command _CSetListViewCancel;
        readonly Command _CSetListViewApply;
        readonly Command _CSetListViewOk;
        readonly Command _CDummyDoNothing;

        public ListSelectionView(SettingList list, UiCulture ui, List<SettingListItemBase> listItems) {
            _List = list;
            _Ui = ui;
            _ListItems = listItems;
            _CSetListViewApply = new Command(CmdSetListViewApply, true);
            _CSetListViewCancel = new Command(CmdSetListViewCancel, true);
            _CSetListViewOk = new Command(CmdSetListViewOk, true);
            // This command does nothing when run and can always execute.
            _CDummyDoNothing = new Command(() => { }, true);
            _CurrentlySelectedItems = new List<string>();
            RegisterListItems();
        }

        public List<SettingListItemBase> GuiListItems { get { return _ListItems; } }

        /// <summary>
        /// These are the hard errors(i.e. does not allow you to cancel) that the user has while making their selection. If an empty enumerator is returned, the selections are valid.
        /// </summary>
        public IEnumerable<IListSettingError> Errors { get { return _Errors; } }

        public Command CSetListViewCancel { get { return _CSetListViewCancel; } }
        public Command CSetListViewApply { get { return _CSetListViewApply; } }
        public Command CSetListViewOk { get { return _CSetListViewOk; } }
        public Command CDummyDoNothing { get { return _CDummyDoNothing; } }

        /// <summary>
        /// A null selection throws ArgumentNullException, while an empty one opens with nothing
        /// selected.
        /// </summary>
        public void Show(IEnumerable<string> SelectedListItems) {
            if (SelectedListItems == null) {
                throw new ArgumentNullException("SelectedListItems");
            }
            _CurrentlySelectedItems.Clear();
            _CurrentlySelectedItems.AddRange(SelectedListItems);

            // Every item is unchecked first, then the items whose key is in the selection are
            // checked; selected keys with no matching item are skipped.
            ClearAllSelections();
            InitSelections(SelectedListItems);
            // Errors are checked on opening, so an invalid starting selection is reported at once
            // and Apply and Ok follow it, as after each click.
            _Errors = _List.CheckSelections(_CurrentlySelectedItems);
            _CSetListViewApply.CanExecute = SettingList.NoErrors(_Errors);
            _CSetListViewOk.CanExecute = SettingList.NoErrors(_Errors);
            NotifyPropertyChanged("Errors");

            _Ui.UiPromptSrc.ShowPrompt(this);
        }

        void CmdSetListViewApply() {
            _List.CommitSelection(_CurrentlySelectedItems);
        }

        void CmdSetListViewCancel() {
            _Ui.UiPromptSrc.ClosePrompt();
        }

        void CmdSetListViewOk() {
            _List.CommitSelection(_CurrentlySelectedItems);
            _Ui.UiPromptSrc.ClosePrompt();
        }

        /// <summary>
        /// Hooks ListItemCallback into each item so user toggles reach this view; this happens once
        /// in the constructor, before any Show.
        /// </summary>
        void RegisterListItems() {
            foreach (var listItem in _ListItems) {
                listItem.SetNotifier(ListItemCallback);
            }
        }

        void ClearAllSelections() {
            foreach (var listItem in _ListItems) {
                listItem.QuietChange(false);
            }
        }

        void InitSelections(IEnumerable<string> Selections) {
            foreach (var selection in Selections) {
                var item = _ListItems.Find(x => x.Key == selection);
                if (item != null) {
                    item.QuietChange(true);
                }
            }
        }

        /// <summary>
        /// When an item is toggled, the SettingList checks the change against the working copy.
        /// Apply and Ok can run only when no errors come back, and each error receives the UI
        /// culture before the Errors notice.
        /// </summary>
        void ListItemCallback(string ItemKey, bool IsSelected) {
            //First see if the selection was rejected. If so, do nothing.
            _Errors = _List.CheckAndMakeSelection(ItemKey, IsSelected, _CurrentlySelectedItems);
            if (SettingList.NoErrors(_Errors)) {
                _CSetListViewApply.CanExecute = true;
                _CSetListViewOk.CanExecute = true;
            }
            else {
                _CSetListViewApply.CanExecute = false;
                _CSetListViewOk.CanExecute = false;
            }
            foreach (var error in _Errors) {
                error.SetCulture(_Ui.CultureSource);
            }
            NotifyPropertyChanged("Errors");

            // Whatever the SettingList left in the working copy decides each item's final checked
            // state, so an item whose toggle was not recorded there returns to its previous state.
            ClearAllSelections();
            InitSelections(_CurrentlySelectedItems);
        }

    }
}
