/*
 * Forwards unit-system changes to the settings whose keys the source lists, finding each key
 * through the host's control finder. Both change methods walk that list afresh on every call and
 * return true when any setting reported a change.
 */
using System.Collections.Generic;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Settings;

namespace ZenteVel.Units
{
    /// <summary>
    /// Passes a unit-system change on to the settings its source lists.
    /// </summary>
    public class UnitCoordinator : ConfigUiItem, ISettingInit, IActChangeUnitSystem
    {
        public bool ChangeInternalUnitSystem(UnitSystem System, bool DoConvert)
        {
            bool changed = false;
            foreach (IActChangeUnitSystem setting in GetSettings())
            {
                // Uses |= rather than ||, so every setting is changed even after an earlier one
                // has returned true.
                changed |= setting.ChangeInternalUnitSystem(System, DoConvert);
            }
            return changed;
        }

        public bool ChangeUserUnitSystem(UnitSystem System, bool DoConvert)
        {
            bool changed = false;
            foreach (IActChangeUnitSystem setting in GetSettings())
            {
                changed |= setting.ChangeUserUnitSystem(System, DoConvert);
            }
            return changed;
        }

        private IEnumerable<IActChangeUnitSystem> GetSettings()
        {
            IFindControl finder = _Host.GetIFindControl();
            // _SetSrc must implement IUnitCoordinatorUtil, or this cast throws
            // InvalidCastException.
            foreach (string key in ((IUnitCoordinatorUtil)_SetSrc).GetSettingKeys())
            {
                // Keys with no control, or with a control that cannot change its unit system, are
                // skipped without error.
                if (finder.FindControl(key) is IActChangeUnitSystem setting)
                {
                    yield return setting;
                }
            }
        }
    }
}
