/*
 * Warning-level list setting error that names an item and the list it is already selected in, with
 * display names resolved through a culture source supplied by SetCulture.
 */
namespace PelvaVio.UiCore.Settings.List.Errors
{
    using ZenteVel.ConfigErrorInfo;
    using ZenteVel.Culture;

    public class ItemAlreadySelectedWarn : IListSettingError
    {
        string _SelectedItemKey;
        string _SelectedListKey;
        ICultureSource _CultureSrc;

        public ItemAlreadySelectedWarn(string SelectedItemKey, string SelectedListKey)
        {
            _SelectedItemKey = SelectedItemKey;
            _SelectedListKey = SelectedListKey;
        }

        /// <summary>
        /// Tries the long name first and falls back to the user name; it returns null until
        /// SetCulture supplies a source.
        /// </summary>
        public string SelectedItemCultureName
        {
            get
            {
                string text = null;
                if (_CultureSrc != null)
                {
                    text = _CultureSrc.GetLongName(this._SelectedItemKey);
                    if (text == null)
                    {
                        return _CultureSrc.GetUserName(this._SelectedItemKey);
                    }
                }
                return text;
            }
        }

        /// <summary>
        /// Same lookup as SelectedItemCultureName, applied to the list key.
        /// </summary>
        public string SelectedListCultureName
        {
            get
            {
                string text = null;
                if (_CultureSrc != null)
                {
                    text = _CultureSrc.GetLongName(this._SelectedListKey);
                    if (text == null)
                    {
                        return _CultureSrc.GetUserName(this._SelectedListKey);
                    }
                }
                return text;
            }
        }

        #region IListSettingError Members

        public ErrorType Err
        {
            get { return ErrorType.Warning; }
        }

        /// <summary>
        /// Replaces any previous source; both name properties read it each time they are accessed.
        /// </summary>
        public void SetCulture(ICultureSource  Culture)
        {
            _CultureSrc = Culture;
        }

        #endregion
    }
}
