/*
 * Writes a repeat group's image with the default item of each slot's position, and treats a slot
 * as empty when it matches that default. An optional fallback fill runs first and is also asked
 * when a slot differs from the default.
 */
using System;
using System.Linq;
using ZenteVel.ConfigMng;
using ZenteVel.Memory;

namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    /// <summary>
    /// Unused slots hold the image of an item with default values; a slot that matches it, or
    /// the fallback fill, is empty.
    /// </summary>
    public class DefaultsRepeatGroupFill : IRepeatGrpFill
    {
        private readonly IRepeatGrpUtil _Util;
        private readonly IFindControl _Parent;
        private readonly IRepeatGrpFill _Fallback;

        public DefaultsRepeatGroupFill(IRepeatGrpUtil Util, IFindControl Parent)
            : this(Util, Parent, null)
        {
        }

        public DefaultsRepeatGroupFill(IRepeatGrpUtil Util, IFindControl Parent, IRepeatGrpFill Fallback)
        {
            _Util = Util;
            _Parent = Parent;
            _Fallback = Fallback;
        }

        public void Fill(byte[] Image)
        {
            // The fallback writes first, so only bytes beyond the last whole slot keep its fill;
            // whole slots are overwritten with defaults.
            _Fallback?.Fill(Image);
            int size = _Util.ItemDataSize();
            for (int offset = 0; offset + size <= Image.Length; offset += size)
            {
                // Positions are one-based: offset 0 is position 1, and offset size is position 2.
                byte[] slot = GetDefaultImage(offset / size + 1);
                Array.Copy(slot, 0, Image, offset, Math.Min(slot.Length, size));
            }
        }

        public bool Check(int Index, byte[] Slot)
        {
            // Index is a one-based byte index: with a size of 4, index 1 gives position 1 and
            // index 5 gives position 2.
            int position = (Index - 1) / _Util.ItemDataSize() + 1;
            byte[] defaultImage = GetDefaultImage(position);
            // Only the common prefix of the slot and the default image is compared.
            bool isDefault = Slot.Take(defaultImage.Length).SequenceEqual(defaultImage.Take(Slot.Length));
            return isDefault || (_Fallback != null && _Fallback.Check(Index, Slot));
        }

        private byte[] GetDefaultImage(int Position)
        {
            Mem image = _Util.CreateHost(_Parent, Position).GetInfoForWrite(null);
            image.Format(false);
            return image.ConvertToByteArray();
        }
    }
}
