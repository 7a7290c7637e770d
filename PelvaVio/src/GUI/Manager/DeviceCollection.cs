/*
 * Keeps a filtered set of DeviceView objects in step with a DeviceEntityList. The constructor
 * builds views for matching entities and subscribes to the list's Update. ListUpdate then adds,
 * drops or refreshes one view per event and passes the event on, and Dispose ends the
 * subscription. Each view asks this collection, through IsAllowed, whether it can be selected, so
 * changing DeviceSelAllowed re-announces every view. Checked is raised by the views whenever a
 * check mark actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelvaVio.Main.Entity;
using ZenteVel.Devices;

namespace PelvaVio.GUI.Manager
{
    /// <summary>
    /// The views of the listed devices whose key passes the filter, following the list's changes
    /// (raised again as Update, on the UI context). A device is ready, and selectable, when its
    /// status is one of DeviceSelAllowed (Ready unless set); only those count as checked.
    /// </summary>
    public class DeviceCollection : IDisposable
    {
        private readonly DeviceEntityList _List;
        private readonly DeviceCollectionFilter _Filter;
        private readonly List<DeviceView> _Views = new List<DeviceView>();
        private DeviceSelectionStates _DeviceSelAllowed = DeviceSelectionStates.Ready;

        public DeviceCollection(DeviceEntityList List)
            : this(List, new DeviceCollectionFilter())
        {
        }

        public DeviceCollection(DeviceEntityList List, DeviceCollectionFilter Filter)
        {
            _List = List;
            _Filter = Filter;
            _List.Update += ListUpdate;
            // Entities whose key fails the filter get no view here, and ListUpdate ignores them
            // later as well.
            _Views.AddRange(_List.GetEntities().Where(e => _Filter.DoesMeetDevice(e.Key)).Select(e => new DeviceView(this, e)));
        }

        public event EventHandler<DeviceView.DeviceViewUpdateEventArgs> Update;

        /// <summary>
        /// A check mark changed.
        /// </summary>
        public event EventHandler Checked;

        public DeviceSelectionStates DeviceSelAllowed
        {
            get { return _DeviceSelAllowed; }
            set
            {
                _DeviceSelAllowed = value;
                // Views read IsSelectable through IsAllowed, so each one is told to re-read it;
                // Update is not raised by this change.
                _Views.ForEach(v => v.Refresh());
            }
        }

        public List<DeviceView> GetDeviceViewList()
        {
            // A copy, so callers cannot add to or remove from the collection's own list.
            return new List<DeviceView>(_Views);
        }

        public int GetNumOfCheckedDevices()
        {
            return GetCheckedDevices().Count;
        }

        public List<int> GetCheckedDevices()
        {
            // A view checked while selectable that later leaves the allowed statuses keeps its
            // mark but is not counted here.
            return _Views.Where(v => v.IsChecked && v.IsSelectable).Select(v => v.Entity.DeviceIdent.DeviceId).ToList();
        }

        public int GetNumOfReadyDevices()
        {
            return GetReadyDevices().Count;
        }

        public List<DeviceIdent> GetReadyDevices()
        {
            return _Views.Where(v => v.IsSelectable).Select(v => v.Entity.DeviceIdent).ToList();
        }

        public void Dispose()
        {
            _List.Update -= ListUpdate;
        }

        internal bool IsAllowed(DeviceEntity Entity)
        {
            // For example, with Ready | NoConfig (3) a NoConfig device is allowed; with None no
            // device is.
            return (Entity.Status == DeviceStatus.Ready && _DeviceSelAllowed.HasFlag(DeviceSelectionStates.Ready))
                || (Entity.Status == DeviceStatus.NoConfig && _DeviceSelAllowed.HasFlag(DeviceSelectionStates.NoConfig));
        }

        internal void OnChecked()
        {
            Checked?.Invoke(this, EventArgs.Empty);
        }

        private void ListUpdate(object sender, DeviceView.DeviceViewUpdateEventArgs e)
        {
            DeviceView view = _Views.Find(v => v.Entity.DeviceIdent.DeviceId == e.DeviceId);
            if (view != null)
            {
                if (e.Status == DeviceView.DeviceViewStatus.Removed)
                {
                    // The removed view is still refreshed below so its bindings see its last
                    // state, and the event is still passed on.
                    _Views.Remove(view);
                }
                view.Refresh();
            }
            else
            {
                // An unknown id whose entity is missing or fails the filter is dropped without
                // raising Update; otherwise a view is added whatever the event's status.
                DeviceEntity entity = _List.Find(e.DeviceId);
                if (entity == null || !_Filter.DoesMeetDevice(entity.Key))
                {
                    return;
                }
                _Views.Add(new DeviceView(this, entity));
            }
            Update?.Invoke(this, e);
        }
    }
}
