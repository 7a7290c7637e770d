using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;

namespace PelvaVio.UiCore.Evaluation
{
    /// <summary>
    /// Evaluates trigger groups against the items of a host:
    /// &lt;TriggerGroup&gt;&lt;Trigger Key="Mode" Property="SettingsListCollectionValue" Op="EqualToAny" Value="Fan,Auto" Result="..."/&gt;&lt;/TriggerGroup&gt;
    /// A trigger is met when the Property of the item Key, compared by Op with Value, holds. Op is
    /// Equal (the default), NotEqual, Less, Greater, EqualToAny or NotEqualToAny (Value is then a
    /// comma list). Numbers compare as numbers, lists by their keys, other values by their text.
    /// </summary>
    public static class TriggerGroups
    {
        /// <summary>
        /// The Result texts of the group's met triggers, in document order; empty for a null group.
        /// </summary>
        public static List<string> ProcessTriggerGroup(IFindControl Host, XElement TriggerGroup)
        {
            var results = new List<string>();
            if (TriggerGroup == null)
            {
                return results;
            }
            foreach (XElement trigger in TriggerGroup.Elements("Trigger"))
            {
                if (IsMet(Host, ConfigSource.GetAttribute(trigger, "Key"), trigger))
                {
                    results.Add(ConfigSource.GetAttribute(trigger, "Result"));
                }
            }
            return results;
        }

        /// <summary>
        /// Whether the condition in the Property, Op and Value attributes of the element holds for
        /// the item Key. An unknown item or property, or an item without that value, never holds.
        /// </summary>
        internal static bool IsMet(IFindControl Host, string Key, XElement Condition)
        {
            PropertyId property;
            IGetVal item = Key == null ? null : Host.FindControl(Key) as IGetVal;
            if (item == null || !TryGetProperty(ConfigSource.GetAttribute(Condition, "Property"), out property))
            {
                return false;
            }
            Val actual = item.GetVal(property);
            return actual != null && Test(actual, ConfigSource.GetAttribute(Condition, "Op") ?? "Equal", ConfigSource.GetAttribute(Condition, "Value") ?? "");
        }

        /// <summary>
        /// Reads a property name; "Value" and "Visibility" name the standard ones.
        /// </summary>
        internal static bool TryGetProperty(string Name, out PropertyId Property)
        {
            return Enum.TryParse(Name, out Property) || Enum.TryParse("Standard_" + Name, out Property);
        }

        private static bool Test(Val Actual, string Op, string Text)
        {
            IValListSearch list = Actual as IValListSearch;
            switch (Op)
            {
                case "Equal":
                    return list != null ? Actual == new KeyVal(Text.Split(',').ToList()) : Compare(Actual, Text) == 0;
                case "NotEqual":
                    return !Test(Actual, "Equal", Text);
                case "Less":
                    return Compare(Actual, Text) < 0;
                case "Greater":
                    return Compare(Actual, Text) > 0;
                case "EqualToAny":
                    return list != null ? list.EqualToAny(new KeyVal(Text.Split(',').ToList())) : Text.Split(',').Any(t => Compare(Actual, t) == 0);
                case "NotEqualToAny":
                    return !Test(Actual, "EqualToAny", Text);
                default:
                    throw new ArgumentException("Unknown trigger operator " + Op + ".", "Op");
            }
        }

        private static int Compare(Val Actual, string Text)
        {
            Val expected = Eval.ParseAttribute(Text);
            if (IsNumber(Actual) && IsNumber(expected))
            {
                return Actual.ToDouble().CompareTo(expected.ToDouble());
            }
            return string.Compare(Actual.ToString(), Text, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNumber(Val Value)
        {
            return Value.ValueType == ValType.Integer || Value.ValueType == ValType.Double;
        }
    }
}
