namespace ZenteVel.Memory.Setting
{
    public interface IVerifyChecksumUtil
    {
        /// <summary>
        /// Key of the ChecksumGenerator whose checksum is verified.
        /// </summary>
        string GetChecksumGeneratorKey();
    }
}
