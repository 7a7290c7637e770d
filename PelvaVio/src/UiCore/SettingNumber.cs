/*
 * Extends the numeric setting with an optional checkbox whose ticked state, kept in _Checked,
 * marks the setting as disabled. When ticked, the device receives the configured checkbox value in
 * place of the number, and the stored dictionary records Disabled as true. Reading back either
 * form ticks the box again and resets the number to its default. GetVal and SetVal send some
 * property queries to the checkbox state and pass the rest to the base class. ChangeValue accepts
 * the text "Disabled" as a way to tick the box.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using ZenteVel.Setting;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Number;
using ZenteVel.ConfigSettings;
using ZenteVel.DataHandlers;
using ZenteVel.ConfigSettings.Evaluation;

namespace PelvaVio.UiCore
{
    public class SettingNumber : SettingNumberBase, ISettingInit,
        ISettingsGetDictionary,
        ZenteVel.ConfigSettings.Action.IActChangeUnitSystem,
        ZenteVel.ConfigSettings.Action.ISetVal
    {
        bool _Checked;
        public SetNumUtility SetSrc { get { return (SetNumUtility)_SetSrc; } }
        public bool CheckBoxVisibility { get { if (SetSrc.ShowCheckbox()) { return true; } return false; } }
        /// <summary>
        /// Returns null when the source gives no text key; otherwise the key is looked up as a
        /// user-facing name in the host's UI culture.
        /// </summary>
        public string CheckBoxText { get { string key = SetSrc.GetChkTextKey(); if (key == null) { return null; } return _Host.UiCulture.CultureSource.GetUserName(key); } }
        public bool Checked
        {
            get { return _Checked; }
            set 
            {
                if (value != _Checked)
                {
                    _Checked = value;
                    NotifyPropertyChanged("Checked");
                    Host.ChangeNotification(this);
                }
            }
        }

        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ZenteVel.ConfigSettings.ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);
            // Assigned to the field, not the property, so loading defaults does not report a
            // change to Host; the three notifications below refresh the bindings instead.
            _Checked = SetSrc.GetDefaultIsChecked();
            NotifyPropertyChanged("CheckBoxVisibility");
            NotifyPropertyChanged("CheckBoxText");
            NotifyPropertyChanged("Checked");
        }
        public override Tuple<byte[], byte[]> GetLowLevelData(ZenteVel.Memory.Mem WriteData)
        {
            string chkvalue = SetSrc.GetCheckboxCheckedValue();
            // The marker replaces the number only when a checked value is configured and the box
            // is ticked. For example, a configured value of "5" is parsed with the invariant
            // culture and written as the bytes of the int 5, with no second array.
            if (chkvalue != null && Checked)
            {
                byte[] chkdata = ZenteVel.Utility.General.ConvertToByteArray(
                    Convert.ToInt32(chkvalue, new CultureInfo(string.Empty)));

                return new Tuple<byte[], byte[]>(chkdata, null);
            }
            return base.GetLowLevelData(WriteData);
        }

        public override void GetSettingsDictionary(ISettingsPopulate Populator)
        {
            string InternalUnits = _InternalUnits;
            if (InternalUnits == null)
            {
                InternalUnits = "";
            }

            Dictionary<string, string> d = new Dictionary<string, string>(4);
            d.Add("Key", Key);
            d.Add("Value", Value.ToString(new CultureInfo(string.Empty)));
            d.Add("Unit", InternalUnits);
            // Written as lower-case "true" or "false"; Update(SetInfo, ...) reads it back
            // case-insensitively.
            d.Add("Disabled", this.Checked.ToString(new CultureInfo(string.Empty)).ToLowerInvariant());
            Populator.AddSetting(Key, d);
        }

        public override void Update(byte[] Data)
        {
            // Before comparing, the marker's bytes are cut to Data.Length, so only as many bytes
            // as were read are compared. When no checked value is configured, every read goes to
            // base.Update.
            string chkvalue = SetSrc.GetCheckboxCheckedValue();
            // Raw data equal to the checkbox value, as GetLowLevelData writes it into the setting's
            // bytes, means the setting is disabled. The number is then reset to its default, so the
            // marker is never read as a value.
            if (chkvalue != null && ZenteVel.Utility.Numbers.BytesToUInt(ZenteVel.Utility.General.ConvertToByteArray(
                    Convert.ToInt32(chkvalue, new CultureInfo(string.Empty))).Take(Data.Length).ToArray()) == ZenteVel.Utility.Numbers.BytesToUInt(Data))
            {
                Checked = true;
                Value = SetSrc.GetSettingNumberDefaultValue();
                // Setting Value does not refresh the displayed text, so UpdateUserValue does it
                // here.
                UpdateUserValue();
            }
            else
            {
                Checked = false;
                // If the decoded number is not on a tick, base.Update calls the overridden
                // UpdateDefaults, which can set Checked back to its default after it was cleared
                // above.
                base.Update(Data);
            }
        }
        protected override void UpdateDefaults()
        {
            Value = SetSrc.GetSettingNumberDefaultValue();
            // Overridden so that falling back to defaults also restores the checkbox's default
            // state.
            Checked = SetSrc.GetDefaultIsChecked();
        }
        public override void Update(ZenteVel.Setting.SetInfo Data, ZenteVel.Setting.Settings FullSettingsData, ZenteVel.ConfigSettings.UpdateMode Mode)
        {
            if (Data.IsEmpty)
            {
                return;
            }
            string disabled = Data["Disabled"];
            if (disabled != null && disabled.Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                Value = SetSrc.GetSettingNumberDefaultValue();
                // The box is ticked only when a checked value is configured; otherwise the number
                // is still reset to its default but the box stays clear.
                if (SetSrc.GetCheckboxCheckedValue() != null)
                {
                    Checked = true;
                }
                else
                {
                    Checked = false;
                }
                UpdateUserValue();
            }
            else
            {
                Checked = false;
                base.Update(Data, FullSettingsData, Mode);
            }
        }
        public override Val GetVal(PropertyId Property)
        {
            // A configured disabled value of -1 means "disabled" is expressed by the checkbox
            // rather than by a particular number.
            decimal CheckboxDisabledValue = -1;
            switch (Property)
            {
                case PropertyId.VisibilityDefaultValueCachecValue:
                    // The checkbox state answers the default-value test only when the box is shown
                    // and starts ticked; otherwise the base compares the number with its default.
                    if (SetSrc.ShowCheckbox() && SetSrc.GetDefaultIsChecked() == true)
                    {
                        return new BoolVal(this._Checked);
                    }
                    else
                    {
                        return base.GetVal(Property);
                    }
                case PropertyId.VisibilityCheckboxCheckedCacheValue:
                    // A ticked box reports true; an unticked one falls back to the base, which
                    // returns the number as a DoubleVal.
                    if (this._Checked)
                    {
                        return new BoolVal(true);
                    }
                    else
                    {
                        return base.GetVal(Property);
                    }
                case PropertyId.DefaultValueDisabled:
                    decimal? DisabledValue = SetSrc.GetDisabledValue();
                    if (DisabledValue != null)
                    {
                        if (DisabledValue == CheckboxDisabledValue)
                        {
                            return new BoolVal(Checked);
                        }
                    }
                    // Also reached for a real disabled number, where the base compares the current
                    // number with it.
                    return base.GetVal(Property);
                default:
                    return base.GetVal(Property);
            }
        }
        public override bool SetVal(PropertyId prop, Val value)
        {
            decimal CheckboxDisabledValue = -1;
            switch (prop)
            {
                case PropertyId.VisibilityCheckboxCheckedCacheValue:
                    // A string value goes through the overridden ChangeValue, so "Disabled" ticks
                    // the box and any other text is taken as a number.
                    return value != null && value.ValueType == ValType.String && ChangeValue((string)value.ValueObj);
                case PropertyId.LinkedValue:
                    decimal? DisabledValue = SetSrc.GetDisabledValue();
                    bool retval = false;
                    if (DisabledValue != null)
                    {
                        // With -1, linking ticks the box; with any other disabled value, the
                        // number is set to that value and the box cleared. Returns true only if
                        // something changed, and false when no disabled value is configured.
                        if (DisabledValue == CheckboxDisabledValue)
                        {
                            if (!_Checked)
                            {
                                Checked = true;
                                retval = true;
                            }
                        }
                        else
                        {
                            if (_Value != DisabledValue)
                            {
                                // The text goes through the same parsing, range and tick checks as
                                // typed input, and Value changes only if it passes.
                                UpdateInternalValue(Convert.ToString(DisabledValue));
                                Checked = false;
                                retval = true;
                            }
                        }
                    }
                    return retval;
                default:
                    return base.SetVal(prop, value);
            }
        }
        protected override bool ChangeValue(string value)
        {
            bool retval = false;
            // The literal "Disabled" ticks the box. Any other text clears the box and is passed to
            // the base as a number; either change makes the result true.
            if (value == "Disabled")
            {
                if (!this.Checked)
                {
                    this.Checked = true;
                    retval = true;
                }
            }
            else
            {
                if (Checked)
                {
                    Checked = false;
                    retval = true;
                }
                if (base.ChangeValue(value))
                {
                    retval = true;
                }
            }
            return retval;
        }
    }
}
