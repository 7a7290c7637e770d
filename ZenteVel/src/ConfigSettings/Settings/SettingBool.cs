/*
 * A two-option setting backed by the IBoolUtility source passed to Init. For the device, the
 * option becomes the numeric store value from the source. For the saved dictionary, it becomes
 * True or False text, and it is also handed to evaluation. Init must run before the other members,
 * because the default and the store values come from that source. Every change of the option
 * notifies bindings and the host.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings.Bool;
using ZenteVel.DataHandlers;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.Utility;

namespace ZenteVel.ConfigSettings.Settings
{
    /// <summary>
    /// A two-option setting. The device holds the store value of the chosen option as an
    /// integer; the saved dictionary holds the option as True or False.
    /// </summary>
    public class SettingBool : ConfigUiItem, ISettingInit, ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate, IGetVal, ISetVal
    {
        private bool _Value;

        /// <summary>
        /// The cast throws if the source given to Init is not an IBoolUtility.
        /// </summary>
        private IBoolUtility Util
        {
            get { return (IBoolUtility)_SetSrc; }
        }

        public bool Value
        {
            get { return _Value; }
            set
            {
                // Assigning the current value raises no notice, which lets SetVal tell whether
                // anything changed.
                if (_Value != value)
                {
                    _Value = value;
                    NotifyPropertyChanged(nameof(Value));
                    _Host?.ChangeNotification(this);
                }
            }
        }

        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);
            // The default goes through the setter, so the host hears of it only when it differs
            // from the initial false.
            Value = Util.GetDefaultEnabledSel();
        }

        public bool CanWrite(bool SingleWrite)
        {
            return CanWriteCanUpdateHelper.CanWrite(_RwType, SingleWrite);
        }

        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            // The store value of the option is turned into the device bytes; no second array is
            // returned.
            return new Tuple<byte[], byte[]>(General.ConvertToByteArray(StoreValue(_Value)), null);
        }

        public void GetSettingsDictionary(ISettingsPopulate Populator)
        {
            // Written in invariant text as True or False, which bool.TryParse reads back in the
            // dictionary Update.
            var restore = new Dictionary<string, string>(2) { { "Key", Key }, { "Value", _Value.ToString(CultureInfo.InvariantCulture) } };
            Populator.AddSetting(Key, restore);
        }

        public bool CanDoDeviceUpdate()
        {
            return CanWriteCanUpdateHelper.CanUpdate(_RwType);
        }

        /// <summary>The option whose store value the bytes hold; any other value is the false option.</summary>
        public void Update(byte[] Data)
        {
            // The bytes are compared with the store value of the true option. For example, with
            // store values 1 and 0, bytes holding 1 give true, while 0 or 7 give false.
            Value = Numbers.BytesToUInt(Data) == (uint)StoreValue(true);
        }

        public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData, UpdateMode Mode)
        {
            bool value;
            // An empty entry, or text that is not a boolean, leaves the option unchanged.
            if (!Data.IsEmpty && bool.TryParse(Data["Value"], out value))
            {
                Value = value;
            }
        }

        /// <summary>Enabled gives the option as a BoolVal.</summary>
        public Val GetVal(PropertyId Property)
        {
            if (Property == PropertyId.Enabled)
            {
                return new BoolVal(_Value);
            }
            if (Property == PropertyId.Standard_Visibility)
            {
                return new VisibilityVal(_IsVisible ? Visibility.Visible : Visibility.Collapsed);
            }
            return null;
        }

        /// <summary>Standard_Value with a BoolVal sets the option; with null, the default.</summary>
        public bool SetVal(PropertyId Property, Val Value)
        {
            // Other properties and other value types are refused with false.
            if (Property != PropertyId.Standard_Value || !(Value == null || Value is BoolVal))
            {
                return false;
            }
            bool old = _Value;
            this.Value = Value == null ? Util.GetDefaultEnabledSel() : ((BoolVal)Value).Value;
            // Returns true only when the option actually changed.
            return old != _Value;
        }

        private int StoreValue(bool Option)
        {
            string value = Util.GetBoolStoreValue(Option);
            // A missing store value counts as 0; text that is not an integer makes Convert.ToInt32
            // throw.
            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }
}
