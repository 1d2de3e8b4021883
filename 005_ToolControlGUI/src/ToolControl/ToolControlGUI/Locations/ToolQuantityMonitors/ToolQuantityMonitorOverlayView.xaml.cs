/*
 * Code-behind for the quantity monitor overlay view; it only loads the XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    /// <summary>
    /// Interaction logic for ToolQuantityMonitorOverlayView.xaml
    /// </summary>
    public partial class ToolQuantityMonitorOverlayView : UserControl
    {
        public ToolQuantityMonitorOverlayView()
        {
            InitializeComponent();
        }
    }
}
