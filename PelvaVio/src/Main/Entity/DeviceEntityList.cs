using System;
using System.Collections.Generic;
using System.Linq;
using PelvaVio.GUI.Manager;
using RapidCoreDriver.Device;
using RapidCoreDriver.Device_Factory;
using RapidCoreDriver.Main.Entry_Point;
using ZenteVel;
using ZenteVel.Devices;
using DriverState = RapidCoreDriver.Device.sDeviceInfo.DeviceStateEnum;
using ViewStatus = PelvaVio.GUI.Manager.DeviceView.DeviceViewStatus;

namespace PelvaVio.Main.Entity
{
    /// <summary>
    /// The live list of devices, the driver factory's subscriber. A unit joins the list (Added)
    /// once the driver has tried to read its identity; then a read identity raises Online, a
    /// reconnect after an I/O error TempOffline, a failed read Offline, and an unplugged unit
    /// leaves the list (Removed). The list changes, and raises Update, on the UI context. Request
    /// answers go to the DeviceTask that sent the request.
    /// </summary>
    public class DeviceEntityList : IDeviceHasUpdate
    {
        private readonly Dictionary<int, DeviceEntity> _Entities = new Dictionary<int, DeviceEntity>();

        public event EventHandler<DeviceView.DeviceViewUpdateEventArgs> Update;

        public List<DeviceEntity> GetEntities()
        {
            lock (_Entities)
            {
                return _Entities.Values.ToList();
            }
        }

        public DeviceEntity Find(int DeviceId)
        {
            lock (_Entities)
            {
                DeviceEntity entity;
                return _Entities.TryGetValue(DeviceId, out entity) ? entity : null;
            }
        }

        /// <summary>
        /// The first device with the key and serial of Device; its device id takes no part.
        /// </summary>
        public DeviceEntity Find(DeviceIdent Device)
        {
            lock (_Entities)
            {
                return Device == null ? null : _Entities.Values.FirstOrDefault(e => Device.IsMatch(e.DeviceIdent));
            }
        }

        internal void Clear()
        {
            lock (_Entities)
            {
                _Entities.Clear();
            }
        }

        void IDeviceHasUpdate.MessageUpdate(int DeviceId, DataRequest Request, MessageUpdateType UpdateType)
        {
            DeviceTask.Answered(Request, UpdateType);
        }

        void IDeviceHasUpdate.ProgressUpdate(int DeviceId, DataRequest Request, int Progress)
        {
        }

        void IDeviceHasUpdate.DeviceInfoUpdate(int DeviceId, DevEvtStatus Status)
        {
            // The state as the driver reports it now; null once the factory no longer has the unit.
            DriverState? state = Status == DevEvtStatus.Removed ? null : DeviceEntity.Factory.GetDeviceInfo(DeviceId)?.DeviceState;
            if (state == null)
            {
                DeviceTask.DeviceRemoved(DeviceId);
            }
            UiContext.CurrentContext.Post(_ => Change(DeviceId, state), null);
        }

        private void Change(int DeviceId, DriverState? State)
        {
            sDeviceInfo info = State == null ? null : DeviceEntity.Factory.GetDeviceInfo(DeviceId);
            ViewStatus? change = null;
            lock (_Entities)
            {
                DeviceEntity entity;
                _Entities.TryGetValue(DeviceId, out entity);
                if (info == null)
                {
                    change = _Entities.Remove(DeviceId) ? ViewStatus.Removed : (ViewStatus?)null;
                }
                else if (entity == null)
                {
                    if (State == DriverState.Ready || State == DriverState.NoComms)
                    {
                        entity = new DeviceEntity(info);
                        _Entities.Add(DeviceId, entity);
                        change = ViewStatus.Added;
                    }
                }
                else
                {
                    change = State == DriverState.Ready ? ViewStatus.Online
                        : State == DriverState.FileOpenFail ? ViewStatus.TempOffline
                        : State == DriverState.NoComms ? ViewStatus.Offline : (ViewStatus?)null;
                }

                if (info != null && entity != null)
                {
                    entity.Update(info, State.Value);
                }
            }

            if (change != null)
            {
                Update?.Invoke(this, new DeviceView.DeviceViewUpdateEventArgs(change.Value, DeviceId));
            }
        }
    }
}
