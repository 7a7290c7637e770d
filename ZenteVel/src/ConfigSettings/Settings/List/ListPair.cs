namespace ZenteVel.ConfigSettings.Settings.List
{
    /// <summary>
    /// One entry of a selection list: its key and the bytes it stands for on the device.
    /// </summary>
    public class ListPair
    {
        public ListPair(string Key, byte[] Value, bool IsExclusive, bool IsLoneSelection)
        {
            this.Key = Key;
            this.Value = Value;
            this.IsExclusive = IsExclusive;
            this.IsLoneSelection = IsLoneSelection;
        }

        public string Key { get; }
        public byte[] Value { get; }
        public bool IsExclusive { get; }
        public bool IsLoneSelection { get; }
    }
}
