using System;

namespace ZenteVel.ConfigSettings
{
    public static class ReadWrite
    {
        /// <summary>
        /// Parses an RWType name, ignoring case; unknown text gives None.
        /// </summary>
        public static RWType StringToRwType(string Text)
        {
            RWType type;
            if (Enum.TryParse(Text?.Trim(), true, out type) && Enum.IsDefined(typeof(RWType), type))
            {
                return type;
            }
            return RWType.None;
        }
    }
}
