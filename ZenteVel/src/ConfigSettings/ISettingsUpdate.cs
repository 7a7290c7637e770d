using ZenteVel.Setting;

namespace ZenteVel.ConfigSettings
{
    /// <summary>
    /// An item that takes its value from device bytes or from saved settings.
    /// </summary>
    public interface ISettingsUpdate
    {
        bool CanDoDeviceUpdate();
        void Update(byte[] Data);
        void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData, UpdateMode Mode);
    }
}
