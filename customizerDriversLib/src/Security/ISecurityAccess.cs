namespace customizerDriversLib.Security
{
    public interface ISecurityAccess
    {
        /// <summary>
        /// True with the token to send when access is granted.
        /// </summary>
        bool GetAuthentication(out ISecurityToken auth);
    }
}
