namespace ZenteVel.ConfigSettings.Settings.Number
{
    /// <summary>
    /// One interval of allowed values: Min, Min + Increment, ... up to Max.
    /// </summary>
    public struct MmiEntry
    {
        public decimal Min;
        public decimal Max;
        public decimal Increment;
    }
}
