/*
 * Pairs a double with a unit name as a Val of ValType.PhysicalQuantity. GetValueAs converts
 * through UnitConverter, and Equals uses that conversion, so quantities in different units can
 * compare equal.
 */
using System;
using ZenteVel.Units;

namespace ZenteVel.DataHandlers
{
    public class QuantityVal : Val
    {
        readonly DoubleVal _value;
        readonly string _unit;

        public QuantityVal(double value, string unit)
        {
            // Rejects a missing unit up front, since GetValueAs and Equals pass it to the
            // converter.
            if (string.IsNullOrEmpty(unit))
                throw new ArgumentException("unit cannot be null or empty", "unit");

            _value = new DoubleVal(value);

            _unit = unit;
        }


        public override ValType ValueType
        {
            get { return ValType.PhysicalQuantity; }
        }

        public override object ValueObj
        {
            get { return this; }
        }
        public double Value
        {
            get { return _value.Value; }
        }
        public string Unit
        {
            get { return _unit; }
        }

        public override string ToString()
        {
            // The wrapped DoubleVal prints through Val.ToString, giving the number's default text
            // followed by a space and the unit.
            return _value.ToString() + " " + _unit;
        }

        public double GetValueAs(string unit)
        {
            double convertedValue;
            UnitConverter.ConvertUnits(_value.Value, _unit, unit, out convertedValue);
            return convertedValue;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is QuantityVal))
                return base.Equals(obj);
            return Equals(obj as QuantityVal);
        }
        public override int GetHashCode()
        {
            // Equal quantities can be held in different units, so neither the raw value nor the
            // unit is hashed.
            var hashCode = -1912271631;
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }
        /// <summary>
        /// Converts the other quantity into this one's unit and compares with ==, so the result
        /// depends on that conversion; null gives false.
        /// </summary>
        public bool Equals(QuantityVal other)
        {
            return !(other is null) && (_value.Value == other.GetValueAs(_unit));
        }
    }
}
