/*
 * Holds the unit table that UnitConverter reads. Load fills a dictionary keyed by unit name. The
 * two Find methods look a unit up either by its name or by its quantity and system.
 */
using System.Collections.Generic;
using ZenteVel.DataHandlers;

namespace ZenteVel.Units
{
    /// <summary>
    /// The table of known units. Each unit converts linearly to the base unit of its quantity:
    /// base = value * Factor + Offset. A unit without a system belongs to both.
    /// </summary>
    public class Units
    {
        /// <summary>
        /// Immutable entry for one unit; Factor and Offset turn a value into the base unit of its
        /// Quantity.
        /// </summary>
        internal sealed class Unit
        {
            internal Unit(string Name, UnitType Quantity, UnitSystem? System, double Factor, double Offset)
            {
                this.Name = Name;
                this.Quantity = Quantity;
                this.System = System;
                this.Factor = Factor;
                this.Offset = Offset;
            }

            internal string Name { get; }
            internal UnitType Quantity { get; }
            internal UnitSystem? System { get; }
            internal double Factor { get; }
            internal double Offset { get; }
        }

        private readonly Dictionary<string, Unit> _Units = new Dictionary<string, Unit>();

        /// <summary>Loads the built-in table.</summary>
        public void Load()
        {
            Add(new Unit("C", UnitType.Temperature, UnitSystem.Metric, 1, 0));
            // Worked example: 212 F gives 212 * 5/9 - 32 * 5/9 = 100 in the base unit C, and 32 F
            // gives 0.
            Add(new Unit("F", UnitType.Temperature, UnitSystem.US, 5d / 9d, -32d * 5d / 9d));
            Add(new Unit("kPa", UnitType.Pressure, UnitSystem.Metric, 1, 0));
            Add(new Unit("PSI", UnitType.Pressure, UnitSystem.US, 6.894757293168361, 0));
            Add(new Unit("m", UnitType.Length, UnitSystem.Metric, 1, 0));
            Add(new Unit("ft", UnitType.Length, UnitSystem.US, 0.3048, 0));
            // A null System never equals a system in Find by quantity, so these units are never
            // returned there, and GetEquivalent keeps them unchanged.
            Add(new Unit("A", UnitType.Current, null, 1, 0));
            Add(new Unit("mA", UnitType.Current, null, 0.001, 0));
            Add(new Unit("V", UnitType.Voltage, null, 1, 0));
            Add(new Unit("%", UnitType.Level, null, 1, 0));
            Add(new Unit("RPM", UnitType.Speed, null, 1, 0));
            Add(new Unit("Ohms", UnitType.None, null, 1, 0));
        }

        internal Unit Find(string Name)
        {
            Unit unit = null;
            // A null name returns null without touching the dictionary, because Dictionary throws
            // on a null key; an unknown name also gives null.
            if (Name != null)
            {
                _Units.TryGetValue(Name, out unit);
            }
            return unit;
        }

        /// <summary>The first unit of the quantity in the system; null if there is none.</summary>
        internal Unit Find(UnitType Quantity, UnitSystem System)
        {
            // Linear scan; Load adds one unit per quantity and system for Temperature, Pressure
            // and Length, so for those there is a single match.
            foreach (Unit unit in _Units.Values)
            {
                if (unit.Quantity == Quantity && unit.System == System)
                {
                    return unit;
                }
            }
            return null;
        }

        private void Add(Unit Unit)
        {
            // Indexer assignment, so a second unit with the same name replaces the first instead
            // of throwing.
            _Units[Unit.Name] = Unit;
        }
    }
}
