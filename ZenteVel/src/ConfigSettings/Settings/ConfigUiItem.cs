using ZenteVel.ConfigMng;
using ZenteVel.GUI;

namespace ZenteVel.ConfigSettings.Settings
{
    /// <summary>
    /// The base of every configuration item: its key, host, parent and source, and the display
    /// state (index, visibility, read/write type) read from the source.
    /// </summary>
    public class ConfigUiItem : ViewBase
    {
        protected string _Key;
        protected IConfigUiHost _Host;
        protected ConfigUiItem _Parent;
        protected ISettingSourceCommon _SetSrc;
        protected string _DisplayIndex = "0";
        protected bool _IsVisible = true;
        protected RWType _RwType = RWType.None;

        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        public IConfigUiHost Host
        {
            get { return _Host; }
        }

        public ConfigUiItem Parent
        {
            get { return _Parent; }
        }

        public string DisplayIndex
        {
            get { return _DisplayIndex; }
            set { _DisplayIndex = value; }
        }

        public bool IsVisible
        {
            get { return _IsVisible; }
        }

        public RWType RwType
        {
            get { return _RwType; }
        }

        /// <summary>
        /// The item's name in the host's culture; null without a host or culture.
        /// </summary>
        public string UserName
        {
            get { return _Host?.UiCulture?.CultureSource?.GetUserName(_Key); }
        }

        protected ISettingSourceCommon SetSrc
        {
            get { return _SetSrc; }
        }

        /// <summary>
        /// Stores host, parent and source; with a source, reads visibility and read/write type
        /// from it. The host is never used here, so it may be null.
        /// </summary>
        public virtual void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            _Host = Host;
            _Parent = Parent;
            _SetSrc = DataSource;
            if (DataSource != null)
            {
                _IsVisible = DataSource.GetVisibility();
                _RwType = DataSource.GetRwType();
            }
            NotifyPropertyChanged(nameof(IsVisible));
        }

        /// <summary>
        /// Moves the item to another display index of its source and re-initialises it from
        /// there; false when the index is unchanged.
        /// </summary>
        public virtual bool ChangeDisplayIndex(string NewIndex)
        {
            if (NewIndex == DisplayIndex)
            {
                return false;
            }
            DisplayIndex = NewIndex;
            _SetSrc?.UpdateDisplayIndex(NewIndex);
            Init(Host, Parent, _SetSrc);
            Host?.ChangeNotification(this);
            return true;
        }
    }
}
