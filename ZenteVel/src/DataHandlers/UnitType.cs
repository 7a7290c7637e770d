namespace ZenteVel.DataHandlers
{
    /// <summary>
    /// The physical quantity a unit measures.
    /// </summary>
    public enum UnitType
    {
        None,
        Temperature,
        Pressure,
        Level,
        Voltage,
        Current,
        Length,
        Speed
    }
}
