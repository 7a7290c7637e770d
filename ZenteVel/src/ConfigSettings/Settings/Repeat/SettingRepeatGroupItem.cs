using ZenteVel.ConfigMng;
using ZenteVel.GUI;

namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    /// <summary>
    /// One item of a repeat group: a child host at a one-based position, with a command that
    /// removes it from its group.
    /// </summary>
    public class SettingRepeatGroupItem : ViewBase
    {
        private readonly ISetRepeatParent _Parent;
        private int _Position;

        public SettingRepeatGroupItem(ISetRepeatParent Parent, ICfgUiHostCons Host, int Position)
        {
            _Parent = Parent;
            this.Host = Host;
            _Position = Position;
            CRemove = new Command(() => _Parent.Remove(this), true);
        }

        public ICfgUiHostCons Host { get; }

        public Command CRemove { get; }

        public int Position
        {
            get { return _Position; }
            set
            {
                if (_Position != value)
                {
                    _Position = value;
                    NotifyPropertyChanged(nameof(Position));
                }
            }
        }
    }
}
