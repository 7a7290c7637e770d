/*
 * Header read command with the source byte fixed to 1.
 */
namespace customizerDriversLib.Entry.Commands
{
    public class ReadNormalBootloaderCmd : ReadHeaderCmd
    {
        public ReadNormalBootloaderCmd() : base(source: 1) { }
    }
}
