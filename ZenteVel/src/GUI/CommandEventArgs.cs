/*
 * Event data that carries one untyped parameter for a command event.
 */
using System;

namespace ZenteVel.GUI
{
    public class CommandEventArgs : EventArgs
    {
        public object Parameter { get; set; }
    }
}
