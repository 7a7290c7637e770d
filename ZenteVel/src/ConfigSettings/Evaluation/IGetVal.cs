using ZenteVel.DataHandlers;

namespace ZenteVel.ConfigSettings.Evaluation
{
    /// <summary>
    /// An item that answers property queries; null for a property it does not hold.
    /// </summary>
    public interface IGetVal
    {
        Val GetVal(PropertyId Property);
    }
}
