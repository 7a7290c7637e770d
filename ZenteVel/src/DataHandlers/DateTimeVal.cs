/*
 * Wraps a DateTime as a Val reporting ValType.DateTime; with no Equals override, two instances
 * holding the same moment are unequal unless they are the same object.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class DateTimeVal : Val
    {
        readonly DateTime _dateTime;

        public DateTimeVal(DateTime dateTime)
        {
            _dateTime = dateTime;
        }

        public override ValType ValueType
        {
            get { return ValType.DateTime; }
        }

        public override object ValueObj
        {
            get { return _dateTime; }
        }
        public DateTime Value
        {
            get { return _dateTime; }
        }
    }
}
