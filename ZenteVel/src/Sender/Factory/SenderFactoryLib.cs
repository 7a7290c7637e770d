using System;
using ZenteVel.Sender.InputType;
using ZenteVel.Units;

namespace ZenteVel.Sender.Factory
{
    /// <summary>
    /// The units of sender records. Outputs are stored in one unit per type (an unknown type
    /// throws ArgumentException); the user unit is kept as a code: 0 for that stored unit, 1 for
    /// its metric partner.
    /// </summary>
    public static class SenderFactoryLib
    {
        public static string rGetXUnits(SenderType Type)
        {
            switch (Type)
            {
                case SenderType.Resistive:
                    return "Ohms";
                case SenderType.Voltage:
                    return "V";
                case SenderType.Circuit:
                    return "mA";
                default:
                    throw new ArgumentException("Unknown sender type.", nameof(Type));
            }
        }

        /// <summary>The user unit of a code for the type; null for an unknown code.</summary>
        public static string rGetUserYUnit(int Code, string UnitType)
        {
            string stored = TgSenderFactory.rGetEepromYUnit(UnitType);
            if (Code == 0)
            {
                return stored;
            }
            string metric = UnitConverter.GetEquivalent(UnitSystem.Metric, stored);
            return Code == 1 && metric != stored ? metric : null;
        }

        /// <summary>The code of a user unit: 1 for a metric unit with a US partner, else 0.</summary>
        public static int rGetUserYUnit(string Unit)
        {
            return Unit != UnitConverter.GetEquivalent(UnitSystem.US, Unit) ? 1 : 0;
        }

        /// <summary>Converts a value from Unit to the stored unit of the type.</summary>
        public static double ConvertUnits(double Value, string UnitType, string Unit)
        {
            double result;
            UnitConverter.ConvertUnits(Value, Unit, TgSenderFactory.rGetEepromYUnit(UnitType), out result);
            return result;
        }
    }
}
