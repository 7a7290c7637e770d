using System;

namespace ZenteVel.ConfigSettings.Settings.Number
{
    /// <summary>
    /// Numbers the allowed values of a list of intervals as ticks 0, 1, 2, ... in order. An
    /// interval starting on the last value of the one before shares that tick.
    /// </summary>
    public static class IntervalTicks
    {
        /// <summary>
        /// True only when the value lies exactly on a tick. Tick is the tick at or below the
        /// value, -1 below the first.
        /// </summary>
        public static bool GetTickFromValue(decimal Value, ref MmiEntry[] Entries, out int Tick)
        {
            Tick = -1;
            int first = 0;
            decimal? last = null;
            foreach (MmiEntry entry in Entries ?? new MmiEntry[0])
            {
                if (Value < entry.Min)
                {
                    return false;
                }
                int count = Count(entry);
                first -= (last == entry.Min) ? 1 : 0;
                int step = (int)Math.Min(Math.Floor((Value - entry.Min) / entry.Increment), count - 1);
                Tick = first + step;
                last = entry.Min + (count - 1) * entry.Increment;
                if (Value <= last)
                {
                    return Value == entry.Min + step * entry.Increment;
                }
                first += count;
            }
            return false;
        }

        /// <summary>The value of a tick; ticks outside the range give the first or last value.</summary>
        public static decimal GetValueFromTick(int Tick, ref MmiEntry[] Entries)
        {
            Tick = Math.Max(0, Math.Min(Tick, GetNumberOfMmiTicks(ref Entries) - 1));
            int first = 0;
            decimal? last = null;
            decimal value = 0;
            foreach (MmiEntry entry in Entries ?? new MmiEntry[0])
            {
                int count = Count(entry);
                first -= (last == entry.Min) ? 1 : 0;
                value = entry.Min + Math.Min(Tick - first, count - 1) * entry.Increment;
                if (Tick < first + count)
                {
                    break;
                }
                last = entry.Min + (count - 1) * entry.Increment;
                first += count;
            }
            return value;
        }

        public static int GetNumberOfMmiTicks(ref MmiEntry[] Entries)
        {
            int total = 0;
            decimal? last = null;
            foreach (MmiEntry entry in Entries ?? new MmiEntry[0])
            {
                int count = Count(entry);
                total += count - ((last == entry.Min) ? 1 : 0);
                last = entry.Min + (count - 1) * entry.Increment;
            }
            return total;
        }

        private static int Count(MmiEntry Entry)
        {
            return (int)Math.Floor((Entry.Max - Entry.Min) / Entry.Increment) + 1;
        }
    }
}
