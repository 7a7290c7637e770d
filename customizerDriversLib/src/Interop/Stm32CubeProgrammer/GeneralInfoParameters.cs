namespace customizerDriversLib.Interop.Stm32CubeProgrammer
{
    /// <summary>
    /// Handed back by a successful Connect; nothing reads the device's general information, so it
    /// holds none.
    /// </summary>
    public class GeneralInfoParameters
    {
    }
}
