/*
 * Wraps a set of integer permission codes as a Val of ValType.PermissionCodes with
 * order-independent equality. It supports matching against another PermissionCodesVal through
 * EqualToAny and NotEqualToAny.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZenteVel.Utility;

namespace ZenteVel.DataHandlers
{
    public class PermissionCodesVal : Val, IValListSearch
    {
        readonly ReadOnlyCollection<int> _Value;
        readonly bool _IsValid = true;

        public PermissionCodesVal(ICollection<int> PermissionCodes)
        {
            // Copies the codes into a new list before wrapping it read-only, so later changes to
            // the caller's collection are not seen. A null collection throws ArgumentNullException
            // from ToList.
            _Value = new ReadOnlyCollection<int>(PermissionCodes.ToList());
        }

        public override ValType ValueType
        {
            get { return ValType.PermissionCodes; }
        }

        public override object ValueObj
        {
            get { return _Value; }
        }
        public ReadOnlyCollection<int> Value
        {
            get { return _Value; }
        }

        public override bool IsValid
        {
            get { return _IsValid; }
        }
        public override bool Equals(object obj)
        {
            if (!(obj is PermissionCodesVal))
                return base.Equals(obj);
            return Equals(obj as PermissionCodesVal);
        }
        /// <summary>
        /// Starts from Val's type-tag hash, then folds in the XOR of the codes, which as ints hash
        /// to themselves. {1, 2} and {2, 1} both give 1 ^ 2 = 3, while a repeated pair such as {5,
        /// 5} cancels to 0.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = base.GetHashCode();
            // Combined without regard to order, as Equals compares the codes in any order.
            hashCode = hashCode * 152113 + _Value.Aggregate(0, (h, c) => h ^ c.GetHashCode());
            return hashCode * 152113 + ValueType.GetHashCode();
        }
        public bool Equals(PermissionCodesVal other)
        {
            if (other is null)
                return false;

            // Equal when both hold the same codes, in any order, so the operand order does not
            // matter.
            return ListSearch.IsEqual(_Value, other.Value);
        }

        /// <summary>
        /// Any argument that is not a PermissionCodesVal, null included, gives false, which makes
        /// NotEqualToAny true for it.
        /// </summary>
        public bool EqualToAny(Val desiredItems)
        {
            var other = desiredItems as PermissionCodesVal;

            if (other is null)
                return false;

            return ListSearch.ContainsAny(_Value, other.Value);
        }

        public bool NotEqualToAny(Val desiredItems)
        {
            return !EqualToAny(desiredItems);
        }
    }
}
