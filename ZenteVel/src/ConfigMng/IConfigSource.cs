namespace ZenteVel.ConfigMng
{
    /// <summary>
    /// A device configuration source.
    /// </summary>
    public interface IConfigSource
    {
    }
}
