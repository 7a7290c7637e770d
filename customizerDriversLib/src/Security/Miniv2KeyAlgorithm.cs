namespace customizerDriversLib.Security
{
    using System;

    /// <summary>
    /// Key algorithm of devices with USB version 2.1 or later. Its algorithm is not known, so it
    /// computes no valid key: it returns an empty key, as Ts200SecurityOrig does when it cannot
    /// compute one, and the device refuses the challenge.
    /// </summary>
    public class Miniv2KeyAlgorithm : IKeyAlgorithm
    {
        public byte[] CalculateKey(int accessLevel, int accessCode, byte[] seed, string serialNumber)
        {
            return Array.Empty<byte>();
        }
    }
}
