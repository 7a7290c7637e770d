/*
 * Header read command with the source byte fixed to 2.
 */
namespace customizerDriversLib.Entry.Commands
{
    public class ReadRecoveryBootloaderCmd : ReadHeaderCmd
    {
        public ReadRecoveryBootloaderCmd() : base(source: 2) { }
    }
}
