/*
 * Code-behind for the locker hub door-won't-close troubleshooting view; the constructor only loads
 * its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Diagnostics
{
    /// <summary>
    /// Interaction logic for FxDoorNoCloseTroubleshootingView.xaml
    /// </summary>
    public partial class FxDoorNoCloseTroubleshootingView : UserControl
    {
        public FxDoorNoCloseTroubleshootingView()
        {
            InitializeComponent();
        }
    }
}
