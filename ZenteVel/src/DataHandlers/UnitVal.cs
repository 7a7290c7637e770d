/*
 * Wraps a unit name string as a Val of ValType.Unit with no checks on the text. Without an Equals
 * override, instances compare by reference through Val.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class UnitVal : Val
    {
        readonly string _unit;

        public UnitVal(string unit)
        {
            _unit = unit;
        }

        public override ValType ValueType
        {
            get { return ValType.Unit; }
        }

        public override object ValueObj
        {
            get { return _unit; }
        }
        public string Value
        {
            get { return _unit; }
        }
    }
}
