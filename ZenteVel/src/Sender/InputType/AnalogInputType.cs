namespace ZenteVel.Sender.InputType
{
    /// <summary>
    /// An analog input a sender can be wired to: value = raw word * Gain, in Ohms or V, and
    /// the range [MinValue, MaxValue] it can measure.
    /// </summary>
    public class AnalogInputType
    {
        public AnalogInputType(SenderType InputType, byte ControlId, int DeviceKey, double Gain, double MinValue, double MaxValue)
        {
            this.InputType = InputType;
            this.ControlId = ControlId;
            this.DeviceKey = DeviceKey;
            this.Gain = Gain;
            this.MinValue = MinValue;
            this.MaxValue = MaxValue;
        }

        public SenderType InputType { get; }
        public byte ControlId { get; }
        public int DeviceKey { get; }
        public double Gain { get; }
        public double MinValue { get; }
        public double MaxValue { get; }

        /// <summary>The measured value of a raw device word.</summary>
        public virtual double CalculateValue(double Raw)
        {
            return Raw * Gain;
        }

        /// <summary>The raw device word of a measured value.</summary>
        public virtual double CalculateRaw(double Value)
        {
            return Value / Gain;
        }
    }
}
