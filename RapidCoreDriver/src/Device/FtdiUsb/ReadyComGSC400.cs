/*
 * Opens the FTDI buffer of one GSC400FtdiUsbDevice and keeps trying until it succeeds or is
 * stopped. Start sets the status and tries to initialise the buffer. A failure schedules another
 * try after two seconds, and each retry first checks that Stop has not been called. On success it
 * queues a driver-priority memory read for hardware, firmware and serial data and marks the
 * scheduler available. It repeats that read four seconds later.
 */
using System;

using RapidCoreDriver.Main;
using RapidCoreDriver.Main.Logging;
using System.Threading.Tasks;
using RapidCoreDriver.Main.Sch;
using RapidCoreDriver.Main.Entry_Point;
using RapidCoreDriverLib.Main;
using ZenteVel.Memory;
using ZenteVel.Logging;

namespace RapidCoreDriver.Device.FtdiUsb
{
    internal class ReadyComGSC400
    {
        GSC400FtdiUsbDevice _FtdiGSC400Device;

        const int CONNECT_REATTEMP_DELAY = 2000;
        const int GET_DEVICE_INFO_DELAY = 4000;

        Delay _ConnectErrorDelay;

        internal enum eStatus { Start, Stop };
        /// <summary>
        /// Checked by both delayed callbacks, so a Stop between scheduling and firing makes them
        /// return without acting.
        /// </summary>
        eStatus _Status = eStatus.Stop;

        public ReadyComGSC400(GSC400FtdiUsbDevice FtdiGSC400Device)
        {
            this._FtdiGSC400Device = FtdiGSC400Device;

            _ConnectErrorDelay = new Delay(CONNECT_REATTEMP_DELAY);
        }

        internal void Start()
        {
            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "ReadyComGSC400>Start. Device {0}.", this._FtdiGSC400Device.DeviceId);

            _Status = eStatus.Start;
            ConnectToDevice();
        }

        internal void Stop()
        {
            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "ReadyComGSC400>Stop. Device {0}.", this._FtdiGSC400Device.DeviceId);

            _Status = eStatus.Stop;

            // Cancels a pending reconnect wait; the four-second info read is not cancelled here
            // and relies on the status check instead.
            if (_ConnectErrorDelay != null)
                _ConnectErrorDelay.Cancel();
        }

        void ConnectToDevice()
        {            
            // CreateReadWriteAccessToDevice returns true on failure, so false here means the
            // buffer is open.
            if (CreateReadWriteAccessToDevice() == false)
            {
                RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "ReadyCom>ConnectToDevice. Connected to device {0}.", this._FtdiGSC400Device.DeviceId);
                
                GetDeviceInfoFromDevice();

                // The info read is queued before the scheduler is made available.
                this._FtdiGSC400Device.Sch.DeviceAvailable();                
            }
            else
            {
                RcDLog.Logger.LogEvent(LogEventType.Error, 0, "ReadyComGSC400>ConnectToDevice. Connection error to device {0}. Attempting latter.", this._FtdiGSC400Device.DeviceId);
                // Each failed attempt schedules exactly one further attempt, so retries form a
                // chain rather than piling up.
                _ConnectErrorDelay.Start().ContinueWith(task => ConnectToDeviceCallback());
            }
        }

        void ConnectToDeviceCallback()
        {
            if (_Status == eStatus.Stop)
                return;

            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "ReadyComGSC400>ConnectToDriverCallback. Attempting connection for device {0}.", this._FtdiGSC400Device.DeviceId);

            ConnectToDevice();
        }

        /// <summary>
        /// Returns true on error, taking Buffer.Init's result as that flag; the device state
        /// becomes FileOpenFail on failure and Detected on success.
        /// </summary>
        bool CreateReadWriteAccessToDevice()
        {
            bool comErr = false;

            // Set/Get parameters for driver access creation
            FtdiD2xxQuery.Info(_FtdiGSC400Device.DeviceInfo);

            if (comErr = _FtdiGSC400Device.Buffer.Init(_FtdiGSC400Device.DeviceInfo.DeviceSpecificInfo))
            {
                RcDLog.Logger.LogEvent(LogEventType.Warning, 0, "ReadyComGSC400>CreateReadWriteAccessToDevice. Error during creating buffer for Device {0}", this._FtdiGSC400Device.DeviceId);
                this._FtdiGSC400Device.DeviceInfo.DeviceState = sDeviceInfo.DeviceStateEnum.FileOpenFail;
                comErr = true;
            }
            else
            {
                RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "ReadyCom>CreateReadWriteAccessToDevice. Successfully created buffer for Device {0}", this._FtdiGSC400Device.DeviceId);
                this._FtdiGSC400Device.DeviceInfo.DeviceState = sDeviceInfo.DeviceStateEnum.Detected;
            }           

            return comErr;
        }

        void GetDeviceInfoFromDevice()
        {            
            GetGSC400DeviceInfo();

            // The second read runs on the thread pool through TaskScheduler.Default after the
            // delay.
            Delay.Start(GET_DEVICE_INFO_DELAY).ContinueWith(task => GetFtdiInfoCallback(), System.Threading.Tasks.TaskScheduler.Default);
        }

        void GetFtdiInfoCallback()
        {
            if (_Status == eStatus.Stop)
            {
                RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "ReadyComGSC400>GetHidInfoCallback. Cancel as Device {0} is stopped.", this._FtdiGSC400Device.DeviceId);
                return;
            }

            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "ReadyComGSC400>GetHidInfoCallback started for Device {0}", this._FtdiGSC400Device.DeviceId);

            GetGSC400DeviceInfo();
        }

        void GetGSC400DeviceInfo()
        {
            RcDLog.Logger.LogEvent(LogEventType.Busy, 0, "ReadyCom>GetHid_RapidCoreDeviceInfo started for Device {0}", this._FtdiGSC400Device.DeviceId);

            DataRequest Dr = new DataRequest();
            Dr.Type = RequestTypeEnum.ReadMem;
            // Driver priority routes the reply to DriverMessageRecieved in the device instead of
            // to the factory.
            Dr.Priority = PriorityEnum.Driver;
            Dr.Device = _FtdiGSC400Device.DeviceId;

            Mem Data = new Mem();
            // Reads 17 bytes from address 0 and one byte from address 16352;
            // GSC400FtdiDriverMessage decodes them by index.
            DataSegment Seg = new DataSegment(0x0, 17);
            Data.Add(Seg);
            Seg = new DataSegment(16352, 1);
            Data.Add(Seg);
            Dr.Data = Data;

            _FtdiGSC400Device.SendMsg(Dr, System.Threading.CancellationToken.None);
        }     
    }
}
