using System;
using System.Xml.Linq;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings.Text;
using ZenteVel.GUI;
using System.Globalization;

namespace PelvaVio.UiCore
{
    public class TextUtility : Settings.SettingsSource, ISettingTextUtil
    {       
        /// <summary>
        /// Returns null, rather than throwing, when either argument is null.
        /// </summary>
        public static TextUtility Create(string Key, ISettingDisplaySource ConfigSrc)
        {
            if (Key == null || ConfigSrc == null)
            {
                return null;
            }
            return new TextUtility(Key, ConfigSrc);
        }

        public TextUtility(string Key, ISettingDisplaySource ConfigSrc) : base(Key, ConfigSrc)
        {

        }

        /// <summary>
        /// Without a display or its TextLen element, the text has no maximum width. When the
        /// element is present, CharSpacing, MaxLength and CharWidthMult must all exist and be
        /// integers.
        /// </summary>
        public ITextCharMaxWidth GetTextLen()
        {
            ITextCharMaxWidth TxtMaxLen = new TextCharNoMaxWidth();
            XElement Element = Source.GetDisplayXml(Key, DisplayIndex)?.Element("TextLen");
            if (Element != null)
            {                
                int charSpacing = Convert.ToInt32(Element.Attribute("CharSpacing").Value,CultureInfo.InvariantCulture);
                int maxLen = Convert.ToInt32(Element.Attribute("MaxLength").Value, CultureInfo.InvariantCulture);
                TxtMaxLen = new TgProAsciiNorm(Convert.ToInt32(Element.Attribute("CharWidthMult").Value, CultureInfo.InvariantCulture), charSpacing, maxLen);
            }
                        
            return TxtMaxLen;
        }

        /// <summary>
        /// Display indexes include their own text defaults which will have to be considered by the display index.
        /// </summary>
        /// <returns></returns>
        public string GetDefaultEnabledSel()
        {
            // Returns null only when the display XML is missing. The EnabledDefaultValue attribute
            // is required otherwise.
            XElement tDisplayXml = Source.GetDisplayXml(Key, DisplayIndex);
            if (tDisplayXml == null)
            {
                return null;
            }
            return tDisplayXml.Attribute("EnabledDefaultValue").Value;
        }

        /// <summary>
        /// Get the max length specified in the display index.
        /// </summary>
        /// <returns>Max length value, or 1 on failure.</returns>
        public int GetMaxLength()
        {
            XElement Element = Source.GetDisplayXml(Key, DisplayIndex);
            if (Element == null)
            {
                return 1;
            }
            
            // The empty-name CultureInfo is the invariant culture. Values outside the Int16 range
            // throw OverflowException.
            return Convert.ToInt16(Element.Attribute("MaxLength").Value, new CultureInfo(""));
        }

        /// <summary>
        /// Hides the base member and forwards to it unchanged.
        /// </summary>
        public new void UpdateDisplayIndex(string Index)
        {
            base.UpdateDisplayIndex(Index);
        }
    }
}
