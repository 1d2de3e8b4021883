/*
 * Code-behind whose constructor only loads the XAML layout; behaviour lives in the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Tools {
    /// <summary>
    /// Interaction logic for ToolOverlayViewLowRes.xaml
    /// </summary>
    public partial class ToolOverlayViewLowRes : UserControl {
        public ToolOverlayViewLowRes() {
            InitializeComponent();
        }
    }
}
