using System.Globalization;
using ZenteVel.DataHandlers;

namespace PelvaVio.UiCore.Evaluation
{
    /// <summary>
    /// Turns the value text of a trigger or an action into a value.
    /// </summary>
    public static class Eval
    {
        /// <summary>
        /// An integer gives an IntVal and another number (invariant culture) a DoubleVal, so the
        /// result converts to device bytes; "True" or "False" in any case gives a BoolVal; any
        /// other text a StringVal. Null gives null.
        /// </summary>
        public static Val ParseAttribute(string Text)
        {
            if (Text == null)
            {
                return null;
            }
            int intValue;
            if (int.TryParse(Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
            {
                return new IntVal(intValue);
            }
            double doubleValue;
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue))
            {
                return new DoubleVal(doubleValue);
            }
            bool boolValue;
            if (bool.TryParse(Text, out boolValue))
            {
                return new BoolVal(boolValue);
            }
            return new StringVal(Text);
        }
    }
}
