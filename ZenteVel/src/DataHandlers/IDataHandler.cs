using ZenteVel.ConfigMng;
using ZenteVel.Memory;

namespace ZenteVel.DataHandlers
{
    /// <summary>
    /// Converts a value between its device form (Convert) and its user form (ConvertBack).
    /// ExternalDs is the device image and may be null.
    /// </summary>
    public interface IDataHandler
    {
        Val Convert(Mem ExternalDs, IFindControl Host, Val V);
        Val ConvertBack(Mem ExternalDs, IFindControl Host, Val V);
    }
}
