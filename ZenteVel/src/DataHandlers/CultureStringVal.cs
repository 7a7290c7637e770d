/*
 * Wraps a culture string and an optional language tag as a Val of ValType.CultureString. ToString,
 * ValueObj and Value all yield the raw text, and equality and hashing look only at the text, never
 * the tag.
 */
using System;
using System.Collections.Generic;

namespace ZenteVel.DataHandlers
{
    public class CultureStringVal : Val, IEquatable<CultureStringVal>
    {
        readonly string _Value;
        readonly string _languageTag;
        /// <summary>
        /// Leaves the language tag null, so Culture returns null for values built here.
        /// </summary>
        public CultureStringVal(string Value)
        {
            _Value = Value;
        }
        public CultureStringVal(string Value, string languageTag)
        {
            _Value = Value;
            _languageTag = languageTag;
        }

        public override ValType ValueType
        {
            get { return ValType.CultureString; }
        }

        public override object ValueObj
        {
            get { return _Value; }
        }
        public string Value
        {
            get { return _Value; }
        }

        public string Culture
        {
            get { return _languageTag; }
        }

        public override string ToString()
        {
            return _Value;
        }

        /// <summary>
        /// An argument that is not a CultureStringVal, or is null, goes to Val's reference check
        /// and so compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CultureStringVal))
                return base.Equals(obj);
            return Equals(obj as CultureStringVal);
        }
        public override int GetHashCode()
        {
            var hashCode = -1912271631;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_Value);
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }
        /// <summary>
        /// Values with the same text but different tags, such as one tagged and one untagged, count
        /// as equal.
        /// </summary>
        public bool Equals(CultureStringVal other)
        {
            return !(other is null) &&
                   _Value == other._Value &&
                   ValueType == other.ValueType;
        }
    }
}
