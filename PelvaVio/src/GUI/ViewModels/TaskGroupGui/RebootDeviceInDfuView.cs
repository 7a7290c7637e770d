using ZenteVel.GUI;
using ZenteVel.GUI.TaskProgress;

namespace PelvaVio.GUI.ViewModels.TaskGroupGui
{
    /// <summary>
    /// The prompt shown while firmware programming waits for the user to restart the device in
    /// firmware-update (DFU) mode; its template holds the text.
    /// </summary>
    public class RebootDeviceInDfuView : ViewBase, IProgressUserPromptGui
    {
    }
}
