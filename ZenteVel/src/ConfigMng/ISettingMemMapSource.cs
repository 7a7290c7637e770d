using System.Collections.Generic;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;

namespace ZenteVel.ConfigMng
{
    /// <summary>
    /// The memory map of a configuration: its locations and its checksum.
    /// </summary>
    public interface ISettingMemMapSource
    {
        List<sMem> GetAllMems();
        List<sMem> GetSettingMems();
        string GetChecksumVerificationKey();
        IMemChecksum GetChecksum();
    }
}
