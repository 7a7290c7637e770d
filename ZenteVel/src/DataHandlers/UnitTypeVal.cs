/*
 * Wraps a UnitType as a Val of ValType.UnitType, built either from the enum directly or from its
 * exact name. Equality and hashing are based on the stored enum value.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class UnitTypeVal : Val, IEquatable<UnitTypeVal>
    {
        UnitType _Value;
        /// <summary>
        /// Never changed after construction, so IsValid always reports true.
        /// </summary>
        bool _IsValid = true;
        /// <summary>
        /// Takes any UnitType as given, including a cast number outside the named members; only the
        /// string constructor checks its input.
        /// </summary>
        public UnitTypeVal(UnitType Value)
        {
            _Value = Value;
        }

        public UnitTypeVal(string Value)
        {
            // Matching is exact and case-sensitive: "Speed" is accepted, "speed" throws
            // ArgumentException, and a null string also reaches the default case and throws.
            switch (Value)
            {
                case "None":
                    _Value = UnitType.None;
                    break;
                case "Temperature":
                    _Value = UnitType.Temperature;
                    break;
                case "Pressure":
                    _Value = UnitType.Pressure;
                    break;
                case "Level":
                    _Value = UnitType.Level;
                    break;
                case "Voltage":
                    _Value = UnitType.Voltage;
                    break;
                case "Current":
                    _Value = UnitType.Current;
                    break;
                case "Length":
                    _Value = UnitType.Length;
                    break;
                case "Speed":
                    _Value = UnitType.Speed;
                    break;
                default:
                    throw new ArgumentException("Value not recognized as a valid unit type.");
            }
        }

        public override ValType ValueType
        {
            get { return ValType.UnitType; }
        }

        public override object ValueObj
        {
            get { return _Value; }
        }
        public UnitType Value
        {
            get { return _Value; }
        }

        public override bool IsValid
        {
            get { return _IsValid; }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is UnitTypeVal))
                return base.Equals(obj);
            return Equals(obj as UnitTypeVal);
        }
        public override int GetHashCode()
        {
            var hashCode = -1912271631;
            hashCode = hashCode * -1521134295 + _Value.GetHashCode();
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }
        /// <summary>
        /// Two values built either way from the same member, such as UnitType.Level and "Level",
        /// compare equal.
        /// </summary>
        public bool Equals(UnitTypeVal other)
        {
            return !(other is null) &&
                   _Value == other._Value &&
                   ValueType == other.ValueType;
        }
    }
}
