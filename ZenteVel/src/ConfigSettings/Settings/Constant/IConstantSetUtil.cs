namespace ZenteVel.ConfigSettings.Settings.Constant
{
    /// <summary>
    /// The source of a constant setting: the bytes it always stores.
    /// </summary>
    public interface IConstantSetUtil : ISettingSourceCommon
    {
        byte[] GetDataToStore();
    }
}
