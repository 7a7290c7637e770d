namespace ZenteVel.Sender.InputType
{
    /// <summary>
    /// What a sender input measures: resistance, voltage, or a 4-20 mA current loop.
    /// </summary>
    public enum SenderType
    {
        Resistive,
        Voltage,
        Circuit
    }
}
