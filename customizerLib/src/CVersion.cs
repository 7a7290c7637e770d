/*
 * Represents a version with major and minor numbers, an optional revision, and optional
 * dot-separated pre-release and build identifiers, parsed from text such as "1.2.3-rc.1+exp" and
 * ordered much like semantic versioning. Parse and TryParse go through TryRead. TryRead first cuts
 * off the build at the first '+', reads the numeric parts with TryReadDigits and ReadComponent,
 * then validates the pre-release through TryNormalizePreRelease; only an Ok status produces an
 * instance. Every operator, Equals and CompareTo ends in CompareComponents, which orders by major,
 * minor, then revision (a missing revision counts as 0), then pre-release, and never reads the
 * build. Instances stay mutable through Change, which rewrites every field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace customizerLib
{
    /// <summary>
    /// Equality and ordering are value based over major, minor, revision and pre-release, so two
    /// instances that differ only in build compare equal and hash alike.
    /// </summary>
    public class CVersion : IEquatable<CVersion>, IComparable<CVersion>
    {
        private int _major;
        private int _minor;
        /// <summary>
        /// Null means the text had no third number; ToString then prints two parts, while
        /// comparison and hashing treat it as 0, so 1.2 equals 1.2.0.
        /// </summary>
        private int? _revision;
        /// <summary>
        /// Stored without the leading '-'; null or empty means a release, which ranks above any
        /// pre-release with the same numbers.
        /// </summary>
        private string _preRelease;
        /// <summary>
        /// Stored without the leading '+'; used only by ToString and copied by Change, never read
        /// by equality, hashing or ordering.
        /// </summary>
        private string _build;

        /// <summary>
        /// Outcome of TryRead; Negative and Overflow separate a '-'-prefixed or int-overflowing
        /// numeric part from plain malformed text, though TryParse treats every non-Ok value alike
        /// as failure.
        /// </summary>
        private enum ComponentStatus
        {
            Ok,
            Invalid,
            Negative,
            Overflow
        }

        /// <summary>
        /// Each string goes through the strict string constructor, so one null or invalid entry
        /// throws and no partial list is returned.
        /// </summary>
        public static IList<CVersion> Create(IList<string> versions)
        {
            if (versions == null)
            {
                throw new ArgumentNullException(nameof(versions));
            }

            var ret = new List<CVersion>(versions.Count);

            foreach(var version in versions)
            {
                ret.Add(new CVersion(version));
            }

            return ret;
        }

        /// <summary>
        /// Each element goes through ToString, so minor and revision come back zero-padded, e.g.
        /// 1.2.3 becomes "1.02.03".
        /// </summary>
        public static IList<string> Create(IList<CVersion> versions)
        {
            if (versions == null)
            {
                throw new ArgumentNullException(nameof(versions));
            }

            var ret = new List<string>(versions.Count);

            foreach (var version in versions)
            {
                ret.Add(version.ToString());
            }

            return ret;
        }

        /// <summary>
        /// The reference check covers null == null; a null left side against a non-null right side
        /// is false, and otherwise IsEqual handles a null right side.
        /// </summary>
        public static bool operator ==(CVersion f1, CVersion f2)
        {
            if (ReferenceEquals(f1, f2))
            {
                return true;
            }

            if (f1 is null)
            {
                return false;
            }

            return f1.IsEqual(f2);
        }

        /// <summary>
        /// Kept as the exact negation of ==, so both-null returns false and a single null side
        /// returns true.
        /// </summary>
        public static bool operator !=(CVersion f1, CVersion f2)
        {
            if (ReferenceEquals(f1, f2))
            {
                return false;
            }

            if (f1 is null)
            {
                return true;
            }

            return f1.IsNotEqual(f2);
        }

        /// <summary>
        /// A null left operand makes the ordering operators false, and a null right operand also
        /// gives false through the instance methods; for the same reference &gt; and &lt; are false
        /// while &gt;= and &lt;= are true.
        /// </summary>
        public static bool operator >(CVersion f1, CVersion f2)
        {
            if (ReferenceEquals(f1, f2))
            {
                return false;
            }

            if (f1 is null)
            {
                return false;
            }

            return f1.IsGreaterThan(f2);
        }

        public static bool operator <(CVersion f1, CVersion f2)
        {
            if (ReferenceEquals(f1, f2))
            {
                return false;
            }

            if (f1 is null)
            {
                return false;
            }

            return f1.IsLessThan(f2);
        }

        /// <summary>
        /// The same reference, including both null, counts as equal, so this returns true without
        /// comparing.
        /// </summary>
        public static bool operator >=(CVersion f1, CVersion f2)
        {
            if (ReferenceEquals(f1, f2))
            {
                return true;
            }

            if (f1 is null)
            {
                return false;
            }

            return f1.IsEqualToOrGreaterThan(f2);
        }

        public static bool operator <=(CVersion f1, CVersion f2)
        {
            if (ReferenceEquals(f1, f2))
            {
                return true;
            }

            if (f1 is null)
            {
                return false;
            }

            return f1.IsEqualToOrLessThan(f2);
        }

        /// <summary>
        /// Leaves every field at its default: 0.0 with no revision, pre-release or build, which
        /// prints as "0.00".
        /// </summary>
        public CVersion()
        {
        }

        /// <summary>
        /// Accepts only strict syntax, so no 'v' prefix or surrounding whitespace; parsing fills a
        /// temporary instance whose fields are then copied in through Assign.
        /// </summary>
        public CVersion(string version)
        {
            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            if (!TryParse(version, out var parsed))
            {
                throw new ArgumentException("Invalid version string: " + version, nameof(version));
            }

            // HasValue is passed so that a missing revision stays null rather than becoming 0.
            Assign(parsed._major, parsed._minor, parsed._revision.HasValue, parsed._revision.GetValueOrDefault(), parsed._preRelease, parsed._build);
        }

        /// <summary>
        /// Sets no revision, so HasRevision is false and ToString prints only major and minor.
        /// </summary>
        public CVersion(int major, int minor)
        {
            if (major < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(major), major, "Version component cannot be negative.");
            }

            if (minor < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(minor), minor, "Version component cannot be negative.");
            }

            _major = major;
            _minor = minor;
        }

        /// <summary>
        /// Unlike the two-part constructor this always sets a revision, even 0, so (1, 2, 0) prints
        /// as "1.02.00"; a malformed pre-release or build throws ArgumentException from the checks
        /// below.
        /// </summary>
        public CVersion(int major, int minor, int revision, string preRelease = null, string build = null)
        {
            if (major < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(major), major, "Version component cannot be negative.");
            }

            if (minor < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(minor), minor, "Version component cannot be negative.");
            }

            if (revision < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(revision), revision, "Version component cannot be negative.");
            }

            _major = major;
            _minor = minor;
            _revision = revision;
            // Empty becomes null; a numeric identifier with a leading zero such as "01" is
            // rejected, not trimmed, because strict mode is used.
            _preRelease = NormalizePreRelease(preRelease);
            _build = NormalizeBuild(build);
        }

        public bool HasRevision { get => _revision != null; }

        public int Major { get => _major; }

        public int Minor { get => _minor; }

        /// <summary>
        /// Returns 0 when no revision was given, matching how CompareComponents treats it; use
        /// HasRevision to tell 1.2 from 1.2.0.
        /// </summary>
        public int Patch { get => _revision ?? 0; }

        public string PreRelease { get => _preRelease; }

        public string Build { get => _build; }

        public bool IsPreRelease { get => !string.IsNullOrEmpty(_preRelease); }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact type match, so an instance of a derived type never equals a base
            // instance here, even with the same numbers.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return IsEqual(obj as CVersion);
        }

        public override int GetHashCode()
        {
            // Hashes exactly what CompareComponents reads, with the same null-to-default mapping,
            // so 1.2 and 1.2.0 hash alike and build is left out; Change alters the hash of an
            // existing instance.
            return HashCode.Combine(_major, _minor, _revision ?? 0, _preRelease ?? string.Empty);
        }

        public override string ToString()
        {
            // Major is unpadded while minor and revision get at least two digits, e.g. 1, 2, 3
            // gives "1.02.03"; a null revision concatenates as nothing.
            var ret = _major.ToString(CultureInfo.InvariantCulture) + "." +
                string.Format(CultureInfo.InvariantCulture, "{0:d2}", _minor) +
                (_revision == null ? null : "." + string.Format(CultureInfo.InvariantCulture, "{0:d2}", _revision));

            if (!string.IsNullOrEmpty(_preRelease))
            {
                ret += "-" + _preRelease;
            }

            if (!string.IsNullOrEmpty(_build))
            {
                ret += "+" + _build;
            }

            return ret;
        }

        public bool IsEqual(CVersion versionToCompare)
        {
            // This check goes through the overloaded ==, which for a non-null argument calls
            // IsEqual(null) once and stops at its ReferenceEquals test; if operator == called
            // IsEqual before that test, the two would recurse.
            if (versionToCompare == null)
            {
                return false;
            }

            return CompareComponents(versionToCompare) == 0;
        }

        /// <summary>
        /// Major and minor must match; revisions are compared only when both sides have one, so 1.2
        /// matches 1.2.7 while 1.2.3 does not; the pre-release must also match and build is
        /// ignored.
        /// </summary>
        public bool IsEqualIgnorePatch(CVersion versionToCompare)
        {
            if (versionToCompare == null)
            {
                return false;
            }

            if (_major != versionToCompare._major || _minor != versionToCompare._minor)
            {
                return false;
            }

            if (_revision != null && versionToCompare._revision != null && _revision != versionToCompare._revision)
            {
                return false;
            }

            return ComparePreRelease(_preRelease, versionToCompare._preRelease) == 0;
        }

        public bool IsNotEqual(CVersion versionToCompare)
        {
            return !IsEqual(versionToCompare);
        }

        /// <summary>
        /// A null argument returns false here, while CompareTo treats null as smaller.
        /// </summary>
        public bool IsEqualToOrGreaterThan(CVersion versionToCompare)
        {
            if (versionToCompare == null)
            {
                return false;
            }

            return CompareComponents(versionToCompare) >= 0;
        }

        public bool IsGreaterThan(CVersion versionToCompare)
        {
            if (versionToCompare == null)
            {
                return false;
            }

            return CompareComponents(versionToCompare) > 0;
        }

        public bool IsLessThan(CVersion versionToCompare)
        {
            if (versionToCompare == null)
            {
                return false;
            }

            return CompareComponents(versionToCompare) < 0;
        }

        public bool IsEqualToOrLessThan(CVersion versionToCompare)
        {
            if (versionToCompare == null)
            {
                return false;
            }

            return CompareComponents(versionToCompare) <= 0;
        }

        /// <summary>
        /// Copies every field including build, so this instance takes on the argument's value; an
        /// instance already used as a dictionary key or set member gets a new hash.
        /// </summary>
        public void Change(CVersion version)
        {
            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            _major = version._major;
            _minor = version._minor;
            _revision = version._revision;
            _preRelease = version._preRelease;
            _build = version._build;
        }

        /// <summary>
        /// Keeps major, minor and whether a revision exists, but drops pre-release and build, so
        /// 1.2.3-rc+7 gives 1.2.3 and 1.2-rc gives 1.2.
        /// </summary>
        public CVersion BaseVersion()
        {
            if (_revision != null)
            {
                return new CVersion(_major, _minor, _revision.Value);
            }

            return new CVersion(_major, _minor);
        }

        /// <summary>
        /// Unlike IsEqualIgnorePatch this skips the revision entirely, so 1.2.3 and 1.2.9 compare
        /// as 0 while 1.2-rc sorts below 1.2.9; a null argument sorts below this instance.
        /// </summary>
        public int CompareIgnorePatch(CVersion version)
        {
            if (version == null)
            {
                return 1;
            }

            var comparison = _major.CompareTo(version._major);
            if (comparison != 0)
            {
                return comparison;
            }

            comparison = _minor.CompareTo(version._minor);
            if (comparison != 0)
            {
                return comparison;
            }

            return ComparePreRelease(_preRelease, version._preRelease);
        }

        /// <summary>
        /// Stores raw values without validation, so callers must pass values TryRead has already
        /// checked.
        /// </summary>
        private void Assign(int major, int minor, bool hasRevision, int revision, string preRelease, string build)
        {
            _major = major;
            _minor = minor;
            _revision = hasRevision ? revision : (int?)null;
            _preRelease = preRelease;
            _build = build;
        }

        /// <summary>
        /// Revision is compared, with null read as 0, before the pre-release is reached, so
        /// 1.2.1-rc is greater than 1.2.0 while 1.2.0-rc is less than 1.2.
        /// </summary>
        private int CompareComponents(CVersion other)
        {
            var comparison = _major.CompareTo(other._major);
            if (comparison != 0)
            {
                return comparison;
            }

            comparison = _minor.CompareTo(other._minor);
            if (comparison != 0)
            {
                return comparison;
            }

            var revision = _revision ?? 0;
            var otherRevision = other._revision ?? 0;
            comparison = revision.CompareTo(otherRevision);
            if (comparison != 0)
            {
                return comparison;
            }

            return ComparePreRelease(_preRelease, other._preRelease);
        }

        /// <summary>
        /// No pre-release outranks any pre-release; otherwise identifiers are compared pairwise
        /// and, when one list is a prefix of the other, the shorter ranks lower, e.g. "alpha" &lt;
        /// "alpha.1" &lt; "alpha.beta" &lt; "beta".
        /// </summary>
        private static int ComparePreRelease(string left, string right)
        {
            var leftIsPreRelease = !string.IsNullOrEmpty(left);
            var rightIsPreRelease = !string.IsNullOrEmpty(right);

            if (!leftIsPreRelease && !rightIsPreRelease)
            {
                return 0;
            }

            if (!leftIsPreRelease)
            {
                return 1;
            }

            if (!rightIsPreRelease)
            {
                return -1;
            }

            var leftIdentifiers = left.Split('.');
            var rightIdentifiers = right.Split('.');
            var length = Math.Min(leftIdentifiers.Length, rightIdentifiers.Length);

            for (var i = 0; i < length; i++)
            {
                var comparison = CompareIdentifier(leftIdentifiers[i], rightIdentifiers[i]);
                if (comparison != 0)
                {
                    return comparison;
                }
            }

            // Reached only when every shared identifier matched, so "rc" against "rc.1" returns -1
            // here.
            return leftIdentifiers.Length.CompareTo(rightIdentifiers.Length);
        }

        /// <summary>
        /// Numeric identifiers compare as numbers, so "2" &lt; "10"; a numeric identifier ranks
        /// below any non-numeric one, and two non-numeric ones compare by ordinal char code, so
        /// uppercase sorts before lowercase.
        /// </summary>
        private static int CompareIdentifier(string left, string right)
        {
            var leftIsNumber = IsNumericIdentifier(left, out var leftNumber);
            var rightIsNumber = IsNumericIdentifier(right, out var rightNumber);

            if (leftIsNumber && rightIsNumber)
            {
                return leftNumber.CompareTo(rightNumber);
            }

            if (leftIsNumber)
            {
                return -1;
            }

            if (rightIsNumber)
            {
                return 1;
            }

            return string.CompareOrdinal(left, right);
        }

        /// <summary>
        /// An all-digit identifier too large for int fails TryParse and is then treated as
        /// non-numeric, comparing ordinally and ranking above every numeric identifier.
        /// </summary>
        private static bool IsNumericIdentifier(string text, out int value)
        {
            value = 0;
            if (!IsAllDigits(text))
            {
                return false;
            }

            return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }

        public bool Equals(CVersion version)
        {
            if (version == null)
            {
                return false;
            }

            return IsEqual(version);
        }

        /// <summary>
        /// Null sorts below any instance; otherwise up to two full comparisons run, through
        /// IsGreaterThan and then IsEqual, giving the same order as the operators.
        /// </summary>
        public int CompareTo(CVersion version)
        {
            if (version == null)
            {
                return 1;
            }

            if (IsGreaterThan(version))
            {
                return 1;
            }

            if (IsEqual(version))
            {
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// With loose set, a leading 'v', '=' or whitespace, trailing whitespace, leading zeros in
        /// pre-release numbers and a pre-release without '-' are accepted; any failure throws
        /// ArgumentException whatever status TryRead produced.
        /// </summary>
        public static CVersion Parse(string input, bool loose = false)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (!TryParse(input, loose, out var result))
            {
                throw new ArgumentException("Invalid version string: " + input, nameof(input));
            }

            return result;
        }

        /// <summary>
        /// Strict form; returns false rather than throwing, including for null input.
        /// </summary>
        public static bool TryParse(string input, out CVersion result)
        {
            return TryParse(input, false, out result);
        }

        public static bool TryParse(string input, bool loose, out CVersion result)
        {
            var ret = false;
            result = null;

            if (input != null)
            {
                if (TryRead(input, loose, out var major, out var minor, out var hasRevision, out var revision, out var preRelease, out var build) == ComponentStatus.Ok)
                {
                    var version = new CVersion();
                    version.Assign(major, minor, hasRevision, revision, preRelease, build);

                    result = version;
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Used by the numeric constructor; strict mode allows no leading-zero numeric identifiers
        /// and only ASCII letters, digits and '-' in each dot-separated part.
        /// </summary>
        private static string NormalizePreRelease(string preRelease)
        {
            if (string.IsNullOrEmpty(preRelease))
            {
                return null;
            }

            if (!TryNormalizePreRelease(preRelease, false, out var normalized))
            {
                throw new ArgumentException("Invalid pre-release version: " + preRelease, nameof(preRelease));
            }

            return normalized;
        }

        /// <summary>
        /// Build identifiers follow the same character and empty-part rules as pre-release
        /// identifiers but may keep leading zeros, so "001" is accepted.
        /// </summary>
        private static string NormalizeBuild(string build)
        {
            if (string.IsNullOrEmpty(build))
            {
                return null;
            }

            if (!IsValidBuild(build))
            {
                throw new ArgumentException("Invalid build metadata: " + build, nameof(build));
            }

            return build;
        }

        /// <summary>
        /// Gets ASCII-digit tokens from TryReadDigits and '-'-prefixed tokens from
        /// StatusOfRejectedToken; when int.TryParse fails on a well-formed integer the cause is
        /// size, so "99999999999" gives Overflow and "-99999999999" gives Negative.
        /// </summary>
        private static ComponentStatus ReadComponent(string text, out int value)
        {
            value = 0;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                if (value < 0)
                {
                    return ComponentStatus.Negative;
                }

                return ComponentStatus.Ok;
            }

            if (IsIntegerToken(text))
            {
                if (text.TrimStart()[0] == '-')
                {
                    return ComponentStatus.Negative;
                }

                return ComponentStatus.Overflow;
            }

            return ComponentStatus.Invalid;
        }

        /// <summary>
        /// Classifies a part that starts with '-': "-1" yields Negative, and "-x" falls back to
        /// Invalid, because TryReadDigits never accepts a sign.
        /// </summary>
        private static ComponentStatus StatusOfRejectedToken(string text)
        {
            var status = ReadComponent(text, out _);
            if (status == ComponentStatus.Negative || status == ComponentStatus.Overflow)
            {
                return status;
            }

            return ComponentStatus.Invalid;
        }

        /// <summary>
        /// Allows surrounding whitespace and one leading sign, but requires at least one digit
        /// after it, so "-" or "+" alone is not an integer token.
        /// </summary>
        private static bool IsIntegerToken(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            var trimmed = text.Trim();
            var index = 0;
            if (trimmed[0] == '+' || trimmed[0] == '-')
            {
                index = 1;
            }

            if (index >= trimmed.Length)
            {
                return false;
            }

            for (var i = index; i < trimmed.Length; i++)
            {
                if (!char.IsDigit(trimmed[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The build is cut off at the first '+' before anything else, so a pre-release can never
        /// contain '+', and "1.2+a+b" fails because "a+b" is not a valid build.
        /// </summary>
        private static ComponentStatus TryRead(string version, bool loose, out int major, out int minor, out bool hasRevision, out int revision, out string preRelease, out string build)
        {
            major = 0;
            minor = 0;
            hasRevision = false;
            revision = 0;
            preRelease = null;
            build = null;

            if (version == null)
            {
                return ComponentStatus.Invalid;
            }

            var text = version;

            // Loose mode strips any run of 'v', '=' and whitespace from the front, so " v=1.2" and
            // "vv1.2" both read as 1.2.
            if (loose)
            {
                var start = 0;
                while (start < text.Length && (text[start] == 'v' || text[start] == '=' || char.IsWhiteSpace(text[start])))
                {
                    start++;
                }

                text = text.Substring(start).TrimEnd();
            }

            if (text.Length == 0)
            {
                return ComponentStatus.Invalid;
            }

            var buildIndex = text.IndexOf('+');
            if (buildIndex >= 0)
            {
                var buildText = text.Substring(buildIndex + 1);
                text = text.Substring(0, buildIndex);

                if (!IsValidBuild(buildText))
                {
                    return ComponentStatus.Invalid;
                }

                build = buildText;
            }

            // Major must be digits followed at once by '.', so "1" alone or "1-rc" is Invalid; a
            // leading '-' is examined further only to report a negative number.
            if (!TryReadDigits(text, 0, out var end, out var majorText) ||
                end >= text.Length || text[end] != '.')
            {
                if (text.Length > 0 && text[0] == '-')
                {
                    return StatusOfRejectedToken(text.Split('.')[0]);
                }

                return ComponentStatus.Invalid;
            }

            // Leading zeros in numeric parts are accepted and dropped by int parsing, so "01.002"
            // reads as 1.2, which lets ToString's padded "1.02.03" parse back to 1.2.3.
            var status = ReadComponent(majorText, out major);
            if (status != ComponentStatus.Ok)
            {
                return status;
            }

            // Steps past the dot; minor must start right after it, so "1." and "1.x" are Invalid.
            end++;
            if (!TryReadDigits(text, end, out var minorEnd, out var minorText))
            {
                if (end < text.Length && text[end] == '-')
                {
                    return StatusOfRejectedToken(text.Substring(end).Split('.')[0]);
                }

                return ComponentStatus.Invalid;
            }

            status = ReadComponent(minorText, out minor);
            if (status != ComponentStatus.Ok)
            {
                return status;
            }

            end = minorEnd;
            // A third part is optional, but once a dot follows minor, digits must follow that dot,
            // so "1.2." is Invalid while "1.2" and "1.2-rc" are valid.
            if (end < text.Length && text[end] == '.')
            {
                var revisionStart = end + 1;
                if (TryReadDigits(text, revisionStart, out var revisionEnd, out var revisionText))
                {
                    status = ReadComponent(revisionText, out revision);
                    if (status != ComponentStatus.Ok)
                    {
                        return status;
                    }

                    hasRevision = true;
                    end = revisionEnd;
                }
                else
                {
                    if (revisionStart < text.Length && text[revisionStart] == '-')
                    {
                        return StatusOfRejectedToken(text.Substring(revisionStart).Split('.')[0]);
                    }

                    return ComponentStatus.Invalid;
                }
            }

            if (end >= text.Length)
            {
                return ComponentStatus.Ok;
            }

            var preReleaseText = text.Substring(end);
            if (preReleaseText[0] == '-')
            {
                preReleaseText = preReleaseText.Substring(1);
            }
            else if (!loose)
            {
                return ComponentStatus.Invalid;
            }

            if (!TryNormalizePreRelease(preReleaseText, loose, out var normalized))
            {
                return ComponentStatus.Invalid;
            }

            preRelease = normalized;
            return ComponentStatus.Ok;
        }

        /// <summary>
        /// Consumes ASCII '0' to '9' only and returns false with a null token when there is no
        /// digit at start; end is the index of the first non-digit.
        /// </summary>
        private static bool TryReadDigits(string text, int start, out int end, out string token)
        {
            var current = start;
            while (current < text.Length && text[current] >= '0' && text[current] <= '9')
            {
                current++;
            }

            if (current == start)
            {
                end = start;
                token = null;
                return false;
            }

            end = current;
            token = text.Substring(start, current - start);
            return true;
        }

        /// <summary>
        /// In strict mode a numeric identifier with a leading zero fails; in loose mode it is
        /// trimmed, so "rc.007" becomes "rc.7" and "00" becomes "0".
        /// </summary>
        private static bool TryNormalizePreRelease(string preRelease, bool loose, out string normalized)
        {
            normalized = null;

            if (!TrySplitIdentifiers(preRelease, out var identifiers))
            {
                return false;
            }

            for (var i = 0; i < identifiers.Length; i++)
            {
                if (IsAllDigits(identifiers[i]) &&
                    identifiers[i].Length > 1 && identifiers[i][0] == '0')
                {
                    //This is to override the check of leading 0
                    if (!loose)
                    {
                        return false;
                    }

                    identifiers[i] = identifiers[i].TrimStart('0');
                    if (identifiers[i].Length == 0)
                    {
                        identifiers[i] = "0";
                    }
                }

            }

            normalized = string.Join(".", identifiers);

            return true;

        }

        /// <summary>
        /// Only checks structure through TrySplitIdentifiers; the build text itself is stored
        /// unchanged.
        /// </summary>
        private static bool IsValidBuild(string build)
        {
            return TrySplitIdentifiers(build, out _);
        }

        /// <summary>
        /// Rejects null, empty and any empty dot-separated part, so "a..b", ".a" and "a." all fail;
        /// on success parts holds the split identifiers for the caller to edit.
        /// </summary>
        private static bool TrySplitIdentifiers(string text, out string[] parts)
        {
            parts = null;

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            var identifiers = text.Split('.');
            for (var i = 0; i < identifiers.Length; i++)
            {
                if (identifiers[i].Length == 0 || !IsIdentifier(identifiers[i]))
                {
                    return false;
                }
            }

            parts = identifiers;
            return true;
        }

        /// <summary>
        /// Allows ASCII letters, digits and '-' only, so an identifier made only of hyphens, such
        /// as "--", passes.
        /// </summary>
        private static bool IsIdentifier(string text)
        {
            for (var i = 0; i < text.Length; i++)
            {
                var ch = text[i];
                var valid = (ch >= '0' && ch <= '9') ||
                            (ch >= 'A' && ch <= 'Z') ||
                            (ch >= 'a' && ch <= 'z') ||
                            ch == '-';

                if (!valid)
                {
                    return false;
                }
            }

            return text.Length > 0;
        }

        /// <summary>
        /// ASCII digits only; null or empty returns false, so callers treat an empty identifier as
        /// non-numeric.
        /// </summary>
        private static bool IsAllDigits(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] < '0' || text[i] > '9')
                {
                    return false;
                }
            }

            return true;
        }
    }
}
