/*
 * Why a task raised Update; TaskGroup acts on Finished only and ignores ProgressUpdate.
 */
namespace ZenteVel.Tasks
{
    public enum TaskUpdateType
    {
        ProgressUpdate,
        Finished
    }
}
