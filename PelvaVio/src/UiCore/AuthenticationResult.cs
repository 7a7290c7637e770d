namespace PelvaVio.UiCore
{
    /// <summary>
    /// How a password check of a device ended.
    /// </summary>
    public enum AuthenticationResult
    {
        Authenticated,
        UserCanceled,
        ExceededGuesses
    }
}
