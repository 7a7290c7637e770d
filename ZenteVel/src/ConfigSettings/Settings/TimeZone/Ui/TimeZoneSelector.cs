/*
 * Holds the state of a prompt for choosing a time zone. COpen shows it through the prompt, and the
 * bound properties follow the user's choice. OK passes the choice to the callback before closing,
 * while Cancel closes without calling it.
 */
using System;
using System.Collections.ObjectModel;
using ZenteVel.GUI;

namespace ZenteVel.ConfigSettings.Settings.TimeZone.Ui
{
    /// <summary>
    /// Prompt to choose the operating system's zone or one of the system zones. OK passes the
    /// choice to the callback and closes; Cancel closes.
    /// </summary>
    public class TimeZoneSelector : ViewBase
    {
        private readonly IUiPrompt _Prompt;
        private readonly Action<bool, TimeZoneInfo> _Callback;
        private bool _UseOsTimeZone;
        private TimeZoneInfo _SelectedTimeZone;

        /// <param name="Initial">Null for the operating system's zone.</param>
        public TimeZoneSelector(IUiPrompt Prompt, TimeZoneInfo Initial, Action<bool, TimeZoneInfo> Callback)
        {
            _Prompt = Prompt;
            _Callback = Callback;
            _UseOsTimeZone = Initial == null;
            // Even when the operating system's zone is chosen, the list starts on the local zone,
            // so it already has a selection if the user clears that choice.
            _SelectedTimeZone = Initial ?? TimeZoneInfo.Local;
            // The system zones are read once, when the selector is built.
            TimeZones = TimeZoneInfo.GetSystemTimeZones();
            COpen = new Command(() => _Prompt.ShowPrompt(this), true);
            COk = new Command(Ok, true);
            CCancel = new Command(() => _Prompt.ClosePrompt(), true);
        }

        public ReadOnlyCollection<TimeZoneInfo> TimeZones { get; }

        public Command COpen { get; }
        public Command COk { get; }
        public Command CCancel { get; }

        public bool UseOsTimeZone
        {
            get { return _UseOsTimeZone; }
            set
            {
                _UseOsTimeZone = value;
                NotifyPropertyChanged(nameof(UseOsTimeZone));
            }
        }

        public TimeZoneInfo SelectedTimeZone
        {
            get { return _SelectedTimeZone; }
            set
            {
                _SelectedTimeZone = value;
                NotifyPropertyChanged(nameof(SelectedTimeZone));
            }
        }

        private void Ok()
        {
            // While the operating system's zone is chosen, the callback gets null whatever zone is
            // selected, matching the meaning of a null Initial.
            _Callback(_UseOsTimeZone, _UseOsTimeZone ? null : _SelectedTimeZone);
            _Prompt.ClosePrompt();
        }
    }
}
