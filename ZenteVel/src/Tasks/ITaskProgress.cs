/*
 * Lets a task report its own progress; TaskGroup reads it only when HasProgress is true.
 */
namespace ZenteVel.Tasks
{
    public interface ITaskProgress
    {
        bool HasProgress();

        /// <summary>
        /// 0 to 100.
        /// </summary>
        int GetProgress();
    }
}
