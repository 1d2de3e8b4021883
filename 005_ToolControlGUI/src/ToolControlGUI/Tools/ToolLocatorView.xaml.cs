using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolLocatorView.xaml
    /// </summary>
    public partial class ToolLocatorView : UserControl
    {
        public ToolLocatorView()
        {
            InitializeComponent();
        }
    }
}
