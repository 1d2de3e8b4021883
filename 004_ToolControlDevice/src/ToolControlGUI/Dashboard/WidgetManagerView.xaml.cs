using System.Windows.Controls;

namespace ToolControlGUI.Dashboard
{
    /// <summary>
    /// Interaction logic for WidgetManagerView.xaml
    /// </summary>
    public partial class WidgetManagerView : UserControl
    {
        public WidgetManagerView()
        {
            InitializeComponent();
        }
    }
}
