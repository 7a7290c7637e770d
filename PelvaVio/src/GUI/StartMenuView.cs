using PelvaVio.GUI.Manager;
using PelvaVio.GUI.ViewModels.Common;
using PelvaVio.GUI.ViewModels.FileManagement;
using PelvaVio.Main;
using ZenteVel.Culture;
using ZenteVel.GUI;

namespace PelvaVio.GUI
{
    /// <summary>
    /// The Start tab: new settings for a configuration the user picks, open a settings file,
    /// quick programming, and the image editor.
    /// </summary>
    public class StartMenuView : ViewBase
    {
        public StartMenuView()
        {
            CNew = new Command(CmdNew);
            COpen = new Command(CmdOpen);
            CProgram = new Command(CmdProgram);
            CEditImage = new Command(CmdEditImage);
        }

        public Command CNew { get; }

        public Command COpen { get; }

        public Command CProgram { get; }

        public Command CEditImage { get; }

        /// <summary>
        /// The configuration picker, as a popup; a row's own command opens the settings.
        /// </summary>
        private void CmdNew()
        {
            GuiMng.Get.AddPopup(new NewConfigPicker(ConfigPicked));
        }

        private void ConfigPicked(string ConfigKey, bool Accepted)
        {
            if (Accepted)
            {
                GuiMng.Get.RemovePopup();
                EntityView.Open(ConfigKey, null, null);
            }
        }

        private void CmdOpen()
        {
            ICultureSource culture = CultureMng.Get().Factory().GetCulture();
            string filter = $"{culture.GetUserName("com.ralsanix.rapidcore.shell.gui.FileFilterImageName")}|*.image|{culture.GetUserName("com.ralsanix.rapidcore.shell.gui.FileFilterAllName")}|*.*";
            string path = new OpenFileDialog("image", filter).Open();

            if (path != null)
            {
                ConfiguratorTasks.OpenAndDisplay(path);
            }
        }

        private void CmdProgram()
        {
            GuiMng.Get.AttachView(new QuickProgram(null).Open());
        }

        private void CmdEditImage()
        {
            new EditImageFileView(null).Open();
        }
    }
}
