namespace ZenteVel.Sender.YvalSpec
{
    /// <summary>
    /// How a sender's output is stored in one unit: value = raw * Gain + Offset, within
    /// [Min, Max].
    /// </summary>
    public class RoYValSpec
    {
        public RoYValSpec(string Unit, double Gain, double Offset, double Min, double Max)
        {
            this.Unit = Unit;
            this.Gain = Gain;
            this.Offset = Offset;
            this.Min = Min;
            this.Max = Max;
        }

        public string Unit { get; }
        public double Gain { get; }
        public double Offset { get; }
        public double Min { get; }
        public double Max { get; }
    }
}
