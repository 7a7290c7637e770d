namespace ZenteVel.GeneralUtilities
{
    /// <summary>
    /// Error codes a task stores in its error; 10 is the cancel code every task uses.
    /// </summary>
    public static class KnownError
    {
        public const int UserCancelled = 10;
        public const int CommunicationFailed = 3060;
        public const int VerificationFailed = 3061;
        public const int WriteFailed = 3062;
        public const int TimeoutFailed = 3063;
        public const int DeviceNotFound = 3064;
    }
}
