using System.Collections.Generic;
using ZenteVel.ConfigMng;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;

namespace PelvaVio.UiCore
{
    /// <summary>
    /// The memory map of a key that has none: no locations, no verifier and no checksum.
    /// </summary>
    public class EmptyMemMapSource : ISettingMemMapSource
    {
        public List<sMem> GetAllMems()
        {
            return new List<sMem>();
        }

        public List<sMem> GetSettingMems()
        {
            return new List<sMem>();
        }

        public string GetChecksumVerificationKey()
        {
            return null;
        }

        public IMemChecksum GetChecksum()
        {
            return new NoChecksum();
        }
    }
}
