/*
 * Builds a text view for a group of monitored data, such as a frame.
 */
namespace ZenteVel.DataMon
{
    public interface IDataMonViewFactory
    {
        IDataMonView CreateDataMonView(IDataMonGrp Frame);
    }
}
