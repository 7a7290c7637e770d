using ZenteVel.Setting;

namespace ZenteVel.ConfigSettings
{
    /// <summary>
    /// An item that saves itself as a key/value dictionary.
    /// </summary>
    public interface ISettingsGetDictionary
    {
        void GetSettingsDictionary(ISettingsPopulate Populator);
    }
}
