namespace customizerDriversLib.Security
{
    /// <summary>
    /// Computes the elevated-access key from the device's seed.
    /// </summary>
    public interface IKeyAlgorithm
    {
        byte[] CalculateKey(int accessLevel, int accessCode, byte[] seed, string serialNumber);
    }
}
