using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolSearchAtDeviceView.xaml
    /// </summary>
    public partial class ToolSearchAtDeviceView : UserControl
    {
        public ToolSearchAtDeviceView()
        {
            InitializeComponent();
        }
    }
}
