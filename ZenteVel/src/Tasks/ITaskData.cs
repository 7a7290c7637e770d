using ZenteVel.Memory;

namespace ZenteVel.Tasks
{
    /// <summary>
    /// A task whose memory image or settings the next task of its group reads.
    /// </summary>
    public interface ITaskData
    {
        bool IsDsAvailable();

        Mem GetOutputDs();

        bool IsSettingsAvailable();

        ZenteVel.Setting.Settings GetSettings();
    }
}
