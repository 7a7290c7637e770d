using ZenteVel.ConfigMng;
using ZenteVel.GUI;

namespace PelvaVio.UiCore.ConfigMng
{
    /// <summary>
    /// Makes hosts: one for a configuration key, or one over a given source (a repeat group's
    /// sub-configuration, whose keys the host looks up in the parent when it lacks them).
    /// </summary>
    public static class ConfigUiHostFactory
    {
        /// <summary>
        /// A host without a culture for the configuration of the key, or null when there is none.
        /// </summary>
        public static ConfigUiHost Create(string ConfigKey)
        {
            ConfigSource source = ConfigSource.GetConfig(ConfigKey);
            return source == null ? null : new ConfigUiHost(source, null, null, -1);
        }

        public static ICfgUiHostCons Create(ConfigSource Source, UiCulture Ui, IFindControl Parent, int HostInstance)
        {
            return new ConfigUiHost(Source, Ui, Parent, HostInstance);
        }
    }
}
