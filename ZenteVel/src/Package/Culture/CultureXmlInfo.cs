namespace ZenteVel.Package.Culture
{
    /// <summary>
    /// Descriptor of a culture file. Version is "major.minor"; the higher Rank wins where culture
    /// sources overlap.
    /// </summary>
    public class CultureXmlInfo
    {
        public string Version { get; set; }

        public string Type { get; set; }

        public string MemMapKey { get; set; }

        public int Rank { get; set; }
    }
}
