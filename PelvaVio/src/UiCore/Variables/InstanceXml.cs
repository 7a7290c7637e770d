using System.Xml.Linq;

namespace PelvaVio.UiCore.Variables
{
    /// <summary>
    /// Instance keys of a configuration. No configuration or code forms instance keys (repeat
    /// groups rename their child keys themselves), so every key is a plain key: it is its own base
    /// key, it has no instance id, and its Key element needs no text replaced.
    /// </summary>
    public static class InstanceXml
    {
        public static string GetBaseKey(string Key)
        {
            return Key;
        }

        public static int? GetInstanceIdOfKey(string Key)
        {
            return null;
        }

        public static XElement ReplaceText(int? InstanceId, XElement KeyXml)
        {
            return KeyXml;
        }
    }
}
