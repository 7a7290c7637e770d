namespace customizerDriversLib.Security
{
    public interface ISecurityToken
    {
        /// <summary>
        /// Equals what GetToken returns: commands size their map from it.
        /// </summary>
        bool IsRequired { get; }

        bool GetToken(out byte[] token);
    }
}
