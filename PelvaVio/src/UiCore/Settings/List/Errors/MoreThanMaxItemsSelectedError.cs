/*
 * Failure-level list setting error that records how many items were selected and the maximum
 * allowed, both fixed at construction.
 */
using ZenteVel.Culture;

namespace PelvaVio.UiCore.Settings.List.Errors
{
    using ZenteVel.ConfigErrorInfo;

    public class MoreThanMaxItemsSelectedError : IListSettingError
    {
        int _NumOfItemsSelected;
        int _NumOfSelctionsAllowed;

        public MoreThanMaxItemsSelectedError(int NumItemsSelcted, int MaxSelectionsAllowed)
        {
            _NumOfItemsSelected = NumItemsSelcted;
            _NumOfSelctionsAllowed = MaxSelectionsAllowed;
        }

        public int NumOfItemsSelected
        {
            get
            {
                return _NumOfItemsSelected;
            }
        }

        public int NumOfSelctionsAllowed
        {
            get
            {
                return _NumOfSelctionsAllowed;
            }
        }

        #region IListSettingError Members

        public ErrorType Err
        {
            get { return ErrorType.Failure; }
        }

        /// <summary>
        /// Ignores the culture, since the error carries only counts.
        /// </summary>
        public void SetCulture(ICultureSource Culture)
        {
        }

        #endregion
    }
}
