using ZenteVel.GUI;

namespace ZenteVel.ConfigSettings.Settings.TimeZone
{
    /// <summary>
    /// The source of a time-zone setting; Culture is null without a user interface.
    /// </summary>
    public interface ISetTimeZoneUtil : ISettingSourceCommon
    {
        UiCulture Culture { get; }
    }
}
