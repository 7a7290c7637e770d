using ZenteVel.ConfigMng;

namespace ZenteVel.Memory
{
    public static class MemMapHelper
    {
        /// <summary>
        /// The bytes of the memory map's setting locations in Data; false when one is not there.
        /// </summary>
        public static bool GetByteArrayForRead(ISettingMemMapSource MemMap, Mem Data, out byte[] Result)
        {
            return Data.GetByteArrayForRead(MemMap.GetSettingMems(), out Result);
        }
    }
}
