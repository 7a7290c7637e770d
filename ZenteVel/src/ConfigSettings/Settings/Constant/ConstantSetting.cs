/*
 * Supplies its source's stored bytes on every write.
 */
using System;
using ZenteVel.Memory;

namespace ZenteVel.ConfigSettings.Settings.Constant
{
    /// <summary>
    /// Always writes the bytes its source gives.
    /// </summary>
    public class ConstantSetting : ConfigUiItem, ISettingInit, ISettingsGetData
    {
        /// <summary>
        /// Ignores SingleWrite and the read/write type.
        /// </summary>
        public bool CanWrite(bool SingleWrite)
        {
            return true;
        }

        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            // The source must be an IConstantSetUtil, or the cast throws; WriteData is unused.
            return new Tuple<byte[], byte[]>(((IConstantSetUtil)_SetSrc).GetDataToStore(), null);
        }
    }
}
