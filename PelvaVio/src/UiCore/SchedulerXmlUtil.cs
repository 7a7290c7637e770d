/*
 * Gives scheduler settings the type name from the display XML for this key and display index, plus
 * clock and date parsing; the class is its own ICurrentTime through Time. Both parse methods use
 * the invariant culture: Parse logs a failure and rethrows it, while TryParse returns false
 * instead.
 */
using System;
using System.Globalization;
using PelvaVio.UiCore.ConfigMng;
using PelvaVio.UiCore.Settings;
using ZenteVel.ConfigSettings.Settings.Scheduler;
using ZenteVel.Logging;
using PelvaVio.UiCore;

namespace PelvaVio.UiCore
{
    public class SchedulerXmlUtil : SettingsSource, ISettingSchedulerUtil, ICurrentTime
    {
        public SchedulerXmlUtil(string Key, ISettingDisplaySource DataSource) : base(Key, DataSource) {}
        public string GetTypeName()
        {
            // If there is no display XML, no Type element or no Name attribute, the result is null
            // rather than an exception.
            return this.Source.GetDisplayXml(Key, DisplayIndex)?.Element("Type")?.Attribute("Name")?.Value;
        }
        public ICurrentTime Time { get { return this; } }
        public DateTime Now { get { return DateTime.Now; } }
        public DateTime Today { get { return DateTime.Today; } }
        public DateTime Parse(string s)
        {
            try
            {
                return DateTime.Parse(s, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                Log.Logger.LogEvent(LogEventType.Exception, 0,
                    "SchedulerXmlUtil>Parse: Exception {0} when parsing string {1}", ex, s);
                throw;
            }
        }
        public bool TryParse(string s, out DateTime result)
        {
            // Uses the invariant culture, as Parse does, and returns false instead of throwing.
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }
    }
}
