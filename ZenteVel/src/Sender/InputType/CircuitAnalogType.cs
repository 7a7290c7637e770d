namespace ZenteVel.Sender.InputType
{
    /// <summary>
    /// A 4-20 mA input: the raw word is the voltage across the sense resistor, so the current
    /// in mA is that voltage * 1000 / Resistance. Without a resistor the value is the voltage.
    /// </summary>
    public class CircuitAnalogType : AnalogInputType
    {
        public CircuitAnalogType(byte ControlId, int DeviceKey, double Gain, double MinValue, double MaxValue)
            : base(SenderType.Circuit, ControlId, DeviceKey, Gain, MinValue, MaxValue)
        {
        }

        /// <summary>The sense resistor in Ohms.</summary>
        public int Resistance { get; set; }

        public override double CalculateValue(double Raw)
        {
            double volts = base.CalculateValue(Raw);
            return Resistance > 0 ? volts * 1000 / Resistance : volts;
        }

        public override double CalculateRaw(double Value)
        {
            return base.CalculateRaw(Resistance > 0 ? Value * Resistance / 1000 : Value);
        }
    }
}
