using System;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.GUI;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;
using ZenteVel.Sender.Factory;
using ZenteVel.Sender.Table;
using ZenteVel.Setting;

namespace PelvaVio.UiCore
{
    /// <summary>
    /// The sender table a device keeps for an analog input. It is read from the device record
    /// (80 bytes: TgSenderFactory, 84 bytes: TgProSenderFactory) and written back in the same
    /// format; the source (SenderConfigXml) describes the inputs and output units.
    /// </summary>
    public class SettingSender : ConfigUiItem, ISettingInit, ISettingsGetData, ISettingsUpdate
    {
        private ISenderTableFactory _Factory;

        public SettingSender()
        {
            COpenSenderUtility = new Command(CmdOpenSenderUtility, false);
        }

        /// <summary>
        /// Edits the table in the sender dialog; enabled once a table was read.
        /// </summary>
        public Command COpenSenderUtility { get; }

        /// <summary>
        /// The table last read from the device, or null.
        /// </summary>
        public SenderTable Table
        {
            get { return _Factory?.Table; }
        }

        private SenderConfigXml Config
        {
            get { return (SenderConfigXml)_SetSrc; }
        }

        /// <summary>
        /// Only a table that was read can be written.
        /// </summary>
        public bool CanWrite(bool SingleWrite)
        {
            return Table != null && CanWriteCanUpdateHelper.CanWrite(_RwType, SingleWrite);
        }

        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            byte[] name = _Factory.SenderName;
            _Factory.CreateData(name, (byte)new TgChecksum(1, 0, null, null).CalculateChecksum(name));
            return new Tuple<byte[], byte[]>(_Factory.SenderData, null);
        }

        public bool CanDoDeviceUpdate()
        {
            return CanWriteCanUpdateHelper.CanUpdate(_RwType);
        }

        /// <summary>
        /// A record of another length, or one the codec rejects, leaves the table as it was.
        /// </summary>
        public void Update(byte[] Data)
        {
            ISenderTableFactory factory;
            if (Data.Length == 84)
            {
                factory = new TgProSenderFactory(Config.GetYValSpecs(), Main.UnitTypeChooser.GetUnitSystem(), Config, Data[1]);
            }
            else if (Data.Length == 80)
            {
                factory = new TgSenderFactory(Config.GetYValSpecs(), Main.UnitTypeChooser.GetUnitSystem(), Config);
            }
            else
            {
                return;
            }
            // The codecs return true on failure.
            if (!factory.CreateTable(Data))
            {
                _Factory = factory;
                COpenSenderUtility.CanExecute = true;
                NotifyPropertyChanged("Table");
                _Host.ChangeNotification(this);
            }
        }

        /// <summary>
        /// A table the dialog publishes (as the event's sender) replaces the one read.
        /// </summary>
        private void CmdOpenSenderUtility()
        {
            SenderUtilityView view = new SenderUtilityView();
            view.Update += (s, e) =>
            {
                _Factory.Table = (SenderTable)s;
                NotifyPropertyChanged("Table");
                _Host.ChangeNotification(this);
            };
            view.Open(Table, Config.GetYValSpecs());
        }

        /// <summary>
        /// Saved settings hold no sender table.
        /// </summary>
        public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData, UpdateMode Mode)
        {
        }
    }
}
