using System.Xml.Linq;

namespace PelvaVio.UiCore.ConfigMng
{
    /// <summary>
    /// The display element of a setting: the one under its Key's Displays whose Index equals the
    /// given index, or null.
    /// </summary>
    public interface ISettingDisplaySource
    {
        XElement GetDisplayXml(string Key, string Index);
    }
}
