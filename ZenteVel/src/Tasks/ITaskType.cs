namespace ZenteVel.Tasks
{
    /// <summary>
    /// In writes to the device, Out reads from it.
    /// </summary>
    public enum ITaskType
    {
        In,
        Out,
        Reset
    }
}
