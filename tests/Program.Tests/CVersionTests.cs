/*
 * Tests for CVersion's parsing, formatting, equality and ordering, each written as an expectation
 * on a public result. Strict parsing needs at least major and minor, and rejects prefixes, empty
 * or zero-led numeric pre-release identifiers and more than one '+'. Loose parsing accepts a "v="
 * prefix, spaces and a missing hyphen. ToString pads minor and patch to two digits and keeps the
 * build part. Equality ignores the build part and treats a missing patch as zero. Ordering puts a
 * pre-release before its release, and nulls and derived types have their own cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using customizerLib;

using Xunit;

namespace Program.Tests
{
    public class CVersionTests
    {
        [Fact]
        public void ParsesComparesOrdersAndFormats()
        {
            var version = new CVersion("1.5.3-rc.1+build.7");

            Assert.Equal(1, version.Major);
            Assert.Equal(5, version.Minor);
            Assert.Equal(3, version.Patch);
            Assert.Equal("rc.1", version.PreRelease);
            Assert.Equal("build.7", version.Build);
            // Minor and patch come out zero-padded, so 5 prints as "05", and the build part
            // "+build.7" is kept.
            Assert.Equal("1.05.03-rc.1+build.7", version.ToString());
            // The padded text "1.05.03-rc.1+build.7" must parse back to an equal version, so
            // leading zeros are allowed in the main numbers even though the pre-release "01" is
            // rejected below.
            Assert.True(new CVersion(version.ToString()) == version);

            // Expected order: pre-releases come before their release, "alpha" before "alpha.1",
            // and 1.2 before 1.10 because each part compares as a number rather than as text.
            var sorted = CVersion.Create(new[] { "2.0", "1.10.0", "1.2.0-beta", "1.2.0", "1.2.0-alpha.1", "1.2.0-alpha" }).OrderBy(v => v).ToList();
            // The IList<CVersion> overload of Create turns versions back into their padded
            // strings, so the expected order can be written as text.
            Assert.Equal(new[] { "1.02.00-alpha", "1.02.00-alpha.1", "1.02.00-beta", "1.02.00", "1.10.00", "2.00" }, CVersion.Create(sorted));
        }

        /// <summary>
        /// Each case has one fault: a single number, a trailing dot, a minus sign, a minor that
        /// overflows int, a pre-release "01", an empty identifier, two '+' signs, a "v" prefix, or
        /// a missing hyphen.
        /// </summary>
        [Theory]
        [InlineData("1")]
        [InlineData("1.2.")]
        [InlineData("-1.2")]
        [InlineData("1.99999999999")]
        [InlineData("1.2.3-01")]
        [InlineData("1.2.3-a..b")]
        [InlineData("1.2.3+a+b")]
        [InlineData("v1.2")]
        [InlineData("1.2.3beta")]
        public void RejectsInvalidNegativeAndOverflowingParts(string text)
        {
            Assert.False(CVersion.TryParse(text, out var result));
            Assert.Null(result);
            Assert.Throws<ArgumentException>(() => new CVersion(text));
        }

        [Fact]
        public void LooseParsingAcceptsPrefixesAndMissingHyphen()
        {
            // Loose mode strips the "v=" prefix and the spaces; with no patch given, the output
            // stays two parts.
            Assert.Equal("1.02", CVersion.Parse("v= 1.2 ", true).ToString());
            // Loose mode inserts the hyphen before "beta" and reads "007" as the number 7.
            Assert.Equal("1.02.03-beta.7", CVersion.Parse("1.2.3beta.007", true).ToString());
        }

        [Fact]
        public void NullArgumentsAndNegativeComponentsThrow()
        {
            Assert.Throws<ArgumentNullException>(() => new CVersion((string)null));
            Assert.Throws<ArgumentNullException>(() => CVersion.Parse(null));
            Assert.Throws<ArgumentNullException>(() => CVersion.Create((IList<string>)null));
            Assert.Throws<ArgumentNullException>(() => CVersion.Create((IList<CVersion>)null));
            // A null item inside the list raises ArgumentNullException, while an unparsable item
            // such as "bad" raises ArgumentException.
            Assert.Throws<ArgumentNullException>(() => CVersion.Create(new string[] { "1.2", null }));
            Assert.Throws<ArgumentException>(() => CVersion.Create(new[] { "1.2", "bad" }));
            Assert.Throws<ArgumentNullException>(() => new CVersion().Change(null));
            Assert.Throws<ArgumentOutOfRangeException>(() => new CVersion(1, -2));
            Assert.Throws<ArgumentOutOfRangeException>(() => new CVersion(1, 2, -3));
            // The constructor applies the same leading-zero rule to the pre-release as the parser
            // does.
            Assert.Throws<ArgumentException>(() => new CVersion(1, 2, 3, "01"));
        }

        [Fact]
        public void EqualityWithAndWithoutRevisionAndPreRelease()
        {
            var noRevision = new CVersion(1, 2);
            var revisionZero = new CVersion("1.2.0");

            // (1,2) and "1.2.0" are equal and share a hash code, yet ToString still prints only
            // two parts for the version built without a patch.
            Assert.True(noRevision == revisionZero);
            Assert.Equal(noRevision.GetHashCode(), revisionZero.GetHashCode());
            Assert.Equal("1.02", noRevision.ToString());
            Assert.True(new CVersion("1.2.3+a") == new CVersion("1.2.3+b"));
            Assert.True(new CVersion("1.2.3-rc") != new CVersion("1.2.3"));

            // IsEqualIgnorePatch matches when one side has no patch, but 1.2.3 against 1.2.7 is
            // false, while CompareIgnorePatch on the same pair gives 0. A pre-release also blocks
            // a match.
            Assert.True(noRevision.IsEqualIgnorePatch(new CVersion("1.2.7")));
            Assert.False(new CVersion("1.2.3").IsEqualIgnorePatch(new CVersion("1.2.7")));
            Assert.False(new CVersion("1.2.3-rc").IsEqualIgnorePatch(new CVersion("1.2.3")));
            Assert.Equal(0, new CVersion("1.2.3").CompareIgnorePatch(new CVersion("1.2.7")));

            // BaseVersion drops both the pre-release and the build part and keeps the patch only
            // if one was given.
            Assert.Equal("1.02.03", new CVersion("1.2.3-rc+b").BaseVersion().ToString());
            Assert.Equal("1.02", new CVersion("1.2-rc").BaseVersion().ToString());
        }

        [Fact]
        public void OrderingRulesAndNulls()
        {
            CVersion none = null;
            CVersion alsoNone = null;
            var version = new CVersion("1.2.3");

            Assert.True(new CVersion("1.0.0-rc") < new CVersion("1.0.0"));
            // Numeric identifiers compare by value (2 < 10), numbers sort before text, and text
            // compares by character code, so uppercase "Beta" comes before "alpha". A number
            // beyond int range is still accepted in a pre-release.
            Assert.True(new CVersion("1.0.0-2") < new CVersion("1.0.0-10"));
            Assert.True(new CVersion("1.0.0-99") < new CVersion("1.0.0-a"));
            Assert.True(new CVersion("1.0.0-Beta") < new CVersion("1.0.0-alpha"));
            Assert.True(new CVersion("1.0.0-99") < new CVersion("1.0.0-99999999999"));

            // Every ordering operator with exactly one null operand is false, while two nulls
            // satisfy <=. CompareTo and CompareIgnorePatch rank any version above null.
            Assert.False(version > none);
            Assert.False(version < none);
            Assert.False(none >= version);
            Assert.True(none <= alsoNone);
            Assert.False(version == none);
            Assert.True(version != none);
            Assert.Equal(1, version.CompareTo(null));
            Assert.Equal(1, version.CompareIgnorePatch(null));
            // The == operator treats a derived instance with equal parts as equal, but
            // Equals(object) also requires the same type.
            Assert.True(new CVersion() == new DerivedVersion());
            Assert.False(new CVersion().Equals((object)new DerivedVersion()));
        }

        private class DerivedVersion : CVersion
        {
        }
    }
}
