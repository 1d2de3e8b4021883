/*
 * Code-behind for the quantity monitor editor view; it only runs InitializeComponent.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public partial class ToolQuantityMonitorEditorView : UserControl
    {
        public ToolQuantityMonitorEditorView()
        {
            InitializeComponent();
        }
    }
}
