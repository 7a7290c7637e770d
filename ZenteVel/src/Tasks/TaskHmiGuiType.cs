namespace ZenteVel.Tasks
{
    /// <summary>
    /// Custom: the task hands in its own prompt.
    /// </summary>
    public enum TaskHmiGuiType
    {
        Custom
    }
}
