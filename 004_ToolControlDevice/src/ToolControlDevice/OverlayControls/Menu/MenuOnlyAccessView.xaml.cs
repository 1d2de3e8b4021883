using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls.Menu
{
    /// <summary>
    /// Interaction logic for MenuOnlyAccessView.xaml
    /// </summary>
    public partial class MenuOnlyAccessView : UserControl
    {
        public MenuOnlyAccessView()
        {
            InitializeComponent();
        }
    }
}
