namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    /// <summary>
    /// The group an item asks to remove it.
    /// </summary>
    public interface ISetRepeatParent
    {
        void Remove(SettingRepeatGroupItem Item);
    }
}
