using System.Windows;

namespace PelvaVio
{
    /// <summary>
    /// The configurator's window; its DataContext is GuiMng.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
