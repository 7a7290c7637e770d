namespace ZenteVel.ConfigSettings
{
    /// <summary>
    /// How saved settings are applied. With CompatVersion a stored unit must equal the internal
    /// unit; without it the value is converted.
    /// </summary>
    public class UpdateMode
    {
        public UpdateMode(bool CompatVersion)
        {
            this.CompatVersion = CompatVersion;
        }

        public bool CompatVersion { get; }
    }
}
