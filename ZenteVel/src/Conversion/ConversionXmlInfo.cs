using customizerLib;

namespace ZenteVel.Conversion
{
    /// <summary>
    /// Descriptor of a conversion file.
    /// </summary>
    public class ConversionXmlInfo
    {
        public string Key { get; set; }

        public CVersion Version { get; set; }

        public string MemoryMap { get; set; }
    }
}
