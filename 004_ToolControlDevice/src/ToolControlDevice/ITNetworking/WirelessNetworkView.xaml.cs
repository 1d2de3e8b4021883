using System.Windows.Controls;

namespace ToolControlDevice.ITNetworking
{
    /// <summary>
    /// Interaction logic for WirelessNetworkView.xaml
    /// </summary>
    public partial class WirelessNetworkView : UserControl
    {
        public WirelessNetworkView()
        {
            InitializeComponent();
        }
    }
}
