/*
 * Reads and writes bit fields inside a 32-bit flags word. Each helper shifts a mask to a starting
 * bit and returns a new word, leaving the passed-in value unchanged. ClearAndSetBits and
 * SetClearBit are built on ClearBits and SetBits.
 */
namespace customizerDriversLib.Interop
{
    public static class BitUtil
    {
        public static uint GetBitsValue(int startingBit, int bitMask, uint flags)
        {
            // The field is shifted down to bit 0 before masking. For example, startingBit 4, mask
            // 0x3 and flags 0xB0 give 0xB, which masks to 3.
            return (flags >> startingBit) & (uint)bitMask;
        }

        public static uint ClearAndSetBits(int startingBit, int clearBitMask, int value, uint flags)
        {
            uint newFlags = ClearBits(startingBit, clearBitMask, flags);
            // The value is masked so it cannot spill past the field that was just cleared. For
            // example, with mask 0x3 a value of 5 is written as 1.
            newFlags = SetBits(startingBit, value & clearBitMask, newFlags);
            return newFlags;
        }

        public static uint SetClearBit(bool set, int bit, uint flags)
        {
            uint newFlags;
            if (set)
            {
                newFlags = SetBits(bit, 1, flags);
            }
            else
            {
                newFlags = ClearBits(bit, 1, flags);
            }
            
            return newFlags;
        }

        public static uint SetBits(int startingBit, int onesBitMask, uint flags)
        {
            flags |= (uint)(onesBitMask << startingBit);
            return flags;
        }
        public static uint ClearBits(int startingBit, int onesBitMask, uint flags)
        {
            flags &= (uint)~(onesBitMask << startingBit);
            return flags;
        }
    }
}
