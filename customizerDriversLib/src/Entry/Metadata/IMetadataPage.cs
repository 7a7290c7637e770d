using System;

namespace customizerDriversLib.Entry.Metadata
{
    /// <summary>
    /// One page of metadata of type T, with its optional id.
    /// </summary>
    public interface IMetadataPage<T>
        where T : IMetadata
    {
        string GetId();

        Type GetMdType();

        T GetData();
    }
}
