using System;
using System.Linq;

namespace ZenteVel.DataHandlers
{
    /// <summary>
    /// Contains a J1939/73-compliant Diagnostic Trouble Code (DTC) as specified by SAE.<br/>
    /// The SPN, FMI, and OC fields are contained within the value, and can be read through  the Spn, Fmi, and Oc properties.<br/>
    /// The IsValid, ToString, and other standard methods and properties of Val are also available.
    /// </summary>
    public class J1939DtcVal : Val
    {
        /// <summary>
        /// No Equals override, so two DTCs with the same fields are equal only if they are the same
        /// object.
        /// </summary>
        int _spn;
        int _fmi;
        int _oc;
        /// <summary>
        /// Only the byte-array constructor clears this. The field constructor either throws or
        /// gives a valid value.
        /// </summary>
        bool _isValid = true;

        /// <summary>
        /// Constructs a new J1939DtcVal containing the given parameters.
        /// </summary>
        /// <param name="spn">The parsed Suspect Parameter Number.</param>
        /// <param name="fmi">The parsed Failure Mode Indicator.</param>
        /// <param name="oc">The parsed Occurrence Count.</param>
        public J1939DtcVal(int spn, int fmi, int oc)
        {
            if (spn < 0)
                throw new ArgumentOutOfRangeException("spn", "Cannot be negative.");
            if (fmi < 0)
                throw new ArgumentOutOfRangeException("fmi", "Cannot be negative.");
            if (oc < 0)
                throw new ArgumentOutOfRangeException("oc", "Cannot be negative.");

            _spn = spn;
            _fmi = fmi;
            _oc = oc;
        }

        /// <summary>
        /// Constructs a new J1939DtcVal from the four bytes of a raw DTC.
        /// Any other length gives an invalid value.
        /// </summary>
        /// <param name="rawDtcData">The four raw DTC bytes.</param>
        public J1939DtcVal(byte[] rawDtcData)
        {
            // A null array throws NullReferenceException here. For any other length Spn, Fmi and
            // Oc stay 0.
            if (rawDtcData.Length == 4)
                ConversionMethod4(rawDtcData);
            else
                _isValid = false;
        }

        /// <summary>
        /// Gets the type of value contained within this DataHandler
        /// </summary>
        public override ValType ValueType
        {
            get { return ValType.J1939Dtc; }
        }

        /// <summary>
        /// Gets whether this DataHandler is valid or not.
        /// </summary>
        public override bool IsValid
        {
            get { return _isValid; }
        }

        /// <summary>
        /// Gets a reference to this, the value is contained within the type.
        /// </summary>
        public override object ValueObj
        {
            get { return this; }
        }

        /// <summary>
        /// Gets the Suspect Parameter Number of this DTC.
        /// </summary>
        public int Spn
        {
            get { return _spn; }
        }
        /// <summary>
        /// Gets the Failure Mode Indicator of this DTC.
        /// </summary>
        public int Fmi
        {
            get { return _fmi; }
        }
        /// <summary>
        /// Gets the Occurrence Count of this DTC.
        /// </summary>
        public int Oc
        {
            get { return _oc; }
        }

        private void ConversionMethod4(byte[] data)
        {
            // SPN is 19 bits: byte 0 gives bits 0-7, byte 1 bits 8-15, and the top three bits of
            // byte 2 move to bits 16-18. E.g. {0x34,0x12,0xA5,0x83} gives SPN 0x51234 (332340).
            _spn = data[0] + (data[1] << 8) + ((data[2] & 0xE0) << 11);
            // The low five bits of byte 2, so 0xA5 gives FMI 5.
            _fmi = data[2] & 0x1F;
            // Bit 7 of byte 3 is dropped, so 0x83 gives OC 3.
            _oc = data[3] & 0x7F;
        }
    }
}
