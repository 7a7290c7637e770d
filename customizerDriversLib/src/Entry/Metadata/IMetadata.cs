using System.Collections.Generic;

namespace customizerDriversLib.Entry.Metadata
{
    /// <summary>
    /// A set of metadata that names the pages it holds.
    /// </summary>
    public interface IMetadata
    {
        IReadOnlyCollection<MetadataPageId> GetAllPages();
    }
}
