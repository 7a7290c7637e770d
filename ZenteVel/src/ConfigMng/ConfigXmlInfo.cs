using System;
using System.Xml;
using System.Collections.Generic;

using customizerLib;

namespace ZenteVel.ConfigMng
{
    /// <summary>
    /// Describes one config XML file: its key, version, rank, device keys and the memory map
    /// versions it supports.
    /// </summary>
    public class ConfigXmlInfo
    {
        #region Properties

        /// <summary>
        /// Culture key for the ConfigXmlInfo Name 
        /// </summary>
        public string ConfigNameCultureKey { get; set; }
        /// <summary>
        /// Culture key for the ConfigXmlInfo Version
        /// </summary>
        public string ConfigVersionCultureKey { get; set; }
        /// <summary>
        /// Culture key for the ConfigXmlInfo Memory Map
        /// </summary>
        public string MemMapCultureKey { get; set; }
        /// <summary>
        /// A list of Culture keys for the ConfigXmlInfo Supported MemMapVersions
        /// </summary>
        public List<string> MemMapVersionCultureKeys { get; set; }

        protected string _MemMapKey;
        /// <summary>
        /// The Memory Map for this Config Xml File
        /// </summary>
        public string MemoryMap
        {
            get
            {
                return _MemMapKey;
            }
            set
            {
                _MemMapKey = value;
            }
        }

        /// <summary>
        /// Null means no versions were given. The checks below treat null differently from an empty
        /// list.
        /// </summary>
        protected List<CVersion> _MemMapVersions;
        /// <summary>
        /// The List of Memory Map Versions supported by this Config Xml File
        /// </summary>
        public List<CVersion> MemMapVersions
        {
            get
            {
                return _MemMapVersions;
            }
            set
            {
                _MemMapVersions = value;
            }
        }

        protected string _Key;
        /// <summary>
        /// The key for this Config Xml
        /// </summary>
        public string Key
        {
            get
            {
                return _Key;
            }
            set
            {
                _Key = value;
            }
        }

        protected CVersion _Version;
        /// <summary>
        /// The CVersion of this Config Xml File
        /// </summary>
        public CVersion Version
        {
            get
            {
                return _Version;
            }
            set
            {
                _Version = value;
            }
        }

        /// <summary>
        /// Stays -1 until a rank is set.
        /// </summary>
        protected int _Rank = -1;
        /// <summary>
        /// The rank of this Config Xml File
        /// </summary>
        public int Rank
        {
            get
            {
                return _Rank;
            }
            set
            {
                _Rank = value;
            }
        }

        protected List<string> _DeviceKeys;
        /// <summary>
        /// The list of Device Keys supported for this ConfigXml File
        /// </summary>
        public List<string> DeviceKeys
        {
            get
            {
                return _DeviceKeys;
            }
            set
            {
                _DeviceKeys = value;
            }
        }
        #endregion

        /// <summary>
        /// Checks to see if this configXml file supports any of the the list of MemMapVersions given.
        /// </summary>
        /// <param name="MemMapVersionsToCompare">List of Memory Map Versions to check for support by this config xml.</param>
        /// <returns>True if this configXml supports any of the MemMapVersions from the list given.</returns>
        public bool SupportsMemMapVersion(List<CVersion> MemMapVersionsToCompare)
        {
            //return true if Memory Map Versions is not specified.
            if (MemMapVersionsToCompare == null || _MemMapVersions == null)
                return true;

            // A null on either side counts as supported. An empty list to compare gives false,
            // while a null entry in it counts as supported, since the single-version check returns
            // true for null.
            foreach (CVersion memMapVer in MemMapVersionsToCompare)
            {
                if (SupportsMemMapVersion(memMapVer))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks to see if this configXml file supports the given MemMapVersion.
        /// </summary>
        /// <param name="MemMapVersionToCompare">MemMapVersion of the device.</param>
        /// <returns>True if the device given supports a memory map version from the list of required supported versions for MemMaps in this config xml.</returns>
        public bool SupportsMemMapVersion(CVersion MemMapVersionToCompare)
        {
            //return true if Memory Map Versions is not specified.
            if (MemMapVersionToCompare is null || _MemMapVersions == null)
                return true;

            // An empty supported list gives false for any non-null version.
            foreach (CVersion memMapVer in _MemMapVersions)
            {
                if (memMapVer.IsEqual(MemMapVersionToCompare))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if this config xml file does not support any member of a specified set of memory map versions
        /// </summary>
        /// <param name="MemMapVersionsToCompare">Memory map versions to check against</param>
        /// <returns>True if this configXml does not support ANY of the MemMapVersions from the list given.</returns>
        public bool DoesNotSupportAnyOfTheseMemMapVersions(List<CVersion> MemMapVersionsToCompare)
        {
            //return false as we can't perform the comparison with any of the lists being null
            if (MemMapVersionsToCompare == null || _MemMapVersions == null)
                return false;

            // Always the negation of SupportsMemMapVersion on the same list: null on either side
            // gives false, and an empty list gives true.
            foreach (CVersion memMapVer in MemMapVersionsToCompare)
            {
                if (SupportsMemMapVersion(memMapVer))
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Checks if this config xml file does not support a specified memory map version
        /// </summary>
        /// <param name="MemMapVersionToCompare">Memory map version to check against</param>
        /// <returns>False if this config xml file supports the passed memory map version</returns>
        public bool DoesNotSupportThisMemMapVersion(CVersion MemMapVersionToCompare)
        {
            // A null version gives false, because a null version counts as supported.
            return !SupportsMemMapVersion(MemMapVersionToCompare);
        }

        /// <summary>
        /// Checks if the memory map versions of this config xml are all greater than each of the given versions
        /// </summary>
        /// <param name="MemMapVersionsToCompare">Memory map versions to check against</param>
        /// <returns>True if this configXml's MemMapVersions are greater than ALL of the MemMapVersions from the list given.</returns>
        public bool MemMapVersionsGreaterThanThese(List<CVersion> MemMapVersionsToCompare)
        {
            //return false if Memory Map Versions is not specified.
            if (MemMapVersionsToCompare == null || _MemMapVersions == null)
                return false;

            // Unlike the support checks, null on either side gives false here. An empty list to
            // compare gives true, but any null entry in it makes the whole result false. Every
            // supported version must exceed every given one.
            foreach (CVersion memMapVer in MemMapVersionsToCompare)
            {
                if (MemMapVersionsGreaterThanThis(memMapVer) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the memory map versions of this config xml are all greater than the given version.
        /// </summary>
        /// <param name="MemMapVersionToCompare">Memory map version to check against</param>
        public bool MemMapVersionsGreaterThanThis(CVersion MemMapVersionToCompare)
        {
            //return false if Memory Map Versions is not specified.
            if (MemMapVersionToCompare is null || _MemMapVersions == null)
                return false;

            foreach (CVersion memMapVer in _MemMapVersions)
            {
                // Equal counts as failing. With supported versions v1 < v2, passing v1 gives false
                // and anything below v1 gives true. An empty supported list gives true for any
                // non-null version.
                if (memMapVer <= MemMapVersionToCompare)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the memory map versions of this config xml are all greater than or equal to each of the given versions.
        /// </summary>
        /// <param name="MemMapVersionsToCompare">Memory map versions to check against</param>
        public bool MemMapVersionsGreaterThanOrEqualToThese(List<CVersion> MemMapVersionsToCompare)
        {
            //return false if Memory Map Versions is not specified.
            if (MemMapVersionsToCompare == null || _MemMapVersions == null)
                return false;

            // Same rules as the greater-than list check, but equality passes.
            foreach (CVersion memMapVer in MemMapVersionsToCompare)
            {
                if (MemMapVersionsGreaterThanOrEqualToThis(memMapVer) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the memory map versions of this config xml are all greater than or equal to the given version.
        /// </summary>
        /// <param name="MemMapVersionToCompare">Memory map version to check against</param>
        public bool MemMapVersionsGreaterThanOrEqualToThis(CVersion MemMapVersionToCompare)
        {
            //return false if Memory Map Versions is not specified.
            if (MemMapVersionToCompare is null || _MemMapVersions == null)
                return false;

            foreach (CVersion memMapVer in _MemMapVersions)
            {
                // Only a supported version below the given one fails, so passing the smallest
                // supported version gives true.
                if (memMapVer < MemMapVersionToCompare)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the memory map versions of this config xml are all less than each of the given versions.
        /// </summary>
        /// <param name="MemMapVersionsToCompare">Memory map versions to check against</param>
        public bool MemMapVersionsLessThanThese(List<CVersion> MemMapVersionsToCompare)
        {
            //return false if Memory Map Versions is not specified.
            if (MemMapVersionsToCompare == null || _MemMapVersions == null)
                return false;

            // Every supported version must be below every given one. Null on either side gives
            // false; an empty list gives true.
            foreach (CVersion memMapVer in MemMapVersionsToCompare)
            {
                if (MemMapVersionsLessThanThis(memMapVer) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the memory map versions supported by this config version are currently all less than the given version
        /// </summary>
        /// <param name="MemMapVersionToCompare">Memory map version to check against</param>
        public bool MemMapVersionsLessThanThis(CVersion MemMapVersionToCompare)
        {
            //return false if Memory Map Versions is not specified.
            if (MemMapVersionToCompare is null || _MemMapVersions == null)
                return false;

            foreach (CVersion memMapVer in _MemMapVersions)
            {
                // Equal counts as failing. With supported versions v1 < v2, passing v2 gives false
                // and anything above v2 gives true.
                if (memMapVer >= MemMapVersionToCompare)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the memory map versions of this config xml are all less than or equal to each of the given versions.
        /// </summary>
        /// <param name="MemMapVersionsToCompare">Memory map versions to check against</param>
        public bool MemMapVersionsLessThanOrEqualToThese(List<CVersion> MemMapVersionsToCompare)
        {
            //return false if Memory Map Versions is not specified.
            if (MemMapVersionsToCompare == null || _MemMapVersions == null)
                return false;

            // Same rules as the less-than list check, but equality passes.
            foreach (CVersion memMapVer in MemMapVersionsToCompare)
            {
                if (MemMapVersionsLessThanOrEqualToThis(memMapVer) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the memory map versions of this config xml are all less than or equal to the given version.
        /// </summary>
        /// <param name="MemMapVersionToCompare">Memory map version to check against</param>
        public bool MemMapVersionsLessThanOrEqualToThis(CVersion MemMapVersionToCompare)
        {
            //return false if Memory Map Versions is not specified.
            if (MemMapVersionToCompare is null || _MemMapVersions == null)
                return false;

            foreach (CVersion memMapVer in _MemMapVersions)
            {
                // Only a supported version above the given one fails, so passing the largest
                // supported version gives true.
                if (memMapVer > MemMapVersionToCompare)
                    return false;
            }

            return true;
        }

        #region Constructors
        /// <summary>
        /// Blank Constructor
        /// </summary>
        public ConfigXmlInfo()
        {
        }
        #endregion Constructors
    }
}
