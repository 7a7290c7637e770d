namespace ZenteVel.GUI
{
    /// <summary>
    /// Host that shows a view model as a prompt over the window.
    /// </summary>
    public interface IUiPrompt
    {
        void ShowPrompt(object ViewModel);

        void ClosePrompt();
    }
}
