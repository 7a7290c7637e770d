using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;

namespace ZenteVel.ConfigSettings.Action
{
    /// <summary>
    /// An item whose properties can be set; true when the value changed.
    /// </summary>
    public interface ISetVal
    {
        bool SetVal(PropertyId Property, Val Value);
    }
}
