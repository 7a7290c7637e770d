/*
 * A checksum calculator for memory that has no checksum: HasChecksum is false and every other
 * member throws NotImplementedException. Callers must therefore test HasChecksum first, as
 * MemChecksumHelper.GetChecksumMemData does.
 */
using System;
using System.Collections.Generic;
using ZenteVel.Memory;

namespace ZenteVel.Memory.Checksum
{
    public class NoChecksum : IMemChecksum
    {
        public bool HasChecksum
        {
	        get 
	        { 
		        return false;
	        }
        }

        public long CalculateChecksum(byte[] Data)
        {
	        throw new NotImplementedException("Should not be called.  Does not support checksum.");
        }
        public List<sMem> GetChecksumLocation()
        {
	        throw new NotImplementedException("Should not be called.  Does not support checksum.");
        }
        public List<sMem> GetDataLocation()
        {
	        throw new NotImplementedException("Should not be called.  Does not support checksum.");
        }
    }
}
