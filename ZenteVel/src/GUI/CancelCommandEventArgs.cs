/*
 * Command event data that also lets a handler set Cancel to veto the command.
 */
namespace ZenteVel.GUI
{
    public class CancelCommandEventArgs : CommandEventArgs
    {
        public bool Cancel { get; set; }
    }
}
