/*
 * Turns a MemoryMap XML element into memory-cell descriptions and a checksum object. GetAllMems
 * and GetSettingMems both go through GetMemElementData, which converts the attributes of each Mem
 * element into an sMem; they differ only in which Mem elements they collect. GetChecksum inspects
 * the Checksum child and builds the matching checksum type, reusing GetMemElementData for its
 * location and data cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using ZenteVel;
using ZenteVel.ConfigSettings.Settings;
using System.Globalization;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;
using ZenteVel.ConfigMng;

namespace PelvaVio.UiCore
{
    public class MemMapXmlSource : ISettingMemMapSource
    {
        private XElement _MemMapDataSource;

        public MemMapXmlSource(XElement MemMapSource)
        {
            _MemMapDataSource = MemMapSource;
        }

        public List<sMem> GetAllMems()
        {
            // Descendants finds Mem elements at any depth, so this also includes the cells listed
            // under the Checksum Location and Data elements.
            return GetMemElementData(GetAllMemsInMemoryMap(_MemMapDataSource));
        }

        public List<sMem> GetSettingMems()
        {
            // Only Mem elements directly under the map element are taken.
            return GetMemElementData(GetSettingMemsInMemoryMap(_MemMapDataSource));
        }

        public string GetChecksumVerificationKey()
        {
            // The result is null when there is no Checksum element or it has no VerifierKey
            // attribute.
            var result = default(String);
            var Checksum = _MemMapDataSource.Element("Checksum");
            if (Checksum != null)
            {
                result = ConfigSource.GetAttribute(Checksum, "VerifierKey");
            }
            return result;
        }

        public IMemChecksum GetChecksum()
        {
            return GetChecksum(_MemMapDataSource);
        }

        #region Static interfaces
        public static List<sMem> GetMemElementData(List<XElement> MemXmlList)
        {
            var MemList = new List<sMem>();
            if (MemXmlList == null)
                return MemList;
            // Capacity is preset to the input count because exactly one sMem is added per element.
            MemList.Capacity = MemXmlList.Count;
            foreach (XElement MemXml in MemXmlList)
            {
                sMem Mem = new sMem();
                // Convert.ToInt32 turns a null string into 0, so a Mem without an Address
                // attribute gets address 0. The other optional attributes are skipped when absent
                // and keep the sMem's initial values. For example, Address="16" NumOfBytes="2"
                // yields Address 16 and NumOfBytes 2.
                Mem.Address = Convert.ToInt32(ConfigSource.GetAttribute(MemXml, "Address"), CultureInfo.InvariantCulture);
                var num = ConfigSource.GetAttribute(MemXml, "NumOfBytes");
                if (num != null)
                    Mem.NumOfBytes = Convert.ToInt32(num, CultureInfo.InvariantCulture);

                var StartBit = ConfigSource.GetAttribute(MemXml, "StartBit");
                if (StartBit != null)
                    Mem.StartBit = Convert.ToByte(StartBit, CultureInfo.InvariantCulture);

                var NumOfBits = ConfigSource.GetAttribute(MemXml, "NumOfBits");
                if (NumOfBits != null)
                    Mem.NumOfBits = Convert.ToByte(NumOfBits, CultureInfo.InvariantCulture);

                var msbEle = ConfigSource.GetAttribute(MemXml, "msb");
                if (msbEle != null)
                {
                    // Only "bit0", in any letter case, changes the bit order; any other value
                    // leaves the initial one.
                    if (msbEle.Equals("bit0", StringComparison.OrdinalIgnoreCase))
                        Mem.msb = MSbEnum.bit0First;
                }

                var MsbStr = ConfigSource.GetAttribute(MemXml, "MSB");
                if (MsbStr != null)
                {
                    if (MsbStr.Equals("First", StringComparison.OrdinalIgnoreCase))
                        Mem.MSB = MSBEnum.First;
                }

                var NoWriteOptimization = ConfigSource.GetAttribute(MemXml, "NoWriteOptimization");
                if (NoWriteOptimization != null)
                {
                    // The match is exact, so "true" in lower case does not set the flag.
                    if (NoWriteOptimization == "True")
                        Mem.NoWriteOptimization = true;
                }

                var MemTypeStr = ConfigSource.GetAttribute(MemXml, "MemType");
                if (MemTypeStr != null)
                {
                    // Any MemType other than exactly "Mem" is treated as ScPSideEffect; an absent
                    // MemType keeps the initial type.
                    if (MemTypeStr == "Mem")
                        Mem.Type = EMemType.Mem;
                    else
                        Mem.Type = EMemType.ScPSideEffect;
                }

                var Section = ConfigSource.GetAttribute(MemXml, "MemSec");
                if (Section != null)
                    Mem.Section = Convert.ToInt32(Section, CultureInfo.InvariantCulture);

                MemList.Add(Mem);
            }
            return MemList;
        }
        #endregion

        #region Private members
        List<XElement> GetAllMemsInMemoryMap(XElement Xml)
        {
            if (Xml != null)
                return new List<XElement>(Xml.Descendants("Mem"));
            else
                return null;
        }

        List<XElement> GetSettingMemsInMemoryMap(XElement Xml)
        {
            return new List<XElement>(Xml.Elements("Mem"));
        }

        IMemChecksum GetChecksum(XElement MemMapXml)
        {
            var checksumElem = MemMapXml.Element("Checksum");
            // A non-empty VerifierKey takes precedence: the map then gets NoChecksum even if a
            // checksum type element is also present. GetAttribute returns null for a missing
            // Checksum element, so this test runs safely before the null check.
            if (!String.IsNullOrEmpty(ConfigSource.GetAttribute(checksumElem, "VerifierKey")))
            {
                return new NoChecksum();
            }
            if (checksumElem != null)
            {
                // The name of the first child element of Checksum selects the algorithm;
                // unrecognised names fall through to NoChecksum.
                var ChecksumElement = checksumElem.Elements().First();
                switch (ChecksumElement.Name.LocalName)
                {
                    case "TgChecksum":
                        return new TgChecksum(GetChecksumWordLength(ChecksumElement),
                            GetCheckSumDiff(ChecksumElement),
                            GetChecksumLocation(ChecksumElement),
                            GetDataLocation(ChecksumElement));
                    case "GSC400Checksum":
                        return new GSC400Checksum(GetChecksumLocation(ChecksumElement));
                }
                return new NoChecksum();
            }
            else
                return new NoChecksum();
        }

        static int GetCheckSumDiff(XElement ChecksumElement)
        {
            string CSValue = ConfigSource.GetAttribute(ChecksumElement, "Diff");
            // A missing Diff attribute means a difference of 0.
            if (CSValue == null)
                return 0;
            return Convert.ToInt32(CSValue, CultureInfo.InvariantCulture);
        }

        static int GetChecksumWordLength(XElement ChecksumElement)
        {
            string CSValue = ConfigSource.GetAttribute(ChecksumElement, "WordLength");
            // A missing WordLength attribute means a word length of 1.
            if (CSValue == null)
                return 1;
            return Convert.ToInt32(CSValue, CultureInfo.InvariantCulture);
        }

        static List<sMem> GetChecksumLocation(XElement ChecksumElement)
        {
            var Locations = ChecksumElement.Element("Location");
            return GetMemElementData(Locations.Elements("Mem").ToList());
        }

        static List<sMem> GetDataLocation(XElement ChecksumElement)
        {
            // The list stays null, not empty, when there is no Data element, and TgChecksum
            // receives that null.
            List<sMem> MemList = null;
            var Datas = ChecksumElement.Element("Data");
            if (Datas != null)
            {
                MemList = GetMemElementData(Datas.Elements("Mem").ToList());
            }
            return MemList;
        }
        #endregion
    }
}
