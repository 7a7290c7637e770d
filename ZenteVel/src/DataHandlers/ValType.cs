namespace ZenteVel.DataHandlers
{
    /// <summary>
    /// The kind of data a Val holds.
    /// </summary>
    public enum ValType
    {
        String,
        Integer,
        Double,
        Bool,
        ByteArray,
        Actions,
        CultureEnum,
        CultureString,
        DateTime,
        Geolocation,
        J1939Dtc,
        Key,
        ModifyList,
        PermissionCodes,
        PhysicalQuantity,
        Unit,
        UnitType,
        Visibility
    }
}
