using ZenteVel.Package.Culture;

namespace ZenteVel.Culture
{
    /// <summary>
    /// Localised texts by key. Each getter returns null for a key the source does not know.
    /// </summary>
    public interface ICultureSource
    {
        string GetUserName(string Key);

        string[] GetUserNames(string[] Keys);

        string GetLongName(string Key);

        string GetToolTipHelp(string Key);

        CultureXmlInfo GetCultureInfo();
    }
}
