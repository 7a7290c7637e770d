using System.Collections.Generic;

namespace customizerDriversLib.Entry.Metadata
{
    public interface IMetadataProvider
    {
        IReadOnlyCollection<IMetadata> GetAllMetadata();

        /// <summary>
        /// The page of type T with this id (null for the single page), or default.
        /// </summary>
        T GetMetadata<T>(string id) where T : IMetadata;

        /// <summary>
        /// Every page of type T.
        /// </summary>
        IReadOnlyCollection<T> GetMetadata<T>() where T : IMetadata;
    }
}
