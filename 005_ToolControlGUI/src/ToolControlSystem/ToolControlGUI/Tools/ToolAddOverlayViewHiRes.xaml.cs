using System.Windows.Controls;

namespace ToolControlGUI.Tools {
    /// <summary>
    /// Interaction logic for ToolAddOverlayViewHiRes.xaml
    /// </summary>
    public partial class ToolAddOverlayViewHiRes : UserControl {
        /// <summary>
        /// InitializeComponent loads the XAML-defined layout for this overlay.
        /// </summary>
        public ToolAddOverlayViewHiRes() {
            InitializeComponent();
        }
    }
}
