/*
 * Code-behind of the diagnostics overlay view; it only loads the content defined in XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Diagnostics
{
    /// <summary>
    /// Interaction logic for DiagnosticsOverlayView.xaml
    /// </summary>
    public partial class DiagnosticsOverlayView : UserControl
    {
        public DiagnosticsOverlayView()
        {
            InitializeComponent();
        }
    }
}
