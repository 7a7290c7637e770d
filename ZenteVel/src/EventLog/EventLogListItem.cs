/*
 * Holds one event log row: a culture-specific type label plus an ordered list of titled data
 * points that can be looked up by title.
 */
using System.Collections.Generic;

namespace ZenteVel.EventLog
{
    public class EventLogListItem
    {
        private string _ListTypeCulture;
        /// <summary>
        /// Add allows duplicate titles. Lookups return the first data point whose title equals the
        /// given one, in insertion order, so later duplicates are never returned.
        /// </summary>
        List<EventLogItemDataPoint> _Data = new List<EventLogItemDataPoint>();

        #region Properties

        /// <summary>
        /// Culture-specific event type string that goes in the event log list.
        /// ex: Warning, Advisory, Error, Irregularity, Critical Error, etc.
        /// </summary>
        public string ListTypeCulture
        {
            get { return _ListTypeCulture; }
            set { _ListTypeCulture = value; }
        }
        #endregion Properties

        public void Add(EventLogItemDataPoint DataPoint)
        {
            _Data.Add(DataPoint);
        }

        /// <summary>
        /// Returns null both when no title matches and when the match holds a null value; Find
        /// tells these two cases apart.
        /// </summary>
        public string GetData(string Title)
        {
            string it = null;

            foreach (var cur in _Data)
            {
                if (cur._Title == Title)
                {
                    it = cur._Value;
                    break;
                }
            }

            return it;
        }

        public EventLogItemDataPoint Find(string Title)
        {
            EventLogItemDataPoint it = null;

            foreach (var cur in _Data)
            {
                if (cur._Title == Title)
                {
                    it = cur;
                    break;
                }
            }

            return it;
        }

    }

    /// <summary>
    /// A plain holder with public fields. Nothing in these two classes reads _IsDynamic.
    /// </summary>
    public class EventLogItemDataPoint
    {
        public string _Title;
        public bool _IsDynamic;
        public string _Value;

        public EventLogItemDataPoint(string Title, bool IsDynamic, string Value)
        {
            _Title = Title;
            _IsDynamic = IsDynamic;
            _Value = Value;
        }
    }
}
