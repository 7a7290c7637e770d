using System;

namespace ZenteVel.Notification
{
    /// <summary>
    /// A view with a status message that can ask its host to close it.
    /// </summary>
    public interface IGuiView
    {
        event EventHandler Activated;

        event EventHandler Closed;

        event EventHandler RequestClose;

        object StatusMsg { get; set; }
    }
}
