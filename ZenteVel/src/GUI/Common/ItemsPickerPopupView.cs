/*
 * Shows a prompt that lists keys for multiple selection and reports the chosen keys back through a
 * callback. Both constructors go through Init, which builds key and display-text pairs and wraps
 * them in a list box, and the prompt binds to the OK and Cancel commands this class exposes. Open
 * shows the prompt with this object. OK passes the list box's selected keys to the callback and
 * then closes the prompt, while Cancel closes it without calling the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.GUI.Common
{
    public class ItemsPickerPopupView
    {
        UiCulture _Ui;
        ListBoxCustom<string> _ListBox;
        private Command _CmdGroupPickerSelectorView_OK;
        private Command _CmdGroupPickerSelectorView_Cancel;
        private Action<List<string>> _Results;

        public ItemsPickerPopupView(List<string> Keys, UiCulture Ui, Action<List<string>> ResultsAction)
        {
            Init(Keys, Ui, ResultsAction, true);
        }

        public ItemsPickerPopupView(List<string> Keys, UiCulture Ui, Action<List<string>> ResultsAction, bool ApplyCulture)
        {
            Init(Keys, Ui, ResultsAction, ApplyCulture);
        }

        /// <summary>
        /// Null arguments are rejected here, so the commands can later use the UI and the callback
        /// without checks; an empty key list is accepted.
        /// </summary>
        private void Init(List<string> Keys, UiCulture Ui, Action<List<string>> ResultsAction, bool ApplyCulture)
        {
            if (Keys == null)
            {
                throw new ArgumentNullException("Keys");
            }
            if (Ui == null)
            {
                throw new ArgumentNullException("Ui");
            }
            if (ResultsAction == null)
            {
                throw new ArgumentNullException("ResultsAction");
            }

            this._Ui = Ui;
            this._Results = ResultsAction;
            
            List<KeyValuePair<string, string>> items = new List<KeyValuePair<string,string>>(Keys.Count);
            foreach(string key in Keys)
            {
                // With culture applied, the display text is the culture source's user name for the
                // key; otherwise the key is shown as its own text.
                if (ApplyCulture)
                {
                    items.Add(new KeyValuePair<string,string>(key, Ui.CultureSource.GetUserName(key)));
                }
                else
                {
                    items.Add(new KeyValuePair<string, string>(key, key));
                }
            }

            this._ListBox = new ListBoxCustom<string>(items, null);
            this._CmdGroupPickerSelectorView_OK = new Command(CmdGroupPickerSelectorView_OK, true);
            this._CmdGroupPickerSelectorView_Cancel = new Command(CmdGroupPickerSelectorView_Cancel, true);
        }

        public List<CustomListItem<string>> Selections
        {
            get
            {
                return this._ListBox.Items;
            }
        }

        public Command CGroupPickerSelectorViewOK
        {
            get
            {
                return _CmdGroupPickerSelectorView_OK;
            }
        }

        public Command CGroupPickerSelectorViewCancel
        {
            get
            {
                return _CmdGroupPickerSelectorView_Cancel;
            }
        }

        public void Open()
        {
            this._Ui.UiPromptSrc.ShowPrompt(this);
        }

        private void CmdGroupPickerSelectorView_OK()
        {
            // The callback receives the selected keys before ClosePrompt runs.
            this._Results.Invoke(this._ListBox.SelectedKeys);
            this._Ui.UiPromptSrc.ClosePrompt();
        }

        private void CmdGroupPickerSelectorView_Cancel()
        {
            this._Ui.UiPromptSrc.ClosePrompt();
        }
    }
}
