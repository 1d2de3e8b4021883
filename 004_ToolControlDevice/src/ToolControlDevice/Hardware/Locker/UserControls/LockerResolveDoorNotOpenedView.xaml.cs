/*
 * Code-behind for the locker door-not-closed view; the constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    /// <summary>
    /// Interaction logic for LockerResolveDoorNotOpenedView.xaml
    /// </summary>
    public partial class LockerResolveDoorNotOpenedView : UserControl
    {
        public LockerResolveDoorNotOpenedView()
        {
            InitializeComponent();
        }
    }
}
