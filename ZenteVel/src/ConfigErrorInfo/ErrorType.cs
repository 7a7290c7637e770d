/*
 * Configuration error levels; their values run from 0 to 2.
 */
namespace ZenteVel.ConfigErrorInfo
{
    public enum ErrorType
    {
        Info,
        Warning,
        Failure
    }
}
