/*
 * Keeps one culture XML element in memory and answers text lookups from it. The constructor reads
 * the root's attributes once into a CultureXmlInfo, which GetCultureInfo hands back unchanged.
 * Every text getter goes through Get, which finds the Text child by key and returns the named
 * attribute.
 */
using System.Linq;
using System.Xml.Linq;
using ZenteVel.Package.Culture;

namespace ZenteVel.Culture
{
    /// <summary>
    /// Texts of one culture file:
    /// &lt;Culture Type="en-US" MemMapKey="MM" Version="1.0" Rank="1"&gt;
    ///   &lt;Text Key="k" UserName="Name" LongName="Long name" ToolTip="Help"/&gt;
    /// &lt;/Culture&gt;
    /// An absent attribute gives null for that text.
    /// </summary>
    public class XmlCultureSource : ICultureSource
    {
        private readonly XElement _Culture;
        private readonly CultureXmlInfo _Info;

        public XmlCultureSource(XElement Culture)
        {
            _Culture = Culture;
            // Casting a missing attribute gives null, so Version falls back to "1.0" and Rank to
            // 0; a Rank that is not an integer makes the cast throw.
            _Info = new CultureXmlInfo
            {
                Type = (string)Culture.Attribute("Type"),
                MemMapKey = (string)Culture.Attribute("MemMapKey"),
                Version = (string)Culture.Attribute("Version") ?? "1.0",
                Rank = (int?)Culture.Attribute("Rank") ?? 0
            };
        }

        public string GetUserName(string Key)
        {
            return Get(Key, "UserName");
        }

        public string[] GetUserNames(string[] Keys)
        {
            return Keys.Select(GetUserName).ToArray();
        }

        public string GetLongName(string Key)
        {
            return Get(Key, "LongName");
        }

        public string GetToolTipHelp(string Key)
        {
            return Get(Key, "ToolTip");
        }

        public CultureXmlInfo GetCultureInfo()
        {
            return _Info;
        }

        private string Get(string Key, string Attribute)
        {
            // The search runs through the children on every call, and with duplicate keys the
            // first Text element wins.
            XElement text = _Culture.Elements("Text").FirstOrDefault(x => (string)x.Attribute("Key") == Key);
            return text == null ? null : (string)text.Attribute(Attribute);
        }
    }
}
