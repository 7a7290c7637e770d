namespace ZenteVel.GUI.TaskProgress
{
    /// <summary>
    /// A prompt a task asks the progress display to show while it runs.
    /// </summary>
    public interface IProgressUserPromptGui
    {
    }
}
