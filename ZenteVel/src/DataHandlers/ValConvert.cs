/*
 * Turns a Val into a double, int, byte array or string list by checking its ValueType and then
 * casting or converting its ValueObj. A ValueType that a method does not handle ends in an
 * exception rather than a default value.
 */
using System;
using System.Collections.Generic;
using ZenteVel.Utility;

namespace ZenteVel.DataHandlers
{
    /// <summary>
    /// Converts a Val object to native types.
    /// </summary>
    public static class ValConvert
    {
        public static Double ToDouble(this Val Val)
        {
            // A null Val throws NullReferenceException. ValueType decides the cast, so for
            // ValType.Double the ValueObj must really be a boxed double.
            if (Val.ValueType == ValType.Double)
                return (Double)Val.ValueObj;
            else if (Val.ValueType == ValType.ByteArray)
                return Numbers.BytesToUInt((byte[])Val.ValueObj);
            else if (Val.ValueType == ValType.Integer)
                return Convert.ToInt32(Val.ValueObj);

            throw new InvalidOperationException("Can't convert to a double.");
        }

        public static Int32 ToInt(Val Val)
        {
            if (Val.ValueType == ValType.Integer)
                return (int)Val.ValueObj;
            // A double rounds half away from zero before the conversion, so 2.5 gives 3 and -2.5
            // gives -3.
            if (Val.ValueType == ValType.ByteArray)
                return (int)Numbers.BytesToUInt((byte[])Val.ValueObj);
            else if (Val.ValueType == ValType.Double)
                return Convert.ToInt32(Math.Round((double)Val.ValueObj, 0, MidpointRounding.AwayFromZero));

            throw new InvalidOperationException("Can't convert to a integer.");
        }

        public static byte[] ToByteArray(this Val Val)
        {
            if (Val.ValueType == ValType.ByteArray)
                return (byte[])Val.ValueObj;
            // A double is rounded the same way as in ToInt, then cast to int before the bytes are
            // built, so 7.5 is stored as the bytes of 8.
            if (Val.ValueType == ValType.Double)
                return General.ConvertToByteArray((int)Math.Round((double)Val.ValueObj, 0, MidpointRounding.AwayFromZero));
            else if (Val.ValueType == ValType.Integer)
                return General.ConvertToByteArray((int)Val.ValueObj);

            throw new InvalidOperationException("Can't convert to a byte array.");
        }

        public static List<string> ToActions(Val Val)
        {
            // Unlike the other methods, a mismatch here throws InvalidCastException.
            if (Val.ValueType != ValType.Actions)
                throw new InvalidCastException("Val is not of type Action.");

            // The cast needs ValueObj to be a List<string>, and that same list is returned, not a
            // copy.
            return (List<string>)Val.ValueObj;
        }
    }
}
