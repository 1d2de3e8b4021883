using System.Windows.Controls;

namespace ToolControlGUI.Tools.ToolStatus
{
    /// <summary>
    /// Interaction logic for ToolConfirmAndStatusChangeView.xaml
    /// </summary>
    public partial class ToolConfirmAndStatusChangeView : UserControl
    {
        public ToolConfirmAndStatusChangeView()
        {
            // InitializeComponent loads the XAML; controls named there are null before it runs.
            InitializeComponent();
        }
    }
}
