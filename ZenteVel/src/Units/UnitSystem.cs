namespace ZenteVel.Units
{
    /// <summary>
    /// The system of units a value is shown or stored in.
    /// </summary>
    public enum UnitSystem
    {
        Metric,
        US
    }
}
