using System.Collections.Generic;

namespace ZenteVel.Setting
{
    /// <summary>
    /// Receives the saved dictionary of each item.
    /// </summary>
    public interface ISettingsPopulate
    {
        void AddSetting(string Key, Dictionary<string, string> Values);
    }
}
