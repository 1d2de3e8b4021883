/*
 * Code-behind of a WPF user control; the constructor only loads the layout defined in the matching
 * XAML.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware
{
    /// <summary>
    /// Interaction logic for HardwareInitializerOverlayView.xaml
    /// </summary>
    public partial class HardwareInitializerOverlayView : UserControl
    {
        public HardwareInitializerOverlayView()
        {
            InitializeComponent();
        }
    }
}
