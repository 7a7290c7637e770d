using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PelvaVio.UiCore;
using RapidCoreDriverLib.Main;
using ZenteVel.EventLog;
using ZenteVel.Memory;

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

        /// <summary>
        /// The device memory that holds the records of the configuration's event log (see Read).
        /// </summary>
        public static Mem Records(ConfigSource Config)
        {
            XElement log = Config.GetEventLogXml();
            return new Mem(new DataSegment((int)log.Attribute("Address"), (int)log.Attribute("Count") * (int)log.Attribute("Size")));
        }

        /// <summary>
        /// Reads the records of the configuration's event log from Memory, as its &lt;EventLog&gt;
        /// element lays them out:
        /// - EventLog Address, Count, Size: Count records of Size bytes each, from Address on;
        /// - Record Code, Kind: the layout of a record whose first byte is Code; Kind is the culture
        ///   key of its kind (ListTypeCulture);
        /// - Field Title, Offset, Size (in a Record): a data point Title, the little-endian number of
        ///   Size bytes at Offset in the record, in decimal (dynamic);
        /// - Key Code, Key (in a Field): the field's values are culture keys: the data point holds
        ///   the Key of the number's Code (static).
        /// A record whose first byte, or a keyed field's number, has no Code is "Invalid". Example:
        /// &lt;EventLog Address='512' Count='20' Size='8'&gt;&lt;Record Code='1' Kind='WARNING'&gt;
        /// &lt;Field Title='Title' Offset='1' Size='1'&gt;&lt;Key Code='7' Key='OVERHEAT'/&gt;&lt;/Field&gt;
        /// &lt;Field Title='Month' Offset='2' Size='1'/&gt;...&lt;/Record&gt;&lt;/EventLog&gt;.
        /// </summary>
        public static EventLogHandler Read(ConfigSource Config, Mem Memory)
        {
            XElement log = Config.GetEventLogXml();
            int size = (int)log.Attribute("Size");
            List<EventLogListItem> items = new List<EventLogListItem>();
            for (int i = 0; i < (int)log.Attribute("Count"); ++i)
            {
                items.Add(ReadRecord(log, Memory, (int)log.Attribute("Address") + i * size));
            }
            return new EventLogHandler(Config, items);
        }

        /// <summary>
        /// A code with no element (First throws) leaves the record unread.
        /// </summary>
        private static EventLogListItem ReadRecord(XElement Log, Mem Memory, int Address)
        {
            try
            {
                XElement record = Coded(Log.Elements("Record"), Number(Memory, Address, 1));
                EventLogListItem item = new EventLogListItem { ListTypeCulture = (string)record.Attribute("Kind") };
                foreach (XElement field in record.Elements("Field"))
                {
                    long value = Number(Memory, Address + (int)field.Attribute("Offset"), (int)field.Attribute("Size"));
                    bool isDynamic = !field.Elements("Key").Any();
                    item.Add(new EventLogItemDataPoint((string)field.Attribute("Title"), isDynamic, isDynamic ? value.ToString() : (string)Coded(field.Elements("Key"), value).Attribute("Key")));
                }
                return item;
            }
            catch (InvalidOperationException)
            {
                return new EventLogListItem { ListTypeCulture = "Invalid" };
            }
        }

        private static XElement Coded(IEnumerable<XElement> Elements, long Code)
        {
            return Elements.First(e => (long)e.Attribute("Code") == Code);
        }

        private static long Number(Mem Memory, int Address, int Size)
        {
            return DataSegment.GetBytes(Memory.GetSectionData(), Address, Size).Reverse().Aggregate(0L, (n, b) => (n << 8) | b);
        }
    }
}
