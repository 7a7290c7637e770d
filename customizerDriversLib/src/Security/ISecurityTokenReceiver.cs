namespace customizerDriversLib.Security
{
    /// <summary>
    /// A command that sends the elevated-access token it is handed.
    /// </summary>
    public interface ISecurityTokenReceiver
    {
        void UpdateSecurity(ISecurityAccess auth);
    }
}
