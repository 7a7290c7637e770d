namespace ZenteVel.ConfigSettings.Evaluation
{
    /// <summary>
    /// The properties of an item that the condition engine reads and sets.
    /// </summary>
    public enum PropertyId
    {
        Standard_Visibility,
        Standard_Value,
        Command_Standard_Notify,
        Enabled,
        VisibilityDefaultValueCachecValue,
        VisibilityCheckboxCheckedCacheValue,
        DefaultValueDisabled,
        LinkedValue,
        SettingListInternalVisibility,
        SettingListDefaultState,
        SettingsListCollectionValue,
        SettingListDisabledSettingState,
        InternalCheckDisabled,
        SettingsListModify,
        AdvModeIsActive,
        PermissionCodes,
        ThemeId
    }
}
