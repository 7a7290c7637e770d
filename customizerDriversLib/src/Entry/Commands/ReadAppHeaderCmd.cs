/*
 * Header read command with the source fixed to 0.
 */
namespace customizerDriversLib.Entry.Commands
{
    public class ReadAppHeaderCmd : ReadHeaderCmd
    {
        public ReadAppHeaderCmd() : base(source: 0) { }
    }
}
