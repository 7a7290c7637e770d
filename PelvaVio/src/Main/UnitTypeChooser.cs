using System.Globalization;
using ZenteVel.Units;

namespace PelvaVio.Main
{
    /// <summary>
    /// The unit system values are shown in.
    /// </summary>
    public static class UnitTypeChooser
    {
        /// <summary>
        /// Nothing lets the user choose yet, so this is the unit system of the current region.
        /// </summary>
        public static UnitSystem GetUnitSystem()
        {
            return RegionInfo.CurrentRegion.IsMetric ? UnitSystem.Metric : UnitSystem.US;
        }
    }
}
