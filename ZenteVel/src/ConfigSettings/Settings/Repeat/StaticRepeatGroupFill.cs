/*
 * Fills every byte of a repeat group's image with one byte. A slot counts as empty when all its
 * bytes equal that byte, whatever its index; a zero-length slot also counts as empty.
 */
using System.Linq;

namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    /// <summary>
    /// Unused slots hold one fixed byte.
    /// </summary>
    public class StaticRepeatGroupFill : IRepeatGrpFill
    {
        private readonly byte _Fill;

        public StaticRepeatGroupFill(byte Fill)
        {
            _Fill = Fill;
        }

        public void Fill(byte[] Image)
        {
            for (int i = 0; i < Image.Length; i++)
            {
                Image[i] = _Fill;
            }
        }

        public bool Check(int Index, byte[] Slot)
        {
            return Slot.All(b => b == _Fill);
        }
    }
}
