using ZenteVel.ConfigErrorInfo;
using ZenteVel.Culture;

namespace PelvaVio.UiCore.Settings.List.Errors
{
    /// <summary>
    /// A finding about a list selection. Only Failure blocks the selection; the culture names the
    /// keys in the message.
    /// </summary>
    public interface IListSettingError
    {
        ErrorType Err { get; }
        void SetCulture(ICultureSource Culture);
    }
}
