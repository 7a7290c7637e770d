/*
 * Holds a byte array as a Val of type ByteArray, with a flag that overrides IsValid; the
 * one-argument constructor marks it valid. The array is kept as given, so Value and ValueObj share
 * it with the caller.
 */
namespace ZenteVel.DataHandlers
{
    public class ByteArrayVal : Val
    {
        readonly byte[] _value;
        readonly bool _isValid;

        public ByteArrayVal(byte[] value)
            : this(value, true)
        {
        }

        public ByteArrayVal(byte[] value, bool isValid)
        {
            _value = value;
            _isValid = isValid;
        }

        public override ValType ValueType
        {
            get { return ValType.ByteArray; }
        }

        public override object ValueObj
        {
            get { return _value; }
        }
        public byte[] Value
        {
            get { return _value; }
        }

        public override bool IsValid
        {
            get { return _isValid; }
        }
    }
}
