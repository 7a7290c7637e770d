/*
 * Tells the prompt a task hands in whether to be shown or closed.
 */
namespace ZenteVel.Tasks
{
    public enum TaskHmiMode
    {
        Show,
        Close
    }
}
