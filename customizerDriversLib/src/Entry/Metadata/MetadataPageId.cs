/*
 * Key for a metadata page, made of a page type and an optional id, used as the dictionary key in
 * MetadataRepository. Two keys are equal when both type and id match, and two null ids count as
 * equal. The hash combines the same two values, so equality and hashing agree. A null page type is
 * rejected.
 */
using System;

namespace customizerDriversLib.Entry.Metadata
{
    public class MetadataPageId : IEquatable<MetadataPageId>
    {
        private readonly Type _pageType;

        private readonly string? _id;

        public MetadataPageId(Type pageType, string? id)
        {
            _pageType = pageType ?? throw new ArgumentNullException(nameof(pageType));
            _id = id;
        }

        public MetadataPageId(Type pageType) : this(pageType, null)
        {
        }

        public Type PType => _pageType;

        public string? Id => _id;


        public override string ToString()
        {
            return "MetaPageId <" + _pageType.Name + ", " + (_id ?? "null") + ">";
        }

        public bool Equals(MetadataPageId? other)
        {
            var res = false;
            if (other != null && other._pageType == _pageType && other._id == _id)
            {
                res = true;
            }

            return res;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as MetadataPageId);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_pageType, _id);
        }
    }
}
