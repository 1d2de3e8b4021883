/*
 * Code-behind for the locker hub door configuration view; the constructor only loads its XAML
 * layout.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
    /// <summary>
    /// Interaction logic for FxConfigurationSelectView.xaml
    /// </summary>
    public partial class FxConfigurationSelectView : UserControl
    {
        public FxConfigurationSelectView()
        {
            InitializeComponent();
        }
    }
}
