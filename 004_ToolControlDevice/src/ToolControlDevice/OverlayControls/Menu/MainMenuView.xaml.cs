/*
 * Code-behind for the main menu view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;
using GuiShared;
using ToolControlGUI;

namespace ToolControlDevice.OverlayControls.Menu
{
    public partial class MainMenuView : UserControl
    {
        public MainMenuView()
        {
            this.InitializeComponent();
        }
    }
}
