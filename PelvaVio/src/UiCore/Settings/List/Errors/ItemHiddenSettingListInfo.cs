/*
 * Info-level list setting error that records the key of a hidden list item and exposes it as
 * given.
 */
using ZenteVel.Culture;

namespace PelvaVio.UiCore.Settings.List.Errors
{
    using ZenteVel.ConfigErrorInfo;

    public class ItemHiddenSettingListInfo : IListSettingError
    {
        private string _listItemKey = null;
        public ItemHiddenSettingListInfo(string listItemKey)
        {
            _listItemKey = listItemKey;
        }

        public string HiddenItem
        {
            get
            {
                return _listItemKey;
            }
        }

        #region IListSettingError Members

        public ErrorType Err
        {
            get { return ErrorType.Info; }
        }

        /// <summary>
        /// No culture lookup is needed because HiddenItem returns the raw key.
        /// </summary>
        public void SetCulture(ICultureSource Culture)
        {
            // Do nothing
        }
        #endregion 
    }
}
