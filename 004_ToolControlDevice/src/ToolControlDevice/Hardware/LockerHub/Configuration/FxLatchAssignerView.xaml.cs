/*
 * Code-behind for the locker hub latch address view; the constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
    /// <summary>
    /// Interaction logic for FxLatchAssignerView.xaml
    /// </summary>
    public partial class FxLatchAssignerView : UserControl
    {
        public FxLatchAssignerView()
        {
            InitializeComponent();
        }
    }
}
