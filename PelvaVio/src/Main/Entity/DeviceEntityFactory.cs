using customizerDriversLib.Dfu;
using customizerDriversLib.Interop.Stm32CubeProgrammer;
using RapidCoreDriver.Device_Factory;

namespace PelvaVio.Main.Entity
{
    /// <summary>
    /// The driver's device factory as the program holds it, with the number of units in DFU mode
    /// that the firmware programmer lists (the DFU connection ZenteVel's RawProgrammer programs through).
    /// </summary>
    public class DeviceEntityFactory : DeviceFactory
    {
        private readonly StCubeProgHi _Programmer = new StCubeProgHi(new StCubeProg());

        public DeviceEntityFactory(IDeviceHasUpdate Subscriber)
            : base(Subscriber)
        {
        }

        public int GetNumOfDevicesInDfuMode()
        {
            return _Programmer.Count();
        }
    }
}
