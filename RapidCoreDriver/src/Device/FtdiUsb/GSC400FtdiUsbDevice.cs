/*
 * Drives one GSC400 device reached through an FTDI USB buffer and reports its state to the device
 * factory. The constructor wires a Scheduler to a GSC400Com protocol on a GSC400FtdiBuffer and
 * creates a ReadyComGSC400 that opens the buffer and reads device info. Requests from SendMsg go
 * through the scheduler and come back through MessageRecieved. There, driver-priority replies fill
 * in version and serial data, and others are forwarded through IDeviceHasUpdate. Plug and unplug
 * hooks start or stop the link, and an I/O error on the buffer pauses the scheduler and reopens
 * the buffer one second later.
 */
using System;
using RapidCoreDriver.Main.Entry_Point;
using RapidCoreDriver.Device;
using RapidCoreDriver.Main.Sch;
using RapidCoreDriver.Device_Factory;
using RapidCoreDriver.Protocols;
using System.Threading;
using RapidCoreDriver.Main;
using RapidCoreDriver.Main.Logging;
using RapidCoreDriver.Buffers;
using RapidCoreDriverLib.Buffers;
using RapidCoreDriverLib.Main;
using ZenteVel.Logging;
using customizerLib;
using ZenteVel.Memory;


namespace RapidCoreDriver.Device.FtdiUsb
{
    public class GSC400FtdiUsbDevice : UsbDevice
    {      
        /// <summary>
        /// Send attempts and verify attempts handed to each Tracker built in SendMsg.
        /// </summary>
        static byte _RwAttemps = 3;
        static byte _VerReadAttemps = 3;
        static byte _VerAttemps = 3;
        Scheduler _Sch;
        ReadyComGSC400 _ComLink;
        GSC400FtdiBuffer _Buffer = new GSC400FtdiBuffer();
        IDeviceHasUpdate _IHaveUpdate;

        public GSC400FtdiUsbDevice(sDeviceInfo DeviceInfo, IDeviceHasUpdate FactoryUpdateMeans)
        {
            this._Info = DeviceInfo;
            this._IHaveUpdate = FactoryUpdateMeans;

            // The scheduler reports finished requests to MessageRecieved and progress to
            // Sch_ProgressUpdate, both for this device's id.
            _Sch = Scheduler.Create(_Info.DeviceId, MessageRecieved, Sch_ProgressUpdate);

            _Buffer = new GSC400FtdiBuffer();
            // Buffer send errors are watched from the start; Reset and SendErrorCallback attach
            // the same handler again after each Terminate.
            _Buffer.SendError += DriverCommLost;

            GSC400Com prot = new GSC400Com();
            prot.Init(_Buffer);

            // The protocol is bound to the buffer before the scheduler receives it, so scheduled
            // requests go out on this device's buffer.
            _Sch.Init(prot);
            
            // Created last, as ReadyComGSC400 reads Sch and Buffer from this device when it
            // starts.
            _ComLink = new ReadyComGSC400(this);
        }

        internal Scheduler Sch
        {
            get { return _Sch; }
            set { _Sch = value; }
        }

        internal IBuffer Buffer
        {
            get { return _Buffer; }
        }

        public void Sch_ProgressUpdate(object Sender, EventArgs e)
        {
            SendProgressUpdateEvent(Sender as Scheduler);
        }

        /// <summary>
        /// Formats the request data with true only for memory reads, then queues it with the fixed
        /// attempt counts and the caller's cancellation token.
        /// </summary>
        public void SendMsg(DataRequest Rqst, CancellationToken CancelToken)
        {
            if (Rqst.Data != null)
            {
                Rqst.Data.Format(Rqst.Type == RequestTypeEnum.ReadMem ? true : false);
            }

            _Sch.AddNewMessage(new Tracker(Rqst, _RwAttemps, _VerAttemps, CancelToken));
        }

        /// <summary>
        /// Routing uses the request's own Priority, not the Priority argument. Requests built by
        /// ReadyComGSC400 carry Driver priority and stay inside this class; all others reach the
        /// factory.
        /// </summary>
        public void MessageRecieved(int DeviceId, DataRequest Dr, MessageUpdateType UpdateType, PriorityEnum Priority)
        {
            if (Dr.Priority == PriorityEnum.Driver)
            {
                DriverMessageRecieved(DeviceId, Dr, UpdateType);
            }
            else
            {
                SendMessageEvent(DeviceId, Dr, UpdateType);
            }
        }

        public override void UsbAdded()
        {
            _ComLink.Start();
            SendDeviceUpdateEvent(this.DeviceId, DevEvtStatus.Added);
        }

        public override void UsbAddedExisted()
        {
            // State is set to Detected before the link starts, and the factory receives Update
            // rather than Added.
            this.DeviceInfo.DeviceState = sDeviceInfo.DeviceStateEnum.Detected;
            _ComLink.Start();
            SendDeviceUpdateEvent(this.DeviceId, DevEvtStatus.Update);
        }

        public override void UsbRemoved()
        {
            // State becomes Removed before Reset so DriverCommLost and any pending
            // SendErrorCallback return early instead of trying to reopen a device that is gone.
            this.DeviceInfo.DeviceState = sDeviceInfo.DeviceStateEnum.Removed;
            Reset();
            SendDeviceUpdateEvent(this.DeviceId, DevEvtStatus.Removed);
        }

        /// <summary>
        /// Stops the link, then terminates scheduler and buffer and clears both fields; a
        /// SendErrorCallback still pending sees the null buffer and returns.
        /// </summary>
        public override void Terminate()
        {
            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "GSC400FtdiUsbDevice>Terminate: Started.");
            _ComLink.Stop();
            _Sch.Terminate();
            _Sch = null;
            _Buffer.Terminate();
            _Buffer = null;
            RcDLog.Logger.LogEvent(LogEventType.FunctionEnd, 0, "===== GSC400FtdiUsbDevice>Terminate: Terminated successfully. =====");
        }

        /// <summary>
        /// Puts the device back in a not-connected state while keeping the same scheduler and
        /// buffer objects for a later UsbAdded or UsbAddedExisted.
        /// </summary>
        public void Reset()
        {
            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "GSC400FtdiUsbDevice>Reset: Started.");
            _ComLink.Stop();
            _Sch.DeviceNotAvailable();
            _Buffer.Terminate();
            _Buffer.SendError += DriverCommLost;
           
            RcDLog.Logger.LogEvent(LogEventType.FunctionEnd, 0, "GSC400FtdiUsbDevice>Reset: Finished.");
        }

        void DriverCommLost(object sender, IBufferErrorEventArgs e)
        {            
            RcDLog.Logger.LogEvent(LogEventType.Warning, 0, "GSC400FtdiUsbDevice>DriverCommLost. Device {0}. Error: {1}.", DeviceId, e.Error);

            if (this.DeviceInfo.DeviceState == sDeviceInfo.DeviceStateEnum.Removed)
            {
                RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "GSC400FtdiUsbDevice>DriverCommLost. Device was removed.");
                return;
            }

            // Only IoErr leads to recovery; any other error is just logged.
            if (e.Error == BufPacketSendErr.IoErr)
            {
                // Pausing the scheduler first keeps queued requests from being sent while the
                // buffer is reopened.
                _Sch.DeviceNotAvailable();

                RcDLog.Logger.LogEvent(LogEventType.Warning, 0, "GSC400FtdiUsbDevice>DriverCommLost. IoError delay started. Device {0}", DeviceId);
                // Continues on the thread pool after 1000 ms.
                Delay.Start(1000).ContinueWith(task => SendErrorCallback());
            }
        }

        void SendErrorCallback()
        {
            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "GSC400FtdiUsbDevice>SendErrorCallback started. Device {0}", DeviceId);

            // The device may have been removed or terminated during the 1 s wait.
            if (this.DeviceInfo.DeviceState == sDeviceInfo.DeviceStateEnum.Removed || _Buffer == null)
            {
                RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "GSC400FtdiUsbDevice>SendErrorCallback. Device was removed.");
                return;
            }

            // FileOpenFail reaches the factory through the Update event below while the buffer is
            // being reopened.
            this.DeviceInfo.DeviceState = sDeviceInfo.DeviceStateEnum.FileOpenFail;

            _Buffer.Terminate();
            _Buffer.SendError += DriverCommLost;

            SendDeviceUpdateEvent(this.DeviceId, DevEvtStatus.Update);

            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "GSC400FtdiUsbDevice>SendErroCallback. Attempting to reconnect.");
            // Start retries every two seconds until Init succeeds or Stop is called.
            _ComLink.Start();
        }

        void DriverMessageRecieved(int DeviceId, DataRequest Dr, MessageUpdateType UpdateType)
        {
            // OK fills in version and serial data and marks the device Ready, and Error marks it
            // NoComms. Other update types change nothing and send no event.
            if (UpdateType == MessageUpdateType.OK)
            {
                RcDLog.Logger.LogEvent(LogEventType.Verbose, 0, "RapidCoreHidDevice>DriverMessageRecieved: Update OK.  DataRequest Id is {0}.  Device is {1}.", Dr.GetId, DeviceId);
                GSC400FtdiDriverMessage(this._Info, Dr, UpdateType);
                this._Info.DeviceState = sDeviceInfo.DeviceStateEnum.Ready;
            }
            else if (UpdateType == MessageUpdateType.Error)
            {
                this._Info.DeviceState = sDeviceInfo.DeviceStateEnum.NoComms;
                RcDLog.Logger.LogEvent(LogEventType.Error, 0, "RapidCoreHidDevice>DriverMessageRecieved: Update Error.  DataRequest Id is {0}.  Device is {1}.", Dr.GetId, DeviceId);
            }
            else
            {
                RcDLog.Logger.LogEvent(LogEventType.Error, 0, "RapidCoreHidDevice>DriverMessageRecieved: Comm issue: {0}.", UpdateType);
            }

            if (UpdateType == MessageUpdateType.OK || UpdateType == MessageUpdateType.Error)
            {
                SendDeviceUpdateEvent(DeviceId, DevEvtStatus.Update);
            }
        }

        void SendMessageEvent(int DeviceId, DataRequest Dr, MessageUpdateType UpdateType)
        {
            this._IHaveUpdate.MessageUpdate(DeviceId, Dr, UpdateType);
            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "RcDriver>SendMessageEvent: DataRequest Id is {0}.  Device is {1}. Update type is {2}.", Dr.GetId, DeviceId, UpdateType);
        }

        void SendProgressUpdateEvent(Scheduler Sch)
        {
            this._IHaveUpdate.ProgressUpdate(_Info.DeviceId, Sch.CurrentRequest, Sch.CurrentProgress);
        }

        void SendDeviceUpdateEvent(int DeviceId, DevEvtStatus Status)
        {
            this._IHaveUpdate.DeviceInfoUpdate(DeviceId, Status);
        }

        /// <summary>
        /// Reads the reply to the two-segment request from ReadyComGSC400: segment 0 is 17 bytes
        /// from address 0, and segment 1 is a single byte. Bytes 0 and 1 give the hardware version,
        /// and bytes 2 and 3 with segment 1 byte 0 give the firmware version. Bytes 10 to 16 give
        /// the serial number.
        /// </summary>
        void GSC400FtdiDriverMessage(sDeviceInfo Device, DataRequest Dr, MessageUpdateType UpdateType)
        {
            if (UpdateType == MessageUpdateType.Error)
            {
                RcDLog.Logger.LogEvent(LogEventType.Warning, 0, "GSC400FtdiUsbDevice>HidRapidCoreDriverMessage. Error getting device hw/fw/serial info.");
            }
            else if (UpdateType == MessageUpdateType.OK)
            {
                Device.DeviceFirmwareVersion = CreateDeviceFwVersion(Dr.Data[0].Data.Bytes[2], Dr.Data[0].Data.Bytes[3], Dr.Data[1].Data.Bytes[0]);
                // The HID firmware field receives the same object as the device firmware field.
                Device.HidFirmwareVersion = Device.DeviceFirmwareVersion;

                Device.DeviceHardwareVersion = CreateDeviceHwVerStr(Dr.Data[0].Data.Bytes[0], Dr.Data[0].Data.Bytes[1]);

                byte[] arr = new byte[7];
                Array.Copy(Dr.Data[0].Data.Bytes, 10, arr, 0, 7);
                Device.DeviceSerialNumber = CreateDeviceSerialStr(arr);
            }
        }

        /// <summary>
        /// Byte 255 in major or minor yields null, while 255 in revision only drops the third part.
        /// So (2, 5, 3) gives a three-part version and (2, 5, 255) a two-part one.
        /// </summary>
        CVersion CreateDeviceFwVersion(byte major, byte minor, byte revision)
        {
            if (major == 255 || minor == 255)
                return null;

            if (revision != 255)
                return new CVersion(major, minor, revision);
            else
                return new CVersion(major, minor);
        }

        /// <summary>
        /// Pads the minor part to two digits: (1, 5) gives "1.05", (1, 12) gives "1.12", and 255 in
        /// either part gives null.
        /// </summary>
        string CreateDeviceHwVerStr(byte major, byte minor)
        {
            if (major == 255 || minor == 255)
                return null;

            string val = major.ToString() + ".";
            if (minor < 10)
                val += "0";
            val += minor.ToString();

            return val;
        }

        /// <summary>
        /// Joins the decimal text of each byte, skipping 255 bytes and without padding, so {1, 2,
        /// 255, 34, 5, 6, 7} gives "1234567". Returns null unless there are exactly seven bytes and
        /// the last is not 255.
        /// </summary>
        string CreateDeviceSerialStr(byte[] serialbytes)
        {
            if (serialbytes.Length != 7)
                return null;

            if (serialbytes[6] == 255)
                return null;

            string val = null;

            for (int i = 0; i < serialbytes.Length; i++)
            {
                if (serialbytes[i] != 255)
                    val += serialbytes[i].ToString();
            }

            return val;
        }

    }
}
