/*
 * Stores metadata pages by MetadataPageId and merges new metadata without changing the current
 * instance. Update copies the dictionary, folds the provider's pages into the copy and returns a
 * new repository built on it. Device-info and OS-driver pages are merged field by field, and any
 * other page is replaced whole.
 */
using System;
using System.Collections.Generic;

namespace customizerDriversLib.Entry.Metadata
{
    public class MetadataRepository: IMetadataProvider
    {
        private readonly Dictionary<MetadataPageId, IMetadata> _store;

        /// <summary>
        /// Takes the dictionary without copying it; Update always passes a fresh copy, so two
        /// repositories never share one.
        /// </summary>
        private MetadataRepository(Dictionary<MetadataPageId, IMetadata> store)
        {
            _store = store;
        }

        public MetadataRepository() : this(new Dictionary<MetadataPageId, IMetadata>())
        {
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so items must not repeat a page id.
        /// </summary>
        public MetadataRepository(IEnumerable<KeyValuePair<MetadataPageId, IMetadata>> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            _store = new Dictionary<MetadataPageId, IMetadata>();

            foreach (var item in items)
            {
                _store.Add(item.Key, item.Value);
            }
        }

        public MetadataRepository Update(IMetadataProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            var dic = new Dictionary<MetadataPageId, IMetadata>(_store);

            foreach (var metaData in provider.GetAllMetadata())
            {
                foreach (var pageId in metaData.GetAllPages() )
                {

                    // Existence is checked against the copy, so a page that two incoming metadata
                    // share merges the second into the first instead of losing one of them.
                    if (dic.TryGetValue(pageId, out var val))
                    {
                        // if exist: update or replace

                        if (pageId.PType == typeof(IDeviceInfo))
                        {
                            // The stored page is copied into a new DeviceInfo, so it is not
                            // changed in place. If val is not an IDeviceInfo, the null entry is
                            // skipped and the merge starts from an empty info.
                            var newIDeviceInfo = new DeviceInfo(val as IDeviceInfo);
                            // A metaData that is not an IDeviceInfo becomes null, and
                            // IsThereAnUpdate(null) is false, so the stored page stays.
                            var update = metaData as IDeviceInfo;

                            if (newIDeviceInfo.IsThereAnUpdate(update))
                            {
                                newIDeviceInfo.Update(update);

                                dic.Remove(pageId);
                                dic.Add(pageId, newIDeviceInfo);
                            }
                        }
                        else if(pageId.PType == typeof(IOsDriverMetadata))
                        {
                            var newOsDriverMetadata = new OsDriverMetadata(val as IOsDriverMetadata);
                            var update = metaData as IOsDriverMetadata;

                            if (newOsDriverMetadata.IsThereAnUpdate(update))
                            {
                                dic.Remove(pageId);
                                dic.Add(pageId, newOsDriverMetadata.Update(update));
                            }
                        }
                        else
                        {
                            // Any other page type is replaced by the incoming metadata without
                            // merging.
                            dic.Remove(pageId);
                            dic.Add(pageId, metaData);
                        }
                    }
                    else
                    {
                        // else insert
                        dic.Add(pageId, metaData);
                    }
                }
            }

            return new MetadataRepository(dic);
        }


        public IReadOnlyCollection<IMetadata> GetAllMetadata()
        {
            // Because Update calls GetAllMetadata on its provider, a MetadataRepository cannot be
            // passed as the provider to another repository's Update.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Looks up the one key made of typeof(T) and id. A missing page yields default(T), and a
        /// stored value that is not a T makes the cast throw.
        /// </summary>
        public T? GetMetadata<T>(string id) where T : IMetadata
        {
            var res = new List<T>();
            if (_store.TryGetValue(new MetadataPageId(typeof(T), id), out var page))
            {
                res.Add((T)page);
            }

            if (res.Count == 0)
            {
                return default(T);
            }

            if (res.Count > 1)
            {
                throw new InvalidOperationException(
                    $"The type {typeof(T)} and ID {id} are not unique.");
            }

            return res[0];
        }

        /// <summary>
        /// Returns every page whose key type is exactly T, whatever its id, as a new list in
        /// dictionary enumeration order.
        /// </summary>
        public IReadOnlyCollection<T> GetMetadata<T>() where T : IMetadata
        {
            var res = new List<T>();

            foreach (var key in _store.Keys)
            {
                if (key.PType == typeof(T))
                {
                    res.Add((T)_store[key]);
                }
            }

            return res;
        }
    }
}
