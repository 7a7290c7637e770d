namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// A schedule of the type its source names, on the source's clock.
    /// </summary>
    public class SettingScheduler : ConfigUiItem, ISettingInit
    {
        private ISettingSchedulerUtil Util
        {
            get { return (ISettingSchedulerUtil)_SetSrc; }
        }

        public string TypeName
        {
            get { return Util?.GetTypeName(); }
        }

        public ICurrentTime Time
        {
            get { return Util?.Time; }
        }
    }
}
