namespace ZenteVel.Units
{
    /// <summary>
    /// Converts values between the units of the table given to Init.
    /// </summary>
    public static class UnitConverter
    {
        private static Units _Units = new Units();

        public static void Init(Units Table)
        {
            _Units = Table;
        }

        /// <summary>
        /// Converts between two units of one quantity. The same unit, or a null one, gives the
        /// value unchanged and true; an unknown pair gives it unchanged and false.
        /// </summary>
        public static bool ConvertUnits(double Value, string From, string To, out double Result)
        {
            Result = Value;
            if (From == null || To == null || From == To)
            {
                return true;
            }
            Units.Unit from = _Units.Find(From);
            Units.Unit to = _Units.Find(To);
            if (from == null || to == null || from.Quantity != to.Quantity)
            {
                return false;
            }
            Result = (Value * from.Factor + from.Offset - to.Offset) / to.Factor;
            return true;
        }

        /// <summary>
        /// The unit of the system for the same quantity; a unit used in every system, or one with
        /// no partner, is returned as it is.
        /// </summary>
        public static string GetEquivalent(UnitSystem System, string Unit)
        {
            return GetEquivalent(System, Unit, Unit);
        }

        /// <summary>
        /// The unit of the system for the quantity of Current; BaseUnits when there is none.
        /// </summary>
        public static string GetEquivalent(UnitSystem System, string Current, string BaseUnits)
        {
            Units.Unit unit = _Units.Find(Current);
            if (unit == null)
            {
                return BaseUnits;
            }
            if (unit.System == null || unit.System == System)
            {
                return Current;
            }
            return _Units.Find(unit.Quantity, System)?.Name ?? BaseUnits;
        }
    }
}
