/*
 * Presents a device's event history as a tab, with one view per opened log and an item view per
 * event that formats it as text. A task creates the view when run. Creation builds a culture
 * source from the handler's configuration for name lookups and picks an item view for each event:
 * an error placeholder for unparsed events, an extended one for events with J1939 data, and the
 * base one otherwise. Each item reports its position out of the total and a body with kind, title,
 * date and time, and the view joins these for the clipboard copy. Open views stay in a static list
 * until the user closes the tab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using customizerLib;
using PelvaVio.Main;
using PelvaVio.Main.Entity;
using PelvaVio.Main.EventLog;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel.Culture;
using ZenteVel.Devices;
using ZenteVel.EventLog;
using ZenteVel.GeneralUtilities;
using ZenteVel.GUI;
using ZenteVel.Logging;
using ZenteVel.Tasks;

// Created on 6/3/2013
namespace PelvaVio.GUI.Manager
{
    class EventLogView : ViewBase, GuiMng.IGuiTab
    {

        /// <summary>
        /// Holds each open view from Create until DestroyView.
        /// </summary>
        private static readonly List<EventLogView> _EventLogViews = new List<EventLogView>();

        /// <summary>
        /// Built once in Create, in the same order as the handler's event log, and not rebuilt
        /// afterwards.
        /// </summary>
        private List<EventLogItemView> _ItemViews = new List<EventLogItemView>();

        private EventLogHandler _Handler;

        private ICultureSource _CultureSrc;
        private DeviceIdent _DeviceId;

        private Command _CopyToClipBoard;


        internal EventLogView()
        {
            _CopyToClipBoard = new Command(CmdCopyToClipBoard);
        }


        internal static EventLogView Create(EventLogHandler Handler, DeviceIdent DeviceId)
        {
            EventLogView Ret = new EventLogView();
            Ret._Handler = Handler;
            Ret._DeviceId = DeviceId;
            // Built from the handler's memory map and the current culture type. Every name lookup
            // in this view and its items goes through it.
            Ret._CultureSrc = CultureMng.Get().Factory().GetCulture(Handler.ConfigSource.ConfigInfo.MemoryMap, Handler.ConfigSource.GetCultureSrc(CultureMng.Get().Factory().CultureType));

            // Create item views for each event.
            foreach (EventLogListItem EventItemData in Ret._Handler.EventLog)
            {
                EventLogItemView CreatedView;

                // Checked in this order: invalid events first, so a failed parse never reaches the
                // J1939 or base formatting, then events with a J1939-SPN value.
                if (EventItemData.ListTypeCulture == "Invalid")
                {
                    // Event failed to parse correctly.
                    CreatedView = new EventLogInvalidItemView(Ret, Ret._Handler.EventLog.IndexOf(EventItemData) + 1);
                }
                else if (EventItemData.GetData("J1939-SPN") != null)
                {
                    // Event type is J1939.
                    CreatedView = new J1939ItemView(Ret, EventItemData, Ret._Handler.EventLog.IndexOf(EventItemData) + 1);
                }
                else
                {
                    // Positions are 1-based, so the first event in the log is 1.
                    CreatedView = new EventLogItemView(Ret, EventItemData, Ret._Handler.EventLog.IndexOf(EventItemData) + 1);
                }
                Ret._ItemViews.Add(CreatedView);
            }

            // Kept in the static list until DestroyView removes it along with the tab.
            _EventLogViews.Add(Ret);
            GuiMng.CreateTabView(Ret, false);
            return Ret;
        }


        internal ICultureSource CultureSrc
        {
            get { return _CultureSrc; }
        }
        /// <summary>
        /// Total used in every item's "n of total" text.
        /// </summary>
        internal int NumberOfItems
        {
            get { return _ItemViews.Count; }
        }
        public List<EventLogItemView> EventLog
        {
            get { return _ItemViews; }
        }
        public bool CloseButtonActivated
        {
            get { return false; }
            set
            {
                if (value)
                {
                    // Asks for confirmation first; No leaves the tab open.
                    if (MessageBox.Show("Are you sure you want to close this tab?", "Closing Tab", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        DestroyView();
                    }
                }
            }
        }
        public string ConfigUserName
        {
            // Name lookups use culture keys from the configuration source, resolved through this
            // view's culture source.
            get { return _CultureSrc.GetUserName(_Handler.ConfigSource.GetConfigNameCultureKey()); }
        }
        public string ConfigVersionUserName
        {
            get { return _CultureSrc.GetUserName(_Handler.ConfigSource.GetConfigVersionCultureKey()); }
        }
        public string MemMapUserName
        {
            get { return _CultureSrc.GetUserName(_Handler.ConfigSource.GetMemMapCultureKey()); }
        }
        public string MemMapVersionUserName
        {
            get
            {
                // Each memory map version is converted by CVersion.Create and looked up as a name.
                // The names are joined with commas, so two versions give "A,B".
                return string.Join(",", _CultureSrc.GetUserNames(CVersion.Create(_Handler.ConfigSource.ConfigInfo.MemMapVersions).ToArray()));
            }
        }
        public string DeviceType
        {
            // Read from DeviceEntity on every get, so these follow the device's current values.
            get { return DeviceEntity.GetDeviceTypeUserName(_DeviceId.DeviceId); }
        }
        public string SerialNumber
        {
            get { return " - " + DeviceEntity.GetSerial(_DeviceId.DeviceId); }
        }
        public string FirmwareVersion
        {
            get { return "Firmware: " + DeviceEntity.GetFirmwareVersion(_DeviceId.DeviceId); }
        }
        public string HardwareVersion
        {
            get { return "Hardware: " + DeviceEntity.GetHardwareVersion(_DeviceId.DeviceId); }
        }

        internal string CopyEventLog()
        {
            // Starts null, so an empty log gives null and the copy command does nothing. Each item
            // adds two newlines first, so two items give "\n\n1 of 2\n<body>\n\n2 of 2\n<body>".
            string StringEventLogContents = null;

            foreach (EventLogItemView CurrItemView in this.EventLog)
            {
                StringEventLogContents = StringEventLogContents + "\n\n" + CurrItemView.PosPlusTotalEvents + "\n" + CurrItemView.Body;
            }

            return StringEventLogContents;
        }

        private void DestroyView()
        {
            // Removes the tab from the manager and drops the static reference.
            GuiMng.RemoveTabFromList(this);
            _EventLogViews.Remove(this);
        }

        #region IGuiTab Members
        public string GetTabName()
        {
            return "Event History";
        }
        #endregion

        private void CmdCopyToClipBoard()
        {
            string ContentsToCopy = this.CopyEventLog();

            if (!String.IsNullOrEmpty(ContentsToCopy))
            {
                bool Success = false;
                // Up to ten attempts. Only the one COM error code below is retried, after a 10 ms
                // pause each time, so about 100 ms at most. Other COM errors are rethrown and
                // other exception types pass through.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        System.Windows.Clipboard.SetText(ContentsToCopy);
                        Success = true;
                    }
                    catch (COMException Except)
                    {
                        if (Except.ErrorCode == -2147221040)
                        {
                            Thread.Sleep(10);
                            continue;
                        }
                        else
                        {
                            throw;
                        }
                    }
                    // Reached only after a successful SetText, ending the loop.
                    break;
                }

                // False only when all ten attempts hit the retried error code.
                if (!Success)
                {
                    MessageBox.Show("The clipboard may be opened by another program. Try again latter.", "Error copying to Clipboard");
                }
            }
        }

        public Command CCopyToClipBoard
        {
            get { return _CopyToClipBoard; }
        }


        /// <summary>
        /// Task that opens the event history tab. If cancellation is already requested, it reports
        /// Error with error 10 and creates no view. Finished is raised either way.
        /// </summary>
        internal class ViewTask : TaskBase
        {
            /// <summary>
            /// Kept until Start runs, then passed to EventLogView.Create.
            /// </summary>
            private DeviceIdent _DeviceId;
            private EventLogHandler _Handler;

            internal static ITask Create(EventLogHandler Handler, DeviceIdent DeviceId)
            {
                return new ViewTask(Handler, DeviceId);
            }

            private ViewTask(EventLogHandler Handler, DeviceIdent DeviceId)
            {
                _Handler = Handler;
                _DeviceId = DeviceId;
            }


            public override void Start(ITask Source, CancellationToken Token)
            {
                Log.Logger.LogEvent(LogEventType.Trace, 0, "EventLOgView>Start. Entered Method.");

                if (Token.IsCancellationRequested == true)
                {
                    _Result = TaskResult.Error;
                    _Error = KnownError.UserCancelled;
                    Log.Logger.LogEvent(LogEventType.Trace, 0, "EventLOgView>User Canceled.");
                    base.OnUpdate(TaskUpdateType.Finished);
                }
                else
                {
                    Log.Logger.LogEvent(LogEventType.Trace, 0, "EventLOgView>Start. Executing task.");
                    // Creates and registers the tab, then selects it. The result is set to
                    // Finished only after this returns.
                    GuiMng.SelectSettingsView(EventLogView.Create(_Handler, _DeviceId));
                    _Result = TaskResult.Finished;
                    base.OnUpdate(TaskUpdateType.Finished);
                }
            }
        }
    }


    class EventLogItemView
    {
        protected EventLogListItem _ListItemData;
        protected EventLogView _EventLogView;

        /// <summary>
        /// 1-based position of the event in the log.
        /// </summary>
        protected int _ItemPosition;

        internal EventLogItemView(EventLogView View, EventLogListItem ListItemData, int Position)
        {
            _EventLogView = View;
            _ListItemData = ListItemData;
            _ItemPosition = Position;
        }


        public string PosPlusTotalEvents
        {
            // The third of twelve events gives "3 of 12". The total is read from the view at call
            // time.
            get { return Convert.ToString(_ItemPosition) + " of " + Convert.ToString(_EventLogView.NumberOfItems); }
        }
        public virtual string Body
        {
            get
            {
                // The event's list type culture key is looked up as the kind name shown first.
                var Kind = _EventLogView.CultureSrc.GetUserName(_ListItemData.ListTypeCulture);
                string EventTitle = null;

                // The "Title" data point fills EventTitle. A dynamic value is used as is; otherwise
                // the value is a culture key, whose name is looked up.
                EventLogItemDataPoint TitleData = _ListItemData.Find("Title");
                // Without a Title data point, EventTitle stays null and the first line ends with "
                // - ".
                if (TitleData != null)
                {
                    if (TitleData._IsDynamic == true)
                    {
                        EventTitle = TitleData._Value;
                    }
                    else
                    {
                        EventTitle = _EventLogView.CultureSrc.GetUserName(TitleData._Value);
                    }
                }
                string Month;
                string StringMonth = _ListItemData.GetData("Month");
                // "1" to "12" map to English month names. Anything else, including null or "01",
                // gives "Unknown month.".
                switch (StringMonth)
                {
                    case "1":
                        Month = "January";
                        break;
                    case "2":
                        Month = "February";
                        break;
                    case "3":
                        Month = "March";
                        break;
                    case "4":
                        Month = "April";
                        break;
                    case "5":
                        Month = "May";
                        break;
                    case "6":
                        Month = "June";
                        break;
                    case "7":
                        Month = "July";
                        break;
                    case "8":
                        Month = "August";
                        break;
                    case "9":
                        Month = "September";
                        break;
                    case "10":
                        Month = "October";
                        break;
                    case "11":
                        Month = "November";
                        break;
                    case "12":
                        Month = "December";
                        break;
                    default:
                        Month = "Unknown month.";
                        break;
                }
                // The day of the month is used as given.
                string DateOfMonth = _ListItemData.GetData("Date");
                string Time;
                // Convert.ToInt16 turns a missing minute into 0, and the result is padded to two
                // digits, so "7" becomes "07". A non-numeric value throws FormatException.
                string Minute = System.Convert.ToInt16(_ListItemData.GetData("Minute")).ToString("00");
                // Events without Hour use the 12-hour fields: AmPm 0 or missing gives AM, any
                // other number PM. Hour-12Hr 3, Minute 7 and AmPm 1 give "3:07 PM", and the hour
                // is never padded; a full body reads "Kind - Title\nMarch 4  3:07 PM".
                if (_ListItemData.GetData("Hour") == null)
                {
                    Time = _ListItemData.GetData("Hour-12Hr") + ":" + Minute + " " + (System.Convert.ToInt32(_ListItemData.GetData("AmPm")) == 0 ? "AM" : "PM");
                }
                else
                {
                    Time = _ListItemData.GetData("Hour") + ":" + Minute;
                }

                // Output Format:
                //      Source - [Event Title]
                //      Month Date  Time
                return Kind + " - " + EventTitle + "\n" + Month + " " + DateOfMonth + "  " + Time;
            }
        }
    }

    class EventLogInvalidItemView : EventLogItemView
    {
        /// <summary>
        /// Passes null event data, so the base Body, which reads that data, must not run for this
        /// item; the override below returns fixed text.
        /// </summary>
        internal EventLogInvalidItemView(EventLogView View, int Position)
            : base(View, null, Position)
        {
            _EventLogView = View;
            _ItemPosition = Position;
        }

        public override string Body
        {
            get
            {
                return "Error - event could not be loaded.";
            }
        }
    }

    class J1939ItemView : EventLogItemView
    {
        internal J1939ItemView(EventLogView View, EventLogListItem ListItemData, int Position)
            : base(View, ListItemData, Position)
        {
        }

        public override string Body
        {
            get
            {
                // Adds a line after the base body, such as "SPN 100 FMI 3 OC 1". A missing value
                // leaves only its label.
                var SPN = "SPN " + _ListItemData.GetData("J1939-SPN");
                var FMI = "FMI " + _ListItemData.GetData("J1939-FMI");
                var OC = "OC " + _ListItemData.GetData("J1939-OC");
                return base.Body + "\n" + SPN + " " + FMI + " " + OC;
            }
        }
    }
}
