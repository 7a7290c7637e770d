namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    /// <summary>
    /// Fills the unused slots of a repeat group's image and recognises them when read.
    /// </summary>
    public interface IRepeatGrpFill
    {
        void Fill(byte[] Image);
        /// <summary>True when the slot at byte Index (one-based) is empty.</summary>
        bool Check(int Index, byte[] Slot);
    }
}
