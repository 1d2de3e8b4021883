/*
 * Code-behind for the screen manager overlay user control; it only loads the layout defined in its
 * XAML.
 */
using Common;
using GuiShared.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Interaction logic for ScreenManagerOverlayView.xaml
    /// </summary>
    public partial class ScreenManagerOverlayView : UserControl
    {
        public ScreenManagerOverlayView()
        {
            InitializeComponent();
        }
    }
}
