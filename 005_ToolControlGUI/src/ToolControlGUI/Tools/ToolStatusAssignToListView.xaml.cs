using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolStatusAssignToListView.xaml
    /// </summary>
    public partial class ToolStatusAssignToListView : UserControl
    {
        public ToolStatusAssignToListView()
        {
            // InitializeComponent loads the XAML; controls named there are null before it runs.
            InitializeComponent();
        }
    }
}
