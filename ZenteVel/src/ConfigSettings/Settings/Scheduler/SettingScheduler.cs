namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// A schedule item; its source is an ISettingSchedulerUtil.
    /// </summary>
    public class SettingScheduler : ConfigUiItem, ISettingInit
    {
    }
}
