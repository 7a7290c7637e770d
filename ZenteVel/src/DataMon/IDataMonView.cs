/*
 * A view of monitored data that can render itself as text.
 */
namespace ZenteVel.DataMon
{
    public interface IDataMonView
    {
        string GetViewAsString();
    }
}
