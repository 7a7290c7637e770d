namespace ZenteVel.ConfigSettings
{
    public static class CanWriteCanUpdateHelper
    {
        /// <summary>Only a writable setting is written to the device.</summary>
        public static bool CanWrite(RWType Type, bool SingleWrite)
        {
            return Type == RWType.WRITEABLE;
        }

        /// <summary>Any device value, read-only or writable, is updated from the device.</summary>
        public static bool CanUpdate(RWType Type)
        {
            return Type != RWType.None;
        }
    }
}
