using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.Sender.YvalSpec
{
    /// <summary>
    /// The output specs of each unit type; the first spec of a type is its default.
    /// </summary>
    public class SenderYValSpecs
    {
        private readonly Dictionary<string, List<RoYValSpec>> _Specs;

        public SenderYValSpecs(Dictionary<string, List<RoYValSpec>> Specs)
        {
            _Specs = Specs;
        }

        /// <summary>
        /// The spec of that unit, or else the type's default, whose unit then differs and the
        /// caller converts; null for an unknown type.
        /// </summary>
        public RoYValSpec GetYValueSpec(string UnitType, string Unit)
        {
            List<RoYValSpec> specs;
            if (UnitType == null || !_Specs.TryGetValue(UnitType, out specs) || specs.Count == 0)
            {
                return null;
            }
            return specs.FirstOrDefault(s => s.Unit == Unit) ?? specs[0];
        }
    }
}
