/*
 * A row view over one DeviceEntity. Its name and serial are read live from the entity, and whether
 * it can be selected is asked of the owning DeviceCollection. The owner calls Refresh to
 * re-announce these values. The check mark is held here and each change is reported back to the
 * owner.
 */
using System;
using PelvaVio.Main.Entity;
using ZenteVel.GUI;

namespace PelvaVio.GUI.Manager
{
    /// <summary>
    /// One device of a DeviceCollection: its name and serial, whether its status is one the
    /// collection offers, and its check mark.
    /// </summary>
    public class DeviceView : ViewBase
    {
        public enum DeviceViewStatus
        {
            Added,
            Online,
            Removed,
            TempOffline,
            Offline
        }

        public class DeviceViewUpdateEventArgs : EventArgs
        {
            public DeviceViewUpdateEventArgs(DeviceViewStatus Status, int DeviceId)
            {
                this.Status = Status;
                this.DeviceId = DeviceId;
            }

            public DeviceViewStatus Status { get; }

            public int DeviceId { get; }
        }

        private readonly DeviceCollection _Owner;
        private bool _IsChecked;

        internal DeviceView(DeviceCollection Owner, DeviceEntity Entity)
        {
            _Owner = Owner;
            this.Entity = Entity;
        }

        internal DeviceEntity Entity { get; }

        public string DisplayName
        {
            get { return Entity.DisplayName; }
        }

        public int SerialNumber
        {
            get { return Entity.SerialNumber; }
        }

        public bool IsSelectable
        {
            get { return _Owner.IsAllowed(Entity); }
        }

        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                // Setting the same value raises neither PropertyChanged nor the owner's Checked
                // event.
                if (_IsChecked != value)
                {
                    _IsChecked = value;
                    NotifyPropertyChanged("IsChecked");
                    _Owner.OnChecked();
                }
            }
        }

        internal void Refresh()
        {
            // IsChecked is not re-announced; it is held here and changes only through its setter.
            NotifyPropertyChanged("DisplayName");
            NotifyPropertyChanged("SerialNumber");
            NotifyPropertyChanged("IsSelectable");
        }
    }
}
