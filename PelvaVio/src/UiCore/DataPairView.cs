/*
 * Holds one editable X/Y row as raw text and parses it on each read, so unparsable input stays in
 * place while XValue and YValue fall back to 0. Validity depends on the holder: IsValid and
 * YValueIsValid ask it to accept each parsed value. The remove command hands this row to the
 * holder.
 */
using System.Globalization;
using ZenteVel.GUI;

namespace PelvaVio.UiCore
{
    /// <summary>
    /// One row of a sender table being edited: the X and Y texts the user types (numbers in the
    /// current culture), its 1-based position, and a command that asks the holder to remove it.
    /// </summary>
    public class DataPairView : ViewBase
    {
        private readonly IDataPairHolder _Holder;
        private readonly Command _CRemoveDataPair;
        private string _XInput;
        private string _YInput;
        private int _Position;

        public DataPairView(double XValue, double YValue, int Position, IDataPairHolder Holder)
            : this(Position, Holder)
        {
            // The numeric constructor formats with the current culture, which is the same culture
            // XValue and YValue use to parse the text back.
            _XInput = XValue.ToString(CultureInfo.CurrentCulture);
            _YInput = YValue.ToString(CultureInfo.CurrentCulture);
        }

        public DataPairView(int Position, IDataPairHolder Holder)
        {
            _Position = Position;
            _Holder = Holder;
            // The lambda captures this row, so the holder receives the exact instance to remove.
            _CRemoveDataPair = new Command(() => _Holder.RemoveRequest(this), true);
        }

        public Command CRemoveDataPair
        {
            get { return _CRemoveDataPair; }
        }

        public int Position
        {
            get { return _Position; }
            set
            {
                _Position = value;
                NotifyPropertyChanged("Position");
            }
        }

        public string XInput
        {
            get { return _XInput; }
            set
            {
                _XInput = value;
                NotifyPropertyChanged("XInput");
                // IsValid is raised with each text change because it is computed from the texts;
                // IsValidNumber and YValueIsValid get no notification here.
                NotifyPropertyChanged("IsValid");
            }
        }

        public string YInput
        {
            get { return _YInput; }
            set
            {
                _YInput = value;
                NotifyPropertyChanged("YInput");
                NotifyPropertyChanged("IsValid");
            }
        }

        /// <summary>0 while the text is not a number.</summary>
        public double XValue
        {
            get { return Parse(_XInput); }
        }

        /// <summary>0 while the text is not a number.</summary>
        public double YValue
        {
            get { return Parse(_YInput); }
        }

        public bool IsValidNumber
        {
            get { return IsNumber(_XInput) && IsNumber(_YInput); }
        }

        public bool YValueIsValid
        {
            // The holder is consulted only once the text parses, so it never sees the 0 fallback
            // of an unparsable entry.
            get { return IsNumber(_YInput) && _Holder.CheckYValue(this, YValue); }
        }

        public bool IsValid
        {
            // The checks short-circuit in order: X text, the holder's X check, then Y. For
            // example, an X text of "abc" returns false without calling the holder.
            get { return IsNumber(_XInput) && _Holder.CheckXValue(this, XValue) && YValueIsValid; }
        }

        private static bool IsNumber(string Text)
        {
            double value;
            return double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }

        private static double Parse(string Text)
        {
            double value;
            // The TryParse result is ignored; on failure value is left at 0, which becomes the
            // fallback.
            double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
            return value;
        }
    }
}
