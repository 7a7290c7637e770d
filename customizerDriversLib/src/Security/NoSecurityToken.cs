namespace customizerDriversLib.Security
{
    /// <summary>
    /// No token: commands send none.
    /// </summary>
    public class NoSecurityToken : ISecurityToken
    {
        public bool IsRequired => false;

        public bool GetToken(out byte[] token)
        {
            token = null;
            return false;
        }
    }
}
