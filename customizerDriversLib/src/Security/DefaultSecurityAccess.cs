namespace customizerDriversLib.Security
{
    /// <summary>
    /// Grants every access level and always supplies a token that carries no security.
    /// </summary>
    public class DefaultSecurityAccess : ISecurityAccess
    {
        public bool GetAuthentication(out ISecurityToken auth)
        {
            auth = new NoSecurityToken();
            return true;
        }

        public bool IsAuthenticated(int accessLevel)
        {
            return true;
        }
    }
}
