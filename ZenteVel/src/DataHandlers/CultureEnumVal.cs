/*
 * Wraps a selected culture enum value as a Val reporting ValType.CultureEnum, with the enum type
 * name and member list passed in. There is no Equals override, so comparison falls back to Val's
 * reference equality.
 */
using System;
using System.Collections.Generic;

namespace ZenteVel.DataHandlers
{
    public class CultureEnumVal : Val
    {
        readonly string _Value;
        readonly string _EnumType;
        readonly List<string> _EnumMembers;

        public CultureEnumVal(string value, string enumType, List<string> members)
        {
            _Value = value;
            _EnumType = enumType;
            _EnumMembers = members;
        }

        public override ValType ValueType
        {
            get { return ValType.CultureEnum; }
        }

        public override object ValueObj
        {
            get { return _Value; }
        }
        public string Value
        {
            get { return _Value; }
        }
        public string EnumType
        {
            get { return _EnumType; }
        }
        /// <summary>
        /// Returns the constructor's list itself, so edits through either reference are shared.
        /// </summary>
        public List<string> AllMembers
        {
            get { return _EnumMembers; }
        }
    }
}
