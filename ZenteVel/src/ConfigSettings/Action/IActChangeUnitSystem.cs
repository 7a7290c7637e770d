using ZenteVel.Units;

namespace ZenteVel.ConfigSettings.Action
{
    /// <summary>
    /// An item whose units follow the unit system; true when anything changed.
    /// </summary>
    public interface IActChangeUnitSystem
    {
        bool ChangeInternalUnitSystem(UnitSystem System, bool DoConvert);
        bool ChangeUserUnitSystem(UnitSystem System, bool DoConvert);
    }
}
