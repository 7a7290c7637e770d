using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings.TimeZone.Ui;
using ZenteVel.DataHandlers;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.ConfigSettings.Settings.TimeZone
{
    /// <summary>
    ///     TGDTM setting for time zone
    /// </summary>
    /// <remarks>
    ///     The data handler converts between the device value and the offset in hours.
    /// </remarks>
    public class SettingTimeZone : ConfigUiItem, ISettingInit, ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate, IGetVal
    {
        /// <summary>
        ///     The utilities.
        /// </summary>
        private ISetTimeZoneUtil _util;
        /// <summary>
        ///     The UI Time Zone List
        /// </summary>
        private TimeZoneSelector _picker;
        /// <summary>Currently selected timezone.</summary>
        private TimeZoneInfo _timezone;

        public SettingTimeZone()
            : base()
        {
        }


        /// <summary>
        ///     Gets the time zone selector object for the View.
        /// </summary>
        /// <value>The picker.</value>
        public TimeZoneSelector Picker
        {
            get => _picker;
        }

        private void TimeZonePickerCallback(bool useOsTimeZone, TimeZoneInfo timezone)
        {
            // Null stands for the operating system's time zone.
            _timezone = useOsTimeZone ? null : timezone;
        }

        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            //get source for UI strings (localization)
            this._util = (ISetTimeZoneUtil)DataSource;

            base.Init(Host, Parent, DataSource);

            // Starts on the operating system's time zone until data is read or restored.
            this._timezone = null;

            //Create UI time zone picker
            if (this._util.Culture != null)
            {
                // The picker exists only with a culture source. Every later picker access sits
                // behind the same check.
                _picker = new TimeZoneSelector(this._util.Culture.UiPromptSrc, null, TimeZonePickerCallback);
                NotifyPropertyChanged(nameof(Picker));
            }
        }

        /// <summary>
        /// Determines whether this instance can write.
        /// </summary>
        /// <param name="SingleWrite">if set to <c>true</c> [single write].</param>
        /// <returns>
        ///   <c>true</c> if this instance can write; otherwise, <c>false</c>.
        /// </returns>
        public bool CanWrite(bool SingleWrite)
        {
            return CanWriteCanUpdateHelper.CanWrite(this._RwType, SingleWrite);
        }

        /// <summary>
        /// Sends the offset in effect now, so daylight saving time is included. Example: a zone at
        /// +5:30 gives 330 minutes, which is 5.5 hours.
        /// </summary>
        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            //Get time zone offset
            double hours = (_timezone ?? TimeZoneInfo.Local).GetUtcOffset(DateTime.Now).TotalMinutes / 60d;
            var val = new DoubleVal(hours);
            // ConvertBack turns the hour offset into the device value.
            var handlerVal = SetSrc.GetDataHandler().ConvertBack(null, _Host.GetIFindControl(), val);
            return new Tuple<byte[], byte[]>(ValConvert.ToByteArray(handlerVal), null);
        }

        /// <inheritdoc />
        /// <summary>
        ///     Files this setting's information in restorable Settings format.
        /// </summary>
        public void GetSettingsDictionary(ISettingsPopulate Populator)
        {
            // The text null marks the operating system's zone. Update reads the same marker.
            var restore = new Dictionary<string, string>(2) { { "Key", this.Key }, { "Value", _timezone != null ? _timezone.Id : "null" } };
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
            return true;
        }

        public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData, UpdateMode Mode)
        {
            if (Data.IsEmpty)
            {
                return;
            }

            //Format is "Value": "UTC"
            string value = Data["Value"];

            TimeZoneInfo timezone;
            if (value == "null")
            {
                timezone = null;
            }
            else
            {
                try
                {
                    // An unknown id falls back to the operating system's zone and is logged.
                    timezone = TimeZoneInfo.FindSystemTimeZoneById(value);
                }
                catch (TimeZoneNotFoundException)
                {
                    timezone = null;
                    Log.Logger.LogEvent(LogEventType.Error, 0, $"SettingTimeZone>Update(set) exception.  Unknown time zone {value}.");
                }
            }
            this._timezone = timezone;


            //Update UI
            if (this._util.Culture != null)
            {
                if (timezone == null)
                {
                    _picker.UseOsTimeZone = true;
                }
                else
                {
                    _picker.UseOsTimeZone = false;
                    _picker.SelectedTimeZone = timezone;
                }
            }
        }

        /// <summary>
        /// The device holds only an offset, so any zone with that offset is accepted.
        /// </summary>
        public void Update(byte[] Data)
        {
            //Convert bytes to offset hours
            var val = this.SetSrc.GetDataHandler().Convert(null, this._Host.GetIFindControl(), new ByteArrayVal(Data));
            var tzOffsetHours = ValConvert.ToDouble(val);

            //Find time zone object by iterator because mapping back to IANA is not supported.
            TimeZoneInfo tzMatch = null;
            // The first system zone within 0.1 hours (6 minutes) of the offset wins. The
            // comparison uses the offset in effect now, daylight saving time included, as
            // GetLowLevelData sends it.
            foreach (var tz in TimeZoneInfo.GetSystemTimeZones())
            {
                //Compare with a tolerance for fractional hour offsets
                if (Math.Abs((tz.GetUtcOffset(DateTime.Now).TotalMinutes / 60d) - tzOffsetHours) < 0.1)
                {
                    tzMatch = tz;
                    break;
                }
            }
            // No match leaves the zone null, which means the operating system's zone.
            if (tzMatch == null)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, $"SettingTimeZone>Time zone read from controller is null.  Data: {BitConverter.ToString(Data)}.");
            }

            //Remember the matched time zone
            _timezone = tzMatch;

            //Update UI
            if (this._util.Culture != null)
            {
                if (tzMatch == null)
                {
                    _picker.UseOsTimeZone = true;
                }
                else
                {
                    _picker.UseOsTimeZone = false;
                    _picker.SelectedTimeZone = _timezone;
                }
            }
        }

        /// <summary>
        ///     Gets the value for the setting as defined by the specified property.
        /// </summary>
        /// <param name="Property">Property ID for the value to get.</param>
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
    }
}
