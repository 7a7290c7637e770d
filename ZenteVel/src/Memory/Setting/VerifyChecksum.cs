/*
 * A settings item that checks a data block whose first bytes hold its stored checksum. Update
 * finds the checksum generator control by key and takes its calculator. It reads the stored value
 * from the leading bytes, sized to the checksum location, calculates a checksum over the remaining
 * bytes and records in IsChecksumOk whether the two match.
 */
using System;
using System.Linq;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigMng;
using ZenteVel.Memory.Checksum;
using ZenteVel.Utility;
using ZenteVel.Setting;

namespace ZenteVel.Memory.Setting
{
    public class VerifyChecksum : ChecksumConfigUiItemBase, ISettingInit, ISettingsUpdate
    {
        /// <summary>
        /// False until Update(byte[]) has run.
        /// </summary>
        private bool _IsChecksumValid;

        public VerifyChecksum()
            : base()
        {
        }

        public bool IsChecksumOk
        {
            get { return _IsChecksumValid; }
        }

        private IVerifyChecksumUtil SetSrc
        {
            get { return (IVerifyChecksumUtil)_SetSrc; }
        }

        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);
        }

        /// <summary>
        /// Reads the first WordSize bytes little-endian: bytes 0x34, 0x12 with size 2 give 0x34 +
        /// 0x12 * 256 = 0x1234. Data shorter than WordSize throws IndexOutOfRangeException.
        /// </summary>
        private long GetChecksum(byte[] Data, int WordSize)
        {
            long sum = 0;
            long multiplier = 1;
            for (int i = 0; i < WordSize; ++i)
            {
                sum += Data[i] * multiplier;
                multiplier <<= 8;
            }
            
            return sum;
        }

        public bool CanDoDeviceUpdate()
        {
            return true;
        }

        public void Update(byte[] Data)
        {
            if (Data == null)
            {
                throw new ArgumentNullException("Data");
            }

            //Get the checksum info
            string chksumItemKey = SetSrc.GetChecksumGeneratorKey();
            // The control found under the key must exist and be a ChecksumGenerator, otherwise
            // this line throws.
            IMemChecksum csInfo = ((ChecksumGenerator)Host.GetIFindControl().FindControl(chksumItemKey)).SetSrc.GetChecksumInfo();

            //Determine the word length.
            int wordLength = sMem.GetDataSizeToNearestByte(csInfo.GetChecksumLocation());

            //Find the checksum.
            long chksumIn = GetChecksum(Data, wordLength);

            //Calculate the checksum.
            long chksumCalc = csInfo.CalculateChecksum(Data.Skip(wordLength).ToArray());

            //Compare.
            this._IsChecksumValid = (chksumIn == chksumCalc);
        }

        /// <summary>
        /// Settings updates do not affect the checksum state.
        /// </summary>
        public void Update(SetInfo Data, Settings FullSettingsData, UpdateMode Mode)
        {
            //No op
        }
    }
}
