namespace ZenteVel.ConfigSettings.Settings.List
{
    /// <summary>
    /// Whether one pair or several may be selected.
    /// </summary>
    public enum SelectionListType
    {
        Exclusive,
        Multiple
    }
}
