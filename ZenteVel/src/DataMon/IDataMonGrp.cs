namespace ZenteVel.DataMon
{
    /// <summary>
    /// A group of monitored data that a view can show.
    /// </summary>
    public interface IDataMonGrp
    {
    }
}
