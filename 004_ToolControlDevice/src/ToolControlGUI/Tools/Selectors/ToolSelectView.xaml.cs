using System.Windows.Controls;

namespace ToolControlGUI.Tools.Selectors
{
    /// <summary>
    /// Interaction logic for ToolSelectView.xaml
    /// </summary>
    public partial class ToolSelectView : UserControl
    {
        public ToolSelectView()
        {
            InitializeComponent();
        }
    }
}
