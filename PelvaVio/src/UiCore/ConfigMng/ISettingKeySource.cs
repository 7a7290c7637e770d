using System.Xml.Linq;

namespace PelvaVio.UiCore.ConfigMng
{
    /// <summary>
    /// The Key element of a configuration, or null for an unknown key.
    /// </summary>
    public interface ISettingKeySource
    {
        XElement GetKeyXml(string Key);
    }
}
