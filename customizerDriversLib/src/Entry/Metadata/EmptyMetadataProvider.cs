/*
 * Null-object provider: each query returns a new empty list, and the id lookup returns default(T),
 * which is null for reference types.
 */
using System.Collections.Generic;

namespace customizerDriversLib.Entry.Metadata
{
    public class EmptyMetadataProvider : IMetadataProvider
    {
        public IReadOnlyCollection<IMetadata> GetAllMetadata()
        {
            return new List<IMetadata>();
        }

        public T GetMetadata<T>(string id) where T : IMetadata
        {
            return default(T);
        }

        public IReadOnlyCollection<T> GetMetadata<T>() where T : IMetadata
        {
            return new List<T>();
        }
    }
}
