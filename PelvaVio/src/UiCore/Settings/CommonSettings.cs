using System.Collections.Generic;
using System.Xml.Linq;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.DataHandlers;
using PelvaVio.UiCore.DataHandlers;
using ZenteVel.Memory.Checksum;
using ZenteVel.Memory.Setting;
using ZenteVel.ConfigSettings.Settings.Constant;
using ZenteVel.ConfigSettings.Settings.Checksum;
using ZenteVel.ConfigSettings.Settings.TimeZone;
using ZenteVel.GUI;
using ZenteVel.Units;

namespace PelvaVio.UiCore.Settings
{
   /// <summary>Provides common settings information.</summary>
   public class SettingsSource : ISettingSourceCommon
   {
      private ISettingDisplaySource _ConfigSrc;

      private string _Key;

      /// <summary>
      /// The display index defaults to "0". Every lookup re-reads the display XML by key and index,
      /// so UpdateDisplayIndex affects all later calls.
      /// </summary>
      private string _DisplayIndex = "0";

      /// <summary>Initializes a new instance of the <see langword="class"/> SettingsSource.</summary>
      /// <param name="Key">
      /// The setting's key.
      /// </param>
      /// <param name="ConfigSrc">
      /// The config Source.
      /// </param>
      public SettingsSource(string Key, ISettingDisplaySource ConfigSrc)
      {
         _Key = Key;
         _ConfigSrc = ConfigSrc;
      }

      #region Protected Properties
      /// <summary>Getter which provides the key of this setting.</summary>
      protected string Key
      {
         get
         {
            return _Key;
         }
      }

      /// <summary>Getter which provides the display index of this setting.</summary>
      protected string DisplayIndex
      {
         get
         {
            return _DisplayIndex;
         }
      }
      #endregion

      #region Public Properties
      /// <summary>
      /// Getter which provides the Source of the configuration information for a setting.
      /// </summary>
      public ISettingDisplaySource Source
      {
         get
         {
            return _ConfigSrc;
         }
      }
      #endregion

      #region Protected Methods
      /// <summary>Gets the disabled value string, if any, or null if none.</summary>
      /// <returns>The disabled value string or null.</returns>
      protected string GetDisabledValStr()
      {
         // Returns null when the setting or its DisabledValue element is missing, or when the
         // element has no Value attribute.
         XElement SettingElement = _ConfigSrc.GetDisplayXml(_Key, _DisplayIndex);
         if (SettingElement == null)
         {
            return null;
         }

         XElement DisabledValueElement = SettingElement.Element("DisabledValue");
         if (DisabledValueElement == null)
         {
            return null;
         }

         return ConfigSource.GetAttribute(DisabledValueElement, "Value");
      }
      #endregion

      #region ZenteVel.ConfigSettings.ISettingSourceCommon Members
      /// <summary>Changes the display index used for this setting.</summary>
      /// <param name="Index"></param>
      public void UpdateDisplayIndex(string Index)
      {
         _DisplayIndex = Index;
      }

      /// <summary>Gets the data handler associated with this setting.</summary>
      /// <returns>The data handler.</returns>
      public IDataHandler GetDataHandler()
      {
         // Returns null when there is no setting XML or the DataHandlers element has no children.
         // Otherwise all children go into one factory, in document order.
         XElement SettingElement = _ConfigSrc.GetDisplayXml(_Key, _DisplayIndex);
         if (SettingElement == null)
         {
            return null;
         }

         XElement DataHandler = SettingElement.Element("DataHandlers");
         if (DataHandler == null || !DataHandler.HasElements)
         {
            return null;
         }

         return new DataHandlerFactory(new List<XElement>(DataHandler.Elements()));
      }

      /// <summary>The setting is changeable if this returns <see langword="true"/> and is unchangeable otherwise.</summary>
      /// <returns>
      /// <see langword="true"/> if the setting can be changed and <see langword="false"/> otherwise.
      /// </returns>
      public bool GetCanStore()
      {
         // The defaults differ: a missing key or missing setting XML counts as storable, but a
         // setting without a CanStore attribute does not.
         if (_Key == null)
         {
            return true;
         }

         XElement SettingElement = _ConfigSrc.GetDisplayXml(_Key, _DisplayIndex);
         if (SettingElement == null)
         {
            return true;
         }

         string CanStoreStr = ConfigSource.GetAttribute(SettingElement, "CanStore");
         
         if(CanStoreStr == null) // default to false if no value is found
         {
            return false;
         }

         // The check is case-sensitive: only an exact "True" enables storing, so "true" does not.
         if (CanStoreStr == "True")
         {
            return true;
         }
         else
         {
            return false;
         }
      }

      /// <summary>Gets the visibility of the this setting. The setting is visible if this returns <see langword="true"/> and hidden otherwise.</summary>
      /// <returns><see langword="true"/> if the setting is visible, and <see langword="false"/> otherwise.</returns>
      public bool GetVisibility()
      {
         if (_Key == null)
         {
            return true;
         }

         XElement SettingElement = _ConfigSrc.GetDisplayXml(_Key, _DisplayIndex);
         if (SettingElement == null)
         {
            return true;
         }

         string Visible = ConfigSource.GetAttribute(SettingElement, "Visible");
         if (Visible == null) // default to visible
         {
            return true;
         }

         // Only "False", in any letter case, hides the setting; any other text keeps it visible.
         if (Visible.Equals("False", System.StringComparison.OrdinalIgnoreCase))
         {
            return false;
         }
         else
         {
            return true;
         }
      }

      /// <summary>Gets the read/write type of the setting.</summary>
      /// <returns>
      /// The read/write type, or <see cref="RWType.None"/> if none is defined.
      /// </returns>
      public RWType GetRwType()
      {
         // Returns RWType.None when the setting XML or the RWType attribute is missing; other text
         // is passed to ReadWrite.StringToRwType.
         XElement SettingElement = _ConfigSrc.GetDisplayXml(_Key, _DisplayIndex);
         if (SettingElement == null)
         {
            return RWType.None;
         }

         string RWStr = ConfigSource.GetAttribute(SettingElement, "RWType");
         if (RWStr == null)
         {
            return RWType.None;
         }

         return ReadWrite.StringToRwType(RWStr);
      }
      #endregion
   }

    public class ChecksumGeneratorUtil : SettingsSource, IChecksumGeneratorUtil
    {
        public ChecksumGeneratorUtil(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }

        /// <summary>
        /// Returns an empty list, never null, when the setting or its ChecksumData children are
        /// missing.
        /// </summary>
        private List<XElement> GetChecksumDataMemElements()
        {
            List<XElement> ChecksumDataElements = new List<XElement>();

            XElement SettingElement = Source.GetDisplayXml(Key, DisplayIndex);
            if (SettingElement == null)
            {
                return ChecksumDataElements;
            }

            XElement SourceChecksumData = SettingElement.Element("ChecksumData");
            if (SourceChecksumData == null || !SourceChecksumData.HasElements)
            {
                return ChecksumDataElements;
            }

            ChecksumDataElements = new List<XElement>(SourceChecksumData.Elements());
            return ChecksumDataElements;
        }

        private XElement GetChecksumElement()
        {
            XElement SettingElement = Source.GetDisplayXml(Key, DisplayIndex);
            if (SettingElement == null)
            {
                return null;
            }

            return SettingElement.Element("Checksum");
        }

        /// <summary>
        /// Throws when the setting has no Checksum element.
        /// </summary>
        public IMemChecksum GetChecksumInfo()
        {
            XElement ChecksumElement = GetChecksumElement();

            if (ChecksumElement == null)
            {
                throw new System.InvalidOperationException("Checksum Element does not exist in XML.");
            }

            // The element is wrapped in a MemMap root so MemMapXmlSource can read it as a memory
            // map. LINQ to XML copies an element that already has a parent, so the display XML is
            // left unchanged.
            ISettingMemMapSource ChecksumSource = new MemMapXmlSource(new XElement("MemMap", ChecksumElement));
            return ChecksumSource.GetChecksum();
        }
    }

    public class ConstantSetUtil : SettingsSource, IConstantSetUtil
    {
        public ConstantSetUtil(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource) 
        {
        }

        /// <summary>
        /// Data is a comma-separated list of byte values, so "1,2,255" gives {1, 2, 255}, and a
        /// value above 255 throws OverflowException. Without setting XML a single zero byte is
        /// returned.
        /// </summary>
        public byte[] GetDataToStore()
        {
            XElement SettingElement = Source.GetDisplayXml(Key, DisplayIndex);
            if(SettingElement == null)
            {
                return new byte[]{ 0 };
            }
            // The Data attribute is required whenever the setting XML exists.
            string DataStr = ConfigSource.GetAttribute(SettingElement, "Data");
            string [] Values = DataStr.Split(',');
            byte[] Data = new byte[Values.Length];
            for (int i = 0; i < Data.Length; i++ )
            {
                Data[i] = System.Convert.ToByte(Values[i]);
            }

            return Data;
        }

    }

    public class SetTimeZoneUtil : SettingsSource, ISetTimeZoneUtil
    {
        /// <summary>
        /// Only holds the culture passed in; no XML is read.
        /// </summary>
        public SetTimeZoneUtil(string Key, ISettingDisplaySource DataSource, UiCulture UiSrc)
            : base(Key, DataSource)
        {
            _uiSrc = UiSrc;
        }
        #region ISetTimeZone Members
        /// <summary>
        /// Source for units of duration of time.
        /// </summary>
        public UiCulture Culture
        {
            get
            {
                return _uiSrc;
            }
        }
        #endregion

        private readonly UiCulture _uiSrc;
    }

   public class VerifyChecksumUtil : SettingsSource, IVerifyChecksumUtil 
   {
      public VerifyChecksumUtil(string Key, ISettingDisplaySource DataSource)
         : base(Key, DataSource)
      {
      }

      /// <summary>
      /// Returns the key of the setting that generates the checksum to verify, or null when the
      /// setting XML or the attribute is missing.
      /// </summary>
      public string GetChecksumGeneratorKey()
      {
         XElement SettingElement = Source.GetDisplayXml(Key, DisplayIndex);
         if (SettingElement == null)
         {
            return null;
         }

         return ConfigSource.GetAttribute(SettingElement, "GenerateChecksumKey");
      }
   }
   
   public class UnitCoordinatorUtil : SettingsSource, IUnitCoordinatorUtil
   {
      public UnitCoordinatorUtil(string Key, ISettingDisplaySource DataSource)
          : base(Key, DataSource)
      {
      }

      /// <summary>
      /// Returns an empty list, never null, when nothing is configured.
      /// </summary>
      public List<string> GetSettingKeys()
      {
          List<string> SettingKeys = new List<string>();

          XElement SettingElement = Source.GetDisplayXml(Key, DisplayIndex);
          if (SettingElement == null)
          {
              return SettingKeys;
          }

          string Settings = ConfigSource.GetAttribute(SettingElement, "Settings");
          if (Settings == null)
          {
              return SettingKeys;
          }

          // Keys are split on commas without trimming, so "A, B" yields "A" and " B".
          SettingKeys = new List<string>(Settings.Split(','));
          
          return SettingKeys;
      }
   }
}
