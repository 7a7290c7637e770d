using System.Xml.Linq;
using ZenteVel.Culture;
using ZenteVel.Package.Culture;

namespace PelvaVio.UiCore.Culture
{
    /// <summary>
    /// The texts a configuration carries for one culture, in the shape of a culture file
    /// (&lt;Culture Type="en-US"&gt;&lt;Text Key UserName LongName ToolTip/&gt;&lt;/Culture&gt;,
    /// see XmlCultureSource), described by the configuration's memory map and version.
    /// </summary>
    public class ConfigCultureSource : ICultureSource
    {
        private readonly XmlCultureSource _Texts;
        private readonly CultureXmlInfo _Info;

        public ConfigCultureSource(string MemMapKey, string ConfigVersion, XElement CultureElement)
        {
            _Texts = new XmlCultureSource(CultureElement);
            _Info = new CultureXmlInfo
            {
                Type = _Texts.GetCultureInfo().Type,
                MemMapKey = MemMapKey,
                Version = ConfigVersion,
                Rank = _Texts.GetCultureInfo().Rank
            };
        }

        public string GetUserName(string Key)
        {
            return _Texts.GetUserName(Key);
        }

        public string[] GetUserNames(string[] Keys)
        {
            return _Texts.GetUserNames(Keys);
        }

        public string GetLongName(string Key)
        {
            return _Texts.GetLongName(Key);
        }

        public string GetToolTipHelp(string Key)
        {
            return _Texts.GetToolTipHelp(Key);
        }

        public CultureXmlInfo GetCultureInfo()
        {
            return _Info;
        }
    }
}
