/*
 * Derives a 16-byte access key from a 4-byte seed, an access level, an access code and a numeric
 * serial number. The private overload runs two rounds of XOR mixing, using a secret pair and table
 * rows picked from the serial. Each round ends with a 32-bit add of the access code times a fixed
 * multiplier. The round results fill key bytes 0-7, and bytes 8-15 are a copy of them XORed with
 * fixed values.
 */
namespace TS200Security
{
    using System;
    using customizerDriversLib.Security;

    public class Ts200SecurityOrig : IKeyAlgorithm
    {
        /// <summary>
        /// Every successful call overwrites and returns this same array, so a result kept from an
        /// earlier call on this instance changes on the next call.
        /// </summary>
        private readonly byte[] key = new byte[16];

        /// <summary>
        /// Returns an empty array when serialNumber does not parse as a long, for example "12A" or
        /// an empty string. accessLevel is cast straight to AccessLevel, so values outside the enum
        /// still go into the arithmetic.
        /// </summary>
        public byte[] CalculateKey(int accessLevel, int accessCode, byte[] seed, string serialNumber)
        {
            var key = Array.Empty<byte>();
            if (long.TryParse(serialNumber, out var serialNum))
            {
                key = this.CalculateKey((AccessLevel)accessLevel, (uint)accessCode, seed, (ulong)serialNum);
            }

            return key;
        }

        /// <summary>
        /// Row 1 is used for developer requests and row 0 for every other level; column 0 feeds the
        /// first round and column 1 the second.
        /// </summary>
        private static readonly uint[,] securitySecret = new uint[,]
                                                         {
                                                             { 0x00000000, 0x00000000 }, // Separator Secret
                                                             { 0x00000000, 0x00000000 }  // Developer Secret
                                                         };

        /// <summary>
        /// Indexed as [serial half &amp; 3, round, seed byte], so the low two bits of each 32-bit
        /// half of the serial pick one of four rows.
        /// </summary>
        private static readonly byte[,,] xorEncryptionKey = new byte[,,]
                                                            {
                                                                {
                                                                    { 0x00, 0x00, 0x00, 0x00 }, // Key1-0
                                                                    { 0x00, 0x00, 0x00, 0x00 }  // Key2-0
                                                                },
                                                                {
                                                                    { 0x00, 0x00, 0x00, 0x00 }, // Key1-1
                                                                    { 0x00, 0x00, 0x00, 0x00 }, // Key2-1
                                                                },
                                                                {
                                                                    { 0x00, 0x00, 0x00, 0x00 }, // Key1-2
                                                                    { 0x00, 0x00, 0x00, 0x00 }  // Key2-2
                                                                },
                                                                {
                                                                    { 0x00, 0x00, 0x00, 0x00 }, // Key1-3
                                                                    { 0x00, 0x00, 0x00, 0x00 }  // Key2-3
                                                                }
                                                            };

        private const int SA_SEED_SIZE = 4;
        private const int SA_KEY_SIZE = 16;

        public enum AccessLevel
        {
            SECURITY_USER_ACCESS = 0x00,
            SECURITY_OPERATOR_ACCESS = 0x01,
            SECURITY_FOREMAN_ACCESS = 0x02,
            SECURITY_TECHNICIAN_ACCESS = 0x03,
            SECURITY_RENTAL_ACCESS = 0x04,
            SECURITY_REPAIR_ACCESS = 0x05,
            SECURITY_OEM_QUALITY_ACCESS = 0x06,
            SECURITY_OEM_ACCESS = 0x07,
            SECURITY_ADMIN_ACCESS = 0x08,
            SECURITY_DEVELOPER_ACCESS = 0xFF,
            SA_DEVELOPER_REQUEST_VALUE = 8646 // Magic number to signal a Developer Access Level Request
        }

        /// <summary>
        /// Reads and changes only the first four bytes of au8Seed, and the first round modifies the
        /// caller's array in place. Serial 0x0000000300000005 splits into u32temp = 5 and u32total
        /// = 3, which pick table rows 1 and 3.
        /// </summary>
        private byte[] CalculateKey(AccessLevel u8accessID, uint nvAccessCode, byte[] au8Seed, ulong serialNum)
        {
            var u32temp = (uint)(serialNum % 0x100000000UL);
            var u32total = (uint)(serialNum / 0x100000000UL);
            uint[] security;

            // Here the caller's access code is replaced by one derived from the serial: with
            // u32temp = 5 and u32total = 3 it becomes (5 + 3) % 10000 = 8.
            if (u8accessID == AccessLevel.SA_DEVELOPER_REQUEST_VALUE)
            {
                security = new uint[] { securitySecret[1, 0], securitySecret[1, 1] };
                nvAccessCode = (u32temp + u32total) % 10000;
            }
            else
            {
                security = new uint[] { securitySecret[0, 0], securitySecret[0, 1] };
            }

            // The access level is added to each secret byte and only the low 8 bits of the sum are
            // XORed in.
            au8Seed[0] ^= (byte)(security[0] + (int)u8accessID);
            au8Seed[1] ^= (byte)((security[0] >> 8) + (int)u8accessID);
            au8Seed[2] ^= (byte)((security[0] >> 16) + (int)u8accessID);
            au8Seed[3] ^= (byte)((security[0] >> 24) + (int)u8accessID);
            // XORing the same row twice cancels it, which happens when both serial halves have
            // equal low two bits.
            au8Seed[0] ^= xorEncryptionKey[u32temp & 0x03, 0, 0];
            au8Seed[1] ^= xorEncryptionKey[u32temp & 0x03, 0, 1];
            au8Seed[2] ^= xorEncryptionKey[u32temp & 0x03, 0, 2];
            au8Seed[3] ^= xorEncryptionKey[u32temp & 0x03, 0, 3];
            au8Seed[0] ^= xorEncryptionKey[u32total & 0x03, 0, 0];
            au8Seed[1] ^= xorEncryptionKey[u32total & 0x03, 0, 1];
            au8Seed[2] ^= xorEncryptionKey[u32total & 0x03, 0, 2];
            au8Seed[3] ^= xorEncryptionKey[u32total & 0x03, 0, 3];
            // Reads the bytes as a uint in machine byte order and adds the access code times the
            // multiplier, which wraps at 2^32 in the default unchecked context. It then writes the
            // sum back to a new 4-byte array.
            au8Seed = BitConverter.GetBytes(BitConverter.ToUInt32(au8Seed, 0) + nvAccessCode * 3955201406U);
            Array.ConstrainedCopy(au8Seed, 0, this.key, 0, SA_SEED_SIZE);
            // The second round uses the second secret, adds no access level, and uses the round-1
            // table rows.
            au8Seed[0] ^= (byte)security[1];
            au8Seed[1] ^= (byte)(security[1] >> 8);
            au8Seed[2] ^= (byte)(security[1] >> 16);
            au8Seed[3] ^= (byte)(security[1] >> 24);
            au8Seed[0] ^= xorEncryptionKey[u32temp & 0x03, 1, 0];
            au8Seed[1] ^= xorEncryptionKey[u32temp & 0x03, 1, 1];
            au8Seed[2] ^= xorEncryptionKey[u32temp & 0x03, 1, 2];
            au8Seed[3] ^= xorEncryptionKey[u32temp & 0x03, 1, 3];
            au8Seed[0] ^= xorEncryptionKey[u32total & 0x03, 1, 0];
            au8Seed[1] ^= xorEncryptionKey[u32total & 0x03, 1, 1];
            au8Seed[2] ^= xorEncryptionKey[u32total & 0x03, 1, 2];
            au8Seed[3] ^= xorEncryptionKey[u32total & 0x03, 1, 3];
            au8Seed = BitConverter.GetBytes(BitConverter.ToUInt32(au8Seed, 0) + nvAccessCode * 3955201406U);
            Array.ConstrainedCopy(au8Seed, 0, this.key, SA_SEED_SIZE, SA_SEED_SIZE);
            // Duplicates bytes 0-7 into 8-15 before the fixed XOR masks make the two halves
            // differ.
            Array.ConstrainedCopy(this.key, 0, this.key, SA_SEED_SIZE * 2, SA_SEED_SIZE * 2);
            this.key[8] ^= 0x5a;
            this.key[9] ^= 0xb7;
            this.key[10] ^= 0x84;
            this.key[11] ^= 0xcc;
            this.key[12] ^= 0x36;
            this.key[13] ^= 0xe1;
            this.key[14] ^= 0x14;
            this.key[15] ^= 0x03;

            return this.key;
        }
    }
}
