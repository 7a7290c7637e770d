namespace ZenteVel.DataMon
{
    /// <summary>
    /// One frame of monitored data.
    /// </summary>
    public class DataFrame : IDataMonGrp
    {
    }
}
