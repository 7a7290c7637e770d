namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// The source of a scheduler setting: its type name and clock.
    /// </summary>
    public interface ISettingSchedulerUtil : ISettingSourceCommon
    {
        string GetTypeName();
        ICurrentTime Time { get; }
    }
}
