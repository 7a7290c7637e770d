namespace ZenteVel.Tasks
{
    /// <summary>
    /// Error codes of the device tasks, stored as int in TaskBase's error.
    /// </summary>
    public enum DataReturnError
    {
        TaskCancelled = 3013,
        ResetDeviceError = 3014,
        PasswordReadFromDeviceError = 3015,
        NoValidCds = 3016,
        MultipleCdsValid = 3017,
        DeviceInConfigMode = 3018,
        ConfigFileChangedPasswordReset = 3019
    }
}
