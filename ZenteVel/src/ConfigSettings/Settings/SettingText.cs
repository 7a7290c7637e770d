using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings.Text;
using ZenteVel.DataHandlers;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.Memory.Checksum;
using System;
using System.Collections.Generic;
using System.Text;

namespace ZenteVel.ConfigSettings.Settings
{
    /// <summary>
    ///     Handles a string with the expectation that only standard ASCII char set characters can be included based on TG device restraints.
    /// </summary>
    public class SettingText : ConfigUiItem, ISettingInit, ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate, IGetVal, ISetVal
    {
        /// <summary>Represents a lost ASCII character.</summary>
        private const byte CHAR_QUESTION_MARK = 63;

        /// <summary>
        ///     The utilities for this assembly.
        /// </summary>
        private ISettingTextUtil _Util;

        /// <summary>
        /// Text as entered or restored. It can hold characters that _CleanText replaces or cuts.
        /// </summary>
        private string _UserText;
        /// <summary>Truncated value with unsupported characters replaced by a question mark (ASCII char 63).</summary>
        private string _CleanText;

        /// <summary>Maximum allowable length of the displayed text in device memory.</summary>
        private int _MaxLength;

        /// <summary>Truncates with a limit on characters which are not bytes.</summary>
        private ITextCharMaxWidth _MaxLen;

        /// <summary>Gets or sets the clean, truncated string for the user-side display.</summary>
        public string UserText
        {
            get
            {
                return this._UserText;
            }
            set
            {
                // UserText is announced before the clean text is rebuilt. DisplayValueString is
                // announced only after, so its listeners read the new value.
                if (this._UserText != value)
                {
                    this._UserText = value;
                    this.NotifyPropertyChanged("UserText");
                    this.ReplaceUnsupportedCharacters();
                    this.NotifyPropertyChanged("DisplayValueString");
                }
            }
        }

        /// <inheritdoc />
        /// <value>Value as an ASCIIEncoder string.</value>
        public string DisplayValueString
        {
            get
            {
                return this._CleanText;
            }
        }

        /// <summary>Gets or sets the maximum length of the text.</summary>
        /// <value>The size of the max in device memory.</value>
        public int MaxLength
        {
            get { return this._MaxLength; }
            set
            {
                this._MaxLength = value;
                this.NotifyPropertyChanged("MaxLength");
            }
        }

        /// <summary>Creates a portion of the data array for this setting in ASCII text.</summary>
        /// <returns>Byte array with text value.</returns>
        public byte[] CreateByteArray()
        {
            // Always exactly MaxLength bytes: the text, then spaces (32). Example: MaxLength 8 and
            // text AB give A, B and six spaces.
            byte[] data = new byte[this._MaxLength];

            //Entries at the beginning of data array taken by the text
            int textLength = 0;

            //String has at least one character
            if (!String.IsNullOrEmpty(this._CleanText))
            {
                //Encode as ASCII text (7-bit, MSB = 0 for all characters)
                byte[] rawValue = System.Text.Encoding.ASCII.GetBytes(this._CleanText);

                //Add ASCII string to byte array after truncation to max allowable length
                for (int i = 0; i < rawValue.Length; i++)
                {
                    // Assumes _CleanText encodes to no more than MaxLength bytes. A longer value
                    // throws IndexOutOfRangeException here.
                    data[i] = rawValue[i];
                }
                textLength = rawValue.Length;
            }

            //Untouched entries in data array = Fill with space characters (32) until max length is reached.
            if (textLength < data.Length)
            {
                for (int x = textLength; x < data.Length; x++)
                {
                    data[x] = 32;
                }
            }
            return data;
        }

        /// <summary>Creates a TG-style ASCII text checksum value.</summary>
        /// <returns>Byte with checksum value.</returns>
        /// <remarks>Byte order does not matter.  Additionally, use the 8-bit TG checksum since text is checksummed against a byte-specific size.</remarks>
        public byte Checksum()
        {
            // Covers the full padded array, so trailing spaces are part of the checksum.
            IMemChecksum checksummer = new TgChecksum(1, 0, null, null);
            return (byte)checksummer.CalculateChecksum(this.CreateByteArray());
        }

        /// <summary>
        ///     Changes the display index, provides updates if required, and signals all subscribers.
        /// </summary>
        /// <param name="NewIndex">The new display index.</param>
        /// <returns>True if the display index changed or FALSE otherwise.</returns>
        public override bool ChangeDisplayIndex(string NewIndex)
        {
            if (NewIndex != this.DisplayIndex)
            {
                //Store until after
                string oldVal = this.UserText;

                //Set same display index name everywhere:
                this.DisplayIndex = NewIndex;
                this._Util.UpdateDisplayIndex(NewIndex);
                // Re-running Init resets the text to the source default, so the text is saved
                // before and put back after.
                this.Init(this.Host, this.Parent, this._Util);

                // Goes through the setter so the clean text is rebuilt with the length rule of the
                // new display index.
                this.UserText = oldVal;

                //Fire notification
                this.Host.ChangeNotification(this);
                return true;
            }
            return false;
        }

        /// <summary>Determines whether an array of ASCII characters represents standard ASCII characters.</summary>
        /// <param name="Ascii">Array of bytes or char values.</param>
        /// <returns>True if yes.</returns>
        private static bool IsValidAscii(byte[] Ascii)
        {
            for (int i = 0; i < Ascii.Length; i++)
            {
                // Accepts 32 through 122 inclusive, space through lowercase z. The four printable
                // characters above z are rejected too.
                if (Ascii[i] < 32 || Ascii[i] > 122)
                {
                    //Not valid Ascii for ConfigUiCoding
                    return false;
                }
            }
            return true;
        }

        /// <summary>Update text display with value.</summary>
        /// <param name="Value">Value to use for update.</param>
        /// <remarks>Updates both user and clean text.</remarks>
        private void UpdateValue(string Value)
        {
            this._UserText = Value;
            this.NotifyPropertyChanged("UserText");

            // Replacement runs before truncation so the length limit applies to the final text.
            this._CleanText = ReplaceUnsupportedCharacters(Value);
            this._CleanText = this._MaxLen.Truncate(this._CleanText);
            this.NotifyPropertyChanged("DisplayValueString");
        }

        /// <summary>Update the text display value.</summary>
        /// <param name="Value">Ascii string value.</param>
        private void UpdateValue(byte[] Value)
        {
            //Convert to a clean string without trailing padding.
            this._CleanText = ReplaceUnsupportedCharacters(Value).TrimEnd();
            this._CleanText = this._MaxLen.Truncate(this._CleanText);
            // For device reads, the user text is the cleaned text, so both match.
            this._UserText = this._CleanText;
            this.NotifyPropertyChanged("UserText");
            this.NotifyPropertyChanged("DisplayValueString");
        }

        /// <summary>Removes any characters that are outside of the ConfigUiCoding Ascii range.</summary>
        private void ReplaceUnsupportedCharacters()
        {
            this._CleanText = ReplaceUnsupportedCharacters(this._UserText);
            this._CleanText = this._MaxLen.Truncate(this._CleanText);
        }

        /// <summary>
        /// Removes any characters that are outside standard ASCII.
        /// </summary>
        /// <param name="RawString">The raw string.</param>
        /// <returns>Converted version of the string.</returns>
        private static string ReplaceUnsupportedCharacters(string RawString)
        {
            if (String.IsNullOrEmpty(RawString))
            {
                // Empty input gives null. CreateByteArray writes that as all spaces, and
                // GetSettingsDictionary saves it as a null UserText.
                return null;
            }

            // Encoding.ASCII already turns characters above 127 into question marks. The loop
            // below handles the remaining out-of-range bytes.
            return ReplaceUnsupportedCharacters(System.Text.Encoding.ASCII.GetBytes(RawString));
        }

        /// <summary>
        ///     Replaces unsupported characters in a byte array.
        /// </summary>
        /// <param name="RawChars">Byte representations of chars in standard ASCII.</param>
        /// <returns></returns>
        private static string ReplaceUnsupportedCharacters(byte[] RawChars)
        {
            for (int i = 0; i < RawChars.Length; i++)
            {
                // Overwrites the passed array in place.
                if (RawChars[i] < 32 || RawChars[i] > 122)
                {
                    //Replace with question mark
                    RawChars[i] = SettingText.CHAR_QUESTION_MARK;
                }
            }
            return System.Text.Encoding.ASCII.GetString(RawChars);
        }

        /// <inheritdoc />
        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            //Set the length handler here so that derived classes can replace it later on as needed.
            this._MaxLen = new TextCharNoMaxWidth();
            this._Util = (ISettingTextUtil)DataSource;
            base.Init(Host, Parent, DataSource);
            // Without a host, setup stops after base.Init. MaxLength and the text keep their
            // previous values, and _MaxLen stays TextCharNoMaxWidth.
            if (null == Host)
            {
                return;
            }
            this.MaxLength = this._Util.GetMaxLength();

            // The length rule must be in place before UpdateValue, which truncates with it.
            this._MaxLen = this._Util.GetTextLen();

            this.UpdateValue(this._Util.GetDefaultEnabledSel());
        }

        /// <summary>Determines whether this instance can write.</summary>
        /// <param name="SingleWrite">true to identify a single write - false for a sequential write in a serial device write operation.</param>
        public bool CanWrite(bool SingleWrite)
        {
            return CanWriteCanUpdateHelper.CanWrite(this._RwType, SingleWrite);
        }

        /// <summary>Gets a device-ready version of the data.</summary>
        /// <param name="WriteData">Starting point for the MEM information.</param>
        /// <returns>
        ///     Item 1 has the MEM, Item 2 has DES.
        /// </returns>
        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            return new Tuple<byte[], byte[]>(this.CreateByteArray(), null);
        }

        /// <summary>
        ///     Allows settings values to be populated in a structure to be serialized
        /// </summary>
        /// <param name="Populator">A settings object with data</param>
        public void GetSettingsDictionary(ISettingsPopulate Populator)
        {
            //Add restore-point data
            if (Populator == null) { throw new ArgumentNullException(nameof(Populator)); }
            // Saves the cleaned text. Restoring passes it back through UpdateValue, which cleans
            // and truncates again.
            var restore = new Dictionary<string, string>(2) { { "Key", this.Key }, { "UserText", this._CleanText } };
            Populator.AddSetting(this.Key, restore);
        }

        /// <summary>
        ///     Determines whether this instance can write.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can write; otherwise, <c>false</c>.
        /// </returns>
        public bool CanDoDeviceUpdate()
        {
            return CanWriteCanUpdateHelper.CanUpdate(this._RwType);
        }

        /// <summary>
        /// Applies updates to the setting based on information passed in
        /// </summary>
        /// <param name="Data">Data to update with</param>
        /// <exception cref="System.ArgumentNullException">Data must have value</exception>
        /// <remarks>Checks against device space limits and ASCII type ranges.</remarks>
        public void Update(byte[] Data)
        {
            if (Data == null) { throw new ArgumentNullException(nameof(Data)); }

            //Truncate array length to conditions for this object
            if (Data.Length > this._MaxLength)
            {
                // Bytes beyond MaxLength are dropped before validation, so only the part that fits
                // is checked.
                Array.Resize(ref Data, this._MaxLength);
            }

            //Content can be any value, but only ASCII is supported for communication
            if (!IsValidAscii(Data))
            {
                // One out-of-range byte rejects the whole value, and the current text is kept.
                return;
            }
            this.UpdateValue(Data);
        }

        /// <summary>
        ///     Update the setting from restored settings data.
        /// </summary>
        /// <param name="Data">Xml object</param>
        /// <param name="FullSettingsData"></param>
        /// <param name="Mode"></param>
        public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData, UpdateMode Mode)
        {
            if (Data.IsEmpty)
            {
                // Empty restore data keeps the current text.
                return;
            }
            this.UpdateValue(Data["UserText"]);
        }

        /// <summary>
        ///     Gets the value for the setting as defined by the specified property.
        /// </summary>
        /// <param name="Property">Property ID for the value to get.</param>
        /// <returns></returns>
        public Val GetVal(PropertyId Property)
        {
            if (Property == PropertyId.Standard_Visibility)
            {
                return new VisibilityVal(this._IsVisible ? Visibility.Visible : Visibility.Collapsed);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        ///     Sets the value for the specified property.
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetVal(PropertyId prop, Val value)
        {
            bool changed = false;
            // Only string values for Standard_Value are accepted. Anything else reports no change.
            if (prop == PropertyId.Standard_Value && value != null && value.ValueType == ValType.String)
            {
                changed = this.ChangeValue((string)value.ValueObj);
            }
            return changed;
        }

        /// <summary>
        ///     Change the value.
        /// </summary>
        /// <param name="value">New value.</param>
        /// <returns>True if the value changed.</returns>
        private bool ChangeValue(string value)
        {
            bool changed = false;
            // Compares with the raw user text, not the cleaned text.
            if (this._UserText != value)
            {
                this.UpdateValue(value);
                changed = true;
            }
            return changed;
        }
    }
}
