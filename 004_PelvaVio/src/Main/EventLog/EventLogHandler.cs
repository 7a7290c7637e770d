using System.Collections.Generic;
using PelvaVio.UiCore;
using ZenteVel.EventLog;

namespace PelvaVio.Main.EventLog
{
    /// <summary>
    /// A device's event log with the configuration it was read under. An item that could not be
    /// parsed has ListTypeCulture "Invalid".
    /// </summary>
    public class EventLogHandler
    {
        public EventLogHandler(ConfigSource ConfigSource, List<EventLogListItem> EventLog)
        {
            this.ConfigSource = ConfigSource;
            this.EventLog = EventLog;
        }

        public ConfigSource ConfigSource { get; }

        public List<EventLogListItem> EventLog { get; }
    }
}
