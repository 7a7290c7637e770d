using ZenteVel.Package.Culture;
using System;
using System.Collections.Generic;

namespace ZenteVel.Culture
{
    /// <summary>
    /// Implements a resource-by-resource priority-based culture format.
    /// Give to this object a set of culture resource sources, and it sorts them based
    /// on rank before immediately returning resources based on rank priority.
    /// </summary>
    public class PriorityCultureSrc : ICultureSource
    {
        #region Variables
        private readonly List<ICultureSource> _sources;
        #endregion

        #region Constructors
        /// <summary>
        /// Construct a priority-based culture resource object
        /// </summary>
        /// <param name="sources">The sources.</param>
        public PriorityCultureSrc(List<ICultureSource> sources)
        {
            if (sources is null)
            {
                throw new ArgumentNullException("sources");
            }

            if (sources.Count == 0)
            {
                throw new ArgumentException("Must be at least one ICultureSource", "sources");
            }

            // The caller's list is kept and sorted in place: ranks 1, 5, 3 end up as 5, 3, 1.
            // List.Sort is unstable, so equal ranks get no fixed order. Later edits to the list
            // change lookups here, and each source's GetCultureInfo must not return null.
            _sources = sources;

            //Sort the sources in ascending order (highest ranking source at the end).
            _sources.Sort(Comparer<ICultureSource>.Create((ICultureSource s1, ICultureSource s2) => s1.GetCultureInfo().Rank.CompareTo(s2.GetCultureInfo().Rank)));

            //Reverse the order of the culture sources
            _sources.Reverse();
        }
        #endregion

        #region ICultureSource members
        /// <summary>
        /// Gets the user name.
        /// </summary>
        /// <param name="key">The key.</param>
        public string GetUserName(string key)
        {
            string userName = null;
            // The first non-null answer wins, and an empty string counts as an answer. If no
            // source knows the key, null is returned.
            foreach (ICultureSource s in _sources)
            {
                userName = s.GetUserName(key);
                if (userName != null)
                {
                    break;
                }
            }

            return userName;
        }

        /// <summary>
        /// Gets the user names.
        /// </summary>
        /// <param name="keys">The keys.</param>
        public string[] GetUserNames(string[] keys)
        {
            // A null keys array throws. Each key is looked up on its own, giving one slot per key,
            // null where no source answers.
            var userNames = new string[keys.Length];

            for (int i = 0; i < keys.Length; i++)
            {
                foreach (ICultureSource s in _sources)
                {
                    userNames[i] = s.GetUserName(keys[i]);
                    if (userNames[i] != null)
                    {
                        break;
                    }
                }
            }

            return userNames;
        }

        /// <summary>
        /// Gets the long name.
        /// </summary>
        /// <param name="key">The key.</param>
        public string GetLongName(string key)
        {

            string longName = null;
            // Same first-non-null rule as GetUserName.
            foreach (ICultureSource s in _sources)
            {
                longName = s.GetLongName(key);
                if (longName != null)
                {
                    break;
                }
            }

            return longName;
        }

        /// <summary>
        /// Gets the tool tip help.
        /// </summary>
        /// <param name="key">The key.</param>
        public string GetToolTipHelp(string key)
        {
            string tip = null;
            // Same first-non-null rule as GetUserName.
            foreach (ICultureSource s in _sources)
            {
                tip = s.GetToolTipHelp(key);
                if (tip != null)
                {
                    break;
                }
            }

            return tip;
        }

        /// <summary>
        /// Gets the culture information structure.
        /// </summary>
        public CultureXmlInfo GetCultureInfo()
        {
            // Index 0 is the highest-ranked source after the constructor's sort and reverse. The
            // constructor ensures there is at least one.
            return _sources[0].GetCultureInfo();
        }
        #endregion
    }
}
