/*
 * Holds one numeric configuration setting for data-bound UI, keeping a validated value (_Value, in
 * internal units) beside the text the user sees and edits (_UserValue, in user units). Text
 * assigned to UserValue is parsed, converted to internal units and checked against the source's
 * MMI entries for range and tick alignment. A failure leaves Value untouched, records the rejected
 * number in InvalidValue with an error object, and the next focus change or display-index change
 * moves it onto a tick. Device bytes and stored dictionaries are converted through gain, offset
 * and an optional data handler, falling back to the default when the result is not on a tick. Init
 * must run first, as it loads the default, the units and the first user text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using ZenteVel.Setting;
using ZenteVel.ConfigSettings.Settings.Number;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings;
using ZenteVel.DataHandlers;
using ZenteVel.ConfigSettings.Settings.Number.Errors;
using ZenteVel.ConfigSettings.Evaluation;

namespace PelvaVio.UiCore
{
    public class SettingNumberBase : ConfigUiItem,
        ISettingInit,
        ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate,
        ZenteVel.ConfigSettings.Action.IActChangeUnitSystem,
        IGetVal,
        ZenteVel.ConfigSettings.Action.ISetVal
    {
        /// <summary>
        /// Value in user's system representation which may not currently be valid
        /// </summary>
        string _UserValue;
        /// <summary>
        /// Held in internal units and written through the Value setter, which also clears any
        /// pending invalid input and its error.
        /// </summary>
        protected decimal _Value;
        /// <summary>
        /// _Value in user's system but not on the tick step
        /// </summary>
        decimal _InvalidValue;
        /// <summary>
        /// When True it indicates that the user's value cannot be used for the internal value
        /// i.e., the numbers do not lie on the tick boundary
        /// </summary>
        bool _IsInvalidValueSet = false;
        /// <summary>
        /// Set by UpdateInternalValue to describe why the last input was rejected; cleared whenever
        /// Value is assigned.
        /// </summary>
        ISettingError _error;
        /// <summary>
        /// Units used internally
        /// Set to null when does not apply
        /// </summary>
        protected string _InternalUnits;
        /// <summary>
        /// Units which the user is currently working in
        /// </summary>
        string _UserUnits;
        /// <summary>
        /// Added to the measured text width in TextBoxWidth.
        /// </summary>
        const int TEXTBOX_ADDITIONAL_WIDTH = 14;
        /// <summary>
        /// This is a boolean with three states
        /// * when False, the user did not set the entry control and doesn't have focus
        /// * when True, the user set the entry control and currently has focus
        /// * when null, the user tryed to set the entry control, however the set value
        ///   didn't pass verification, so he can't loose the focus.
        /// </summary>
        System.Nullable<bool> _IsFocused = false;
 
        public SetNumUtilityBase SetSrc { get { return (SetNumUtilityBase)_SetSrc; } }

        /// <summary>
        /// User inputted value converted to user's active unit system.
        /// Used directly by the UI
        /// See SettingNumber.Value
        /// </summary>
        public string UserValue 
        {
            get { return _UserValue; }
            set 
            {
                if (value != _UserValue)
                {
                    this._UserValue = value;
                    NotifyPropertyChanged("UserValue");
                    // Assigning the same text again does nothing; new text is validated and, if
                    // valid, becomes Value. UpdateUserValue writes the field directly, so
                    // reformatting the text never comes back through this setter.
                    UpdateInternalValue(value);
                }
            }
        }

        /// <summary>
        /// Valid value in internal representation
        /// </summary>
        internal decimal Value 
        { 
            get { return _Value; }
            set 
            {
                // Any assignment, even of the current number, drops invalid input and its error,
                // but Host hears of a change only when the number differs.
                _IsInvalidValueSet = false;
                _error = null;
                NotifyPropertyChanged("Error");
                if (value != _Value)
                {
                    this._Value = value;
                    NotifyPropertyChanged("CurrentTicks");
                    Host.ChangeNotification(this); 
                }
            } 
        }
        /// <summary>
        /// Invalid value is a value in user's system which is not representable on the tick step
        /// </summary>
        internal decimal InvalidValue 
        { 
            get { return _InvalidValue; }
            set
            {
                _InvalidValue = value;
                NotifyPropertyChanged("Error");
            }
        }

        public string UserUnits 
        {
            get { return _UserUnits; }
            set 
            { 
                _UserUnits = value;
                NotifyPropertyChanged("UserUnits");
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("TextBoxWidth");
                NotifyPropertyChanged("UserValue");
            }
        }
        public string InternalUnits { get { return _InternalUnits; } }

        /// <summary>
        /// Exposes Value as a tick index over the source's MMI entries; setting a tick stores that
        /// tick's value and rewrites the user text.
        /// </summary>
        public int CurrentTicks
        {
            get
            {
                MmiEntry[] entries = SetSrc.GetMmiEntries();
                int ticks;
                IntervalTicks.GetTickFromValue(_Value, ref entries, out ticks);
                return ticks;
            }
            set
            {
                MmiEntry[] entries = SetSrc.GetMmiEntries();
                this.Value = IntervalTicks.GetValueFromTick(value, ref entries);
                UpdateUserValue(); 
            }
        }
        public string MaxTicks
        {
            get { return GetNumberOfMmiTicks().ToString(); }
        }
        /// <summary>
        /// Returns the size of GUI entry control that will fits the maximum possible value.
        /// Measured in px.
        /// Used for the GUI.
        /// </summary>
        public double TextBoxWidth
        {
            get
            {
                MmiEntry[] entries = SetSrc.GetMmiEntries();
                if (entries == null)
                {
                    return 0;
                }
                // Sized for the largest value, the Max of the last MMI entry, formatted with as
                // many decimals as the format string has after its first dot. For example, format
                // "0.00" and Max 1000 give "1,000.00" in a culture that groups with commas.
                decimal Value = entries[entries.Length - 1].Max;
                int numOfDecimal = 0;
                string formatString = SetSrc.GetFormatString();
                if (formatString != null)
                {
                    string [] formatParts = formatString.Split('.');
                    if (formatParts.Length > 1)
                    {
                        numOfDecimal = formatParts[1].Length;
                    }
                }

                string internalValue;
                string userValue;
                // With units, both the internal number and its conversion to user units are
                // measured and the wider is used; without units, the user text is empty, so only
                // the internal number counts.
                if (InternalUnits != null)
                {
                    double userNumber;
                    ZenteVel.Units.UnitConverter.ConvertUnits(System.Convert.ToDouble(Value), _InternalUnits, _UserUnits, out userNumber);
                    internalValue = Value.ToString("N" + numOfDecimal);
                    userValue = userNumber.ToString("N" + numOfDecimal);
                }
                else
                {
                    internalValue = Value.ToString("N" + numOfDecimal);
                    userValue = "";
                }
                System.Windows.Size internalValueSize = Utility.General.MeasureText(
                    internalValue, 
                    new System.Windows.Media.FontFamily("Segoe UI"), 
                    FontStyles.Normal, FontWeights.Normal, FontStretches.Normal, 
                    12);
                System.Windows.Size userValueSize = Utility.General.MeasureText(
                    userValue, 
                    new System.Windows.Media.FontFamily("Segoe UI"), 
                    FontStyles.Normal, FontWeights.Normal, FontStretches.Normal, 
                    12);
                if (internalValueSize.Width >= userValueSize.Width)
                {
                    return internalValueSize.Width + TEXTBOX_ADDITIONAL_WIDTH;
                }
                else
                {
                    return userValueSize.Width + TEXTBOX_ADDITIONAL_WIDTH;
                }
            }
        }

        public ISettingError Error
        {
            get
            {
                return _error;
            }
        }

        public System.Nullable<bool> EntryIsFocused
        {
            get { return _IsFocused; }
            set
            {
                _IsFocused = value;
                // Any assignment while input is invalid replaces that input with the next tick, so
                // leaving the box never keeps rejected text pending.
                if (_IsInvalidValueSet)
                {
                    GotoNextQuantity();
                }
            }
        }

        internal decimal GetValueOfTheNextTick()
        {
            // Takes the tick that GetTickFromValue reports for the pending invalid number, or for
            // Value if none is pending, and adds one, ignoring whether that number was on a tick.
            MmiEntry[] entries = SetSrc.GetMmiEntries();
            int CurrentTicks;
            IntervalTicks.GetTickFromValue(GetUserValue(), ref entries, out CurrentTicks);
            CurrentTicks++;
            return IntervalTicks.GetValueFromTick(CurrentTicks, ref entries);
        }

        internal void GotoNextQuantity()
        {
            // Assigning Value drops the pending invalid input before UpdateUserValue runs, so the
            // text then shows the new tick's value.
            this.Value = GetValueOfTheNextTick();
            UpdateUserValue();
        }

        internal void GotoPreviousQuantity()
        {
            int CurrentTicks;
            MmiEntry[] entries = SetSrc.GetMmiEntries();
            // The tick is stepped down only when the number lies on one; otherwise the tick
            // GetTickFromValue reported is used as it is.
            if( IntervalTicks.GetTickFromValue(GetUserValue(), ref entries, out CurrentTicks) ){ 
            CurrentTicks--;
            }
            this.Value = IntervalTicks.GetValueFromTick(CurrentTicks, ref entries);
            UpdateUserValue();
        }

        /// <summary>
        /// Called by the UICore
        /// Determines visibility/nonvisibility of the parameter.
        /// </summary>
        /// <returns>True in the case of successful toggling</returns>
        public override bool ChangeDisplayIndex(string NewIndex)
        {
            if (NewIndex != base.DisplayIndex)
            {
                // Init below resets Value to the default, so the previous value is saved and
                // re-applied through UserValue, in the user's units that UserValue takes. That way
                // it is checked against the new display index's entries.
                decimal OldValue = this.Value;

                // update display index
                base.DisplayIndex = NewIndex;
                SetSrc.UpdateDisplayIndex(NewIndex);
                // Reloads the default, units and user text for the new index.
                Init(Host, Parent, SetSrc);

                // Convert.ToString formats with the current culture, matching the double.TryParse
                // in UpdateInternalValue.
                UserValue = Convert.ToString(CalculateUserValueFromGivenValue(OldValue));
                if (_IsInvalidValueSet)
                {
                    // A rejected old value is settled through GotoPreviousQuantity here, where a
                    // focus change would use GotoNextQuantity.
                    GotoPreviousQuantity();
                }
                // Host is told of a change even if the number ends up the same.
                Host.ChangeNotification(this);
                return true;
            } // if toggling happened
            return false;
        }

        private int GetNumberOfMmiTicks()
        {
            MmiEntry[] entries = SetSrc.GetMmiEntries();
            return IntervalTicks.GetNumberOfMmiTicks(ref entries);
        }

        /// <summary>
        /// When no invalid value is set returns Value.
        /// Otherwise, _InvalidValue.
        /// </summary>
        /// <returns>Value in the user's unit system</returns>
        private decimal GetUserValue()
        {
            if (_IsInvalidValueSet)
            {
                return _InvalidValue;
            }
            else
            {
                return Value;
            }
        }


        /// <summary>
        /// Translates the given number from internal units to the user's.
        /// </summary>
        /// <param name="givenValue">Number in the internal representation</param>
        /// <returns>givenValue in user's representation</returns>
        private decimal CalculateUserValueFromGivenValue( decimal givenValue )
        {
            decimal retval;
            // Converts only when the two unit strings differ and internal units exist; otherwise
            // the number is returned as given.
            if (_InternalUnits != _UserUnits)
            {
                if (_InternalUnits != null)
                {
                    double d;
                    ZenteVel.Units.UnitConverter.ConvertUnits(System.Convert.ToDouble(givenValue), _InternalUnits, _UserUnits, out d);
                    retval = System.Convert.ToDecimal(d);
                }
                else
                {
                    retval = givenValue;
                }
            }
            else
            {
                retval = givenValue;
            }
            return retval;
        }

        protected void UpdateUserValue()
        {
            // Whichever number GetUserValue returns is converted from internal to user units, then
            // formatted with the source's format string in the current culture. Writing the field
            // avoids UserValue's setter, which would validate the text again.
            _UserValue = CalculateUserValueFromGivenValue(GetUserValue()).ToString(SetSrc.GetFormatString(), System.Globalization.CultureInfo.CurrentCulture);
            NotifyPropertyChanged("UserValue");
            NotifyPropertyChanged("Error");
        }
        /// <summary>
        /// Transforms userValue to internalValue
        /// </summary>
        /// <param name="value">user input</param>
        protected void UpdateInternalValue(string value){
            // Starts from the current number, so a rejected input leaves Value unchanged.
            decimal NewValue = _Value;
            double ParsedValue;
            MmiEntry[] entries;
            double ConvertedValue;
            int Ticks;

            // Parsed with the current culture, the culture UpdateUserValue formats with, so
            // displayed text parses back. Unparsable text keeps the current number as the pending
            // one, and the error suggests the next tick.
            if (!double.TryParse(value, out ParsedValue) || double.IsNaN(ParsedValue) )
            {
                _IsInvalidValueSet = true;
                this.InvalidValue = _Value;
                this._error = new SetNumNotANumberError(
                    CalculateUserValueFromGivenValue(
                    GetValueOfTheNextTick()),
                    _Host.UiCulture?.CultureSource,
                    SetSrc.GetFormatString());
            }
            else
            {
                // Text arrives in user units; converting here lets every later check compare
                // internal numbers with the MMI entries.
                if (UserUnits != _InternalUnits)
                {
                    //set NewValue here
                    ZenteVel.Units.UnitConverter.ConvertUnits(ParsedValue, _UserUnits, _InternalUnits, out ConvertedValue);
                }
                else
                {
                    ConvertedValue = ParsedValue;
                }

                entries = SetSrc.GetMmiEntries();
                // A number past the range is held one past it, so one too large for a decimal, or
                // infinity, gets the same range error as any other.
                NewValue = System.Convert.ToDecimal(Math.Min(Math.Max(ConvertedValue, (double)entries[0].Min - 1), (double)entries[entries.Length - 1].Max + 1));
                // Checks run in order: below the first entry's Min, above the last entry's Max,
                // then off the tick grid; the first failure decides the error, whose suggested
                // number is shown in user units. For example, with Min 0 and Max 100, input 150 is
                // clamped to 101 and reported as too high with the limit 100.
                if (NewValue < entries[0].Min)
                {
                    _IsInvalidValueSet = true;
                    this.InvalidValue = NewValue;
                    this._error = new SetNumOutOfRangeLowError(
                        CalculateUserValueFromGivenValue(entries[0].Min),
                        _Host.UiCulture?.CultureSource,
                        SetSrc.GetFormatString())
                    ;
                }
                else if (NewValue > entries[entries.Length - 1].Max)
                {
                    _IsInvalidValueSet = true;
                    this.InvalidValue = NewValue;
                    this._error = new SetNumOutOfRangeHighError(
                        CalculateUserValueFromGivenValue(entries[entries.Length - 1].Max),
                        _Host.UiCulture?.CultureSource,
                        SetSrc.GetFormatString())
                    ;
                }
                else if (!IntervalTicks.GetTickFromValue(NewValue, ref entries, out Ticks))
                {
                    _IsInvalidValueSet = true;
                    this.InvalidValue = NewValue;
                    this._error = new SetNumNotOnTickWarn(
                        CalculateUserValueFromGivenValue(GetValueOfTheNextTick()),
                        _Host.UiCulture?.CultureSource,
                        SetSrc.GetFormatString());
                }
                else {
                    // Input that passes every check reaches the Value setter below, which clears
                    // the error and notifies Host.
                    _IsInvalidValueSet = false;
                    _error = null;
                }
            }

            if (_IsInvalidValueSet)
            {
                // On failure only Error is announced; Value and Host are left alone.
                NotifyPropertyChanged("Error");
            }
            else { 
                Value = NewValue;
            }
        }

        private bool IsValidNumber(decimal Num)
        {
            int Dummy;
            MmiEntry[] entries = SetSrc.GetMmiEntries();
            // A number counts as valid only if it lies on a tick of the source's MMI entries.
            return IntervalTicks.GetTickFromValue(Num, ref entries, out Dummy);
        }
        private bool IsValidUnits(string Units)
        {
            // With no internal units, only a missing or empty unit matches; otherwise the unit
            // must equal the internal units exactly.
            if (InternalUnits == null || InternalUnits == "")
            {
                if (Units == null || Units == "")
                {
                    return true;
                }
                return false;
            }
            if (InternalUnits == Units)
            {
                return true;
            }
            return false;
        }

        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ZenteVel.ConfigSettings.ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);
            // The default goes through the Value setter, which also clears invalid input left over
            // from a previous display index.
            Value = SetSrc.GetSettingNumberDefaultValue();
            this._InternalUnits = SetSrc.GetSettingNumberInternalUnits();
            this._UserUnits = this._InternalUnits;
            // The user units start as the internal units, then are mapped through GetEquivalent to
            // the unit system currently chosen in Main.UnitTypeChooser.
            UserUnits = ZenteVel.Units.UnitConverter.GetEquivalent(Main.UnitTypeChooser.GetUnitSystem(), _UserUnits, _UserUnits);
            UpdateUserValue();
            NotifyPropertyChanged("TextBoxWidth");
            NotifyPropertyChanged("UserUnits");
            NotifyPropertyChanged("MaxTicks");
            NotifyPropertyChanged("CurrentTicks");
        } // Init()

        public virtual bool CanWrite(bool SingleWrite)
        {
            return ZenteVel.ConfigSettings.CanWriteCanUpdateHelper.CanWrite(this._RwType, SingleWrite);
        }

        public virtual Tuple<byte[], byte[]> GetLowLevelData(ZenteVel.Memory.Mem WriteData)
        {
            byte[] theData;
            double x = Convert.ToDouble(this.Value);
            double gain = Convert.ToDouble(SetSrc.GetGain(), new CultureInfo(string.Empty));
            double offset = Convert.ToDouble(SetSrc.GetOffset(), new CultureInfo(string.Empty));
            int decimals = SetSrc.GetNumOfDecimals();
            // Inverts the formula in Update(byte[]): raw = (value - offset) / gain, rounded to the
            // configured decimals with halves away from zero. For example, value 25 with offset 5
            // and gain 0.5 gives 40.
            x = Math.Round((x - offset) / gain, decimals, MidpointRounding.AwayFromZero);
            ZenteVel.DataHandlers.IDataHandler converter = SetSrc.GetDataHandler();
            if (converter != null)
            {
                // A configured data handler encodes the raw number; otherwise it is written as the
                // bytes of a 32-bit int.
                theData = converter.ConvertBack(
                    null,
                    this._Host.GetIFindControl(),
                    new DoubleVal(x)).ToByteArray();
            }
            else
            {
                theData = ZenteVel.Utility.General.ConvertToByteArray(
                        Convert.ToInt32(x));
            }
            return new Tuple<byte[], byte[]>(theData, null);
        }

        public virtual void GetSettingsDictionary(ISettingsPopulate Populator)
        {
            string InternalUnits = _InternalUnits;
            if (InternalUnits == null)
            {
                InternalUnits = "";
            }

            Dictionary<string, string> d = new Dictionary<string, string>(4);
            d.Add("Key", Key);
            // The value is written in internal units with the invariant culture, next to those
            // units (empty if none), so Update(SetInfo, ...) can read it back in any locale.
            d.Add("Value", Value.ToString(new CultureInfo(string.Empty)));
            d.Add("Unit", InternalUnits);
            Populator.AddSetting(Key, d);
        }

        public virtual bool CanDoDeviceUpdate()
        {
            return ZenteVel.ConfigSettings.CanWriteCanUpdateHelper.CanUpdate(this._RwType);
        }

        public virtual void Update(byte[] Data)
        {
            double x;
            ZenteVel.DataHandlers.IDataHandler converter = SetSrc.GetDataHandler();
            if (converter != null)
            {
                x = converter.Convert(
                    null,
                    this._Host.GetIFindControl(),
                    new ByteArrayVal(Data)).ToDouble();
            }
            else
            {
                // Without a handler, the bytes are read as an unsigned integer.
                x = ZenteVel.Utility.Numbers.BytesToUInt(Data);
            }
            double gain = Convert.ToDouble(SetSrc.GetGain(), new CultureInfo(string.Empty));
            double offset = Convert.ToDouble(SetSrc.GetOffset(), new CultureInfo(string.Empty));
            int decimals = SetSrc.GetNumOfDecimals();
            // For example, raw 40 with gain 0.5 and offset 5 gives 25, the inverse of
            // GetLowLevelData.
            x = Math.Round(x * gain + offset, decimals, MidpointRounding.AwayFromZero);

            if (!IsValidNumber(System.Convert.ToDecimal(x)))
            {
                // A result off the tick grid is not kept; the virtual UpdateDefaults restores the
                // default instead.
                UpdateDefaults();
            }
            else
            {
                this.Value = System.Convert.ToDecimal(x);
            }
            // Runs on both paths, so the shown text matches whatever Value ended up as.
            UpdateUserValue();
        }
        protected virtual void UpdateDefaults()
        {
            Value = SetSrc.GetSettingNumberDefaultValue();
        }
        public virtual void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData, ZenteVel.ConfigSettings.UpdateMode Mode)
        {
            if (Data.IsEmpty)
            {
                return;
            }
            decimal storedValue = System.Convert.ToDecimal(Data["Value"], new CultureInfo(string.Empty));
            // Parsed with the invariant culture, as GetSettingsDictionary writes it. In compat
            // mode the stored unit must match the internal units exactly; otherwise a different
            // unit is converted first. Either way, a result off the tick grid falls back to
            // defaults.
            if (Mode.CompatVersion)
            {
                if (!IsValidUnits(Data["Unit"]) || !IsValidNumber(storedValue))
                {
                    UpdateDefaults();
                }
                else
                {
                    Value = storedValue;
                }
            }
            else
            {
                decimal convertedValue;
                if (!TryConvertToInternalUnits(storedValue, Data["Unit"], out convertedValue)
                    || !IsValidNumber(convertedValue))
                {
                    UpdateDefaults();
                }
                else
                {
                    Value = convertedValue;
                }
            }
            UpdateUserValue();
        }

        private bool TryConvertToInternalUnits(decimal value, string dataUnit, out decimal result)
        {
            // Matching units need no conversion. If either side has no unit, nothing is converted
            // and false sends the caller to defaults; otherwise the converter's own result
            // decides.
            if (IsValidUnits(dataUnit))
            {
                result = value;
                return true;
            }
            if (string.IsNullOrEmpty(_InternalUnits) || string.IsNullOrEmpty(dataUnit))
            {
                result = value;    // do nothing
                return false;
            }
            double conv;
            bool ret = ZenteVel.Units.UnitConverter.ConvertUnits(System.Convert.ToDouble(value),
                dataUnit, this._InternalUnits, out conv);
            result = System.Convert.ToDecimal(conv);
            return ret;
        }

        public bool ChangeInternalUnitSystem(ZenteVel.Units.UnitSystem System, bool DoConvert)
        {
            string NewUnits = ZenteVel.Units.UnitConverter.GetEquivalent(System, _InternalUnits, SetSrc.GetSettingNumberInternalUnits());
            if (_InternalUnits != NewUnits)
            {
                // The value is taken in user units while _InternalUnits still holds the old units,
                // then goes through the same validation as user input against the new units.
                string UserValueText = CalculateUserValueFromGivenValue(this._Value).ToString();
                _InternalUnits = NewUnits;
                if (DoConvert)
                {
                    // Without DoConvert only the unit changes, so the same number is then read in
                    // the new units.
                    UpdateInternalValue(UserValueText);
                }
                //  The GUI needs to update the UserUnits property
                ChangeUserUnitSystem(Main.UnitTypeChooser.GetUnitSystem(), false);
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool ChangeUserUnitSystem(ZenteVel.Units.UnitSystem System, bool DoConvert)
        {
            // The user units are looked up from the internal units. Value stays in internal units;
            // only the unit label and the displayed text change.
            string NewUnits = ZenteVel.Units.UnitConverter.GetEquivalent(System, _InternalUnits, _InternalUnits);
            if (_UserUnits != NewUnits)
            {
                UserUnits = NewUnits;
                UpdateUserValue();
                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual Val GetVal(PropertyId Property)
        {
            switch (Property)
            {
                case PropertyId.Standard_Visibility:
                    return new VisibilityVal(_IsVisible ? ZenteVel.DataHandlers.Visibility.Visible : ZenteVel.DataHandlers.Visibility.Hidden);
                case PropertyId.VisibilityDefaultValueCachecValue:
                    // True when the number equals the source's default.
                    if (_Value == SetSrc.GetSettingNumberDefaultValue())
                    {
                        return new BoolVal(true);
                    }
                    else
                    {
                        return new BoolVal(false);
                    }
                case PropertyId.VisibilityCheckboxCheckedCacheValue:
                    // Returns the number itself as a double, not a bool.
                    return new DoubleVal(System.Convert.ToDouble(_Value));
                case PropertyId.DefaultValueDisabled:
                    decimal? DisabledValue = SetSrc.GetDisabledValue();
                    if (DisabledValue != null)
                    {
                        // True only when a disabled value is configured and the number equals it.
                        if (_Value == DisabledValue)
                        {
                            return new BoolVal(true);
                        }
                    }
                    return new BoolVal(false);
                default:
                    // Any property not handled above gives null.
                    return null;
            }
        }
        public virtual bool SetVal(PropertyId prop, Val value)
        {
            bool retval = false;
            // Only a string value for this property is accepted; every other call returns false.
            if (prop == PropertyId.VisibilityCheckboxCheckedCacheValue && value != null && value.ValueType == ValType.String)
            {
                retval = ChangeValue((string)value.ValueObj);
            }
            return retval;
        }
        protected virtual bool ChangeValue(string value)
        {
            bool retval = false;
            // Parsed with the invariant culture, unlike UpdateInternalValue's current-culture
            // parsing, and taken as internal units. A number off the tick grid, or equal to the
            // current number, changes nothing and returns false.
            decimal NewValue = System.Convert.ToDecimal(value, new CultureInfo(string.Empty));

            if (IsValidNumber(NewValue))
            {
                if (Value != NewValue)
                {
                    Value = NewValue;
                    retval = true;
                    UpdateUserValue();
                }
            }
            return retval;
        }
    }
}
