/*
 * Hands out ids 1, 2, 3 in turn from a plain counter.
 */
namespace customizerDriversLib.Entry.Devices.Common
{
    public class DeviceIdGenerator : IUniqueIdGenerator<int>
    {
        public int GenerateUniqueId()
        {
            return _nextId++;
        }

        private int _nextId = 1;
    }
}
