/*
 * Holds a sender curve as copied x and y arrays and checks it in Process, which stores the first
 * failed rule in Error; IsValid is true only for NoError. The checks run in a fixed order: point
 * count, then non-negative and unique inputs, then the resistor when the wired input is a circuit,
 * then at least two inputs in range, then each output against the spec. The constructor reads the
 * resistor from the matching circuit input, and InsertResistorValue writes it back to those
 * inputs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZenteVel.Sender.InputType;
using ZenteVel.Sender.YvalSpec;
using ZenteVel.Units;

namespace ZenteVel.Sender.Table
{
    /// <summary>
    /// A sender's curve: output (y, in YUnit) against input (x, in XUnit) at up to
    /// MAX_TABLE_SIZE points. Process checks it; Error tells why it is not valid.
    /// </summary>
    public class SenderTable
    {
        public readonly int MAX_TABLE_SIZE = 15;

        private const int MIN_RESISTOR_OHMS = 1;
        private const int MAX_RESISTOR_OHMS = 1000;

        public SenderTable(SenderType Type, string YUnitType, string XUnit, string YUnit,
            double[] X, double[] Y, int Count, List<AnalogInputType> AvailableTypes)
        {
            this.Type = Type;
            this.YUnitType = YUnitType;
            this.XUnit = XUnit;
            this.YUnit = YUnit;
            // Copies the first Count points, so the table does not share the caller's arrays.
            XValues = X.Take(Count).ToArray();
            YValues = Y.Take(Count).ToArray();
            NumOfEntries = Count;
            AvailableInputTypes = AvailableTypes;
            // Taken from the first input of this table's type; it is 0 when there is none or it is
            // not a circuit input.
            CurrentResistorOhms = (AvailableTypes?.FirstOrDefault(t => t.InputType == Type) as CircuitAnalogType)?.Resistance ?? 0;
        }

        public SenderType Type { get; }
        public string YUnitType { get; }
        public string XUnit { get; }
        public string YUnit { get; }
        public List<AnalogInputType> AvailableInputTypes { get; }
        public int NumOfEntries { get; }
        public double[] XValues { get; }
        public double[] YValues { get; }
        public int CurrentResistorOhms { get; private set; }
        /// <summary>
        /// Starts as EmptyTable, so a table is invalid until Process runs.
        /// </summary>
        public ValidationError Error { get; private set; } = ValidationError.EmptyTable;

        public bool IsValid
        {
            get { return Error == ValidationError.NoError; }
        }

        /// <summary>Sets the 4-20 mA sense resistor, on the table and on its circuit input.</summary>
        public void InsertResistorValue(int Ohms)
        {
            CurrentResistorOhms = Ohms;
            // These are the caller's input objects, so every table built on the same list sees the
            // new value.
            foreach (CircuitAnalogType circuit in AvailableInputTypes.OfType<CircuitAnalogType>())
            {
                circuit.Resistance = Ohms;
            }
        }

        public static ValidationError CurResistorValidate(string Text, out int Ohms)
        {
            // Text is read in the current culture; anything that is not an integer gives
            // ResistorNotNumber.
            if (!int.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out Ohms))
            {
                return ValidationError.ResistorNotNumber;
            }
            if (Ohms < MIN_RESISTOR_OHMS)
            {
                return ValidationError.ResistorTooSmall;
            }
            // Accepts 1 to 1000 Ohms inclusive: 0 gives ResistorTooSmall, 1000 passes, and 1001
            // gives ResistorTooLarge.
            return Ohms > MAX_RESISTOR_OHMS ? ValidationError.ResistorTooLarge : ValidationError.NoError;
        }

        /// <summary>
        /// Checks the table against the input it is wired to and the output spec of its unit
        /// type, and sets Error.
        /// </summary>
        public virtual void Process(SenderYValSpecs Specs)
        {
            Error = Validate(Specs);
        }

        /// <summary>The input type of the table's sender type, from the available ones.</summary>
        protected AnalogInputType GetInputType()
        {
            return AvailableInputTypes?.FirstOrDefault(t => t.InputType == Type);
        }

        private ValidationError Validate(SenderYValSpecs Specs)
        {
            if (NumOfEntries == 0)
            {
                return ValidationError.EmptyTable;
            }
            if (NumOfEntries == 1)
            {
                return ValidationError.OnlyOneDatumPair;
            }
            if (XValues.Any(x => x < 0))
            {
                return ValidationError.InputNotGreaterThanZero;
            }
            // Inputs {1, 1, 2} give 2 distinct values against 3 entries, so InputNotUnique.
            if (XValues.Distinct().Count() != NumOfEntries)
            {
                return ValidationError.InputNotUnique;
            }
            AnalogInputType input = GetInputType();
            if (input is CircuitAnalogType)
            {
                int ohms;
                // The stored resistor goes through the same rules as typed text, so a circuit
                // table whose resistor was never set stays at 0 and fails as ResistorTooSmall.
                ValidationError resistor = CurResistorValidate(CurrentResistorOhms.ToString(CultureInfo.CurrentCulture), out ohms);
                if (resistor != ValidationError.NoError)
                {
                    return resistor;
                }
            }
            // With MinValue 0 and MaxValue 240, inputs {10, 300, 500} put only one point in range
            // and fail; a missing input type fails here too.
            if (input == null || XValues.Count(x => x >= input.MinValue && x <= input.MaxValue) < 2)
            {
                return ValidationError.NotEnoughInputToFitIn;
            }
            RoYValSpec spec = Specs.GetYValueSpec(YUnitType, YUnit);
            foreach (double y in YValues)
            {
                double value;
                // The spec may be the default of another unit, so each output is converted into
                // spec.Unit first; the first output out of range decides the error.
                UnitConverter.ConvertUnits(y, YUnit, spec.Unit, out value);
                if (value < spec.Min)
                {
                    return ValidationError.OutputTooSmall;
                }
                if (value > spec.Max)
                {
                    return ValidationError.OutputTooLarge;
                }
            }
            return ValidationError.NoError;
        }
    }
}
