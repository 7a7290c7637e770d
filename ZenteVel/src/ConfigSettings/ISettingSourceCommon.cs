using ZenteVel.DataHandlers;

namespace ZenteVel.ConfigSettings
{
    /// <summary>
    /// What every configuration item reads from its source: data handler, storability,
    /// visibility and read/write type under the current display index.
    /// </summary>
    public interface ISettingSourceCommon
    {
        void UpdateDisplayIndex(string Index);
        IDataHandler GetDataHandler();
        bool GetCanStore();
        bool GetVisibility();
        RWType GetRwType();
    }
}
