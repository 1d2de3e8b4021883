using System.Windows.Controls;

namespace ToolControlGUI.Employees
{
    public partial class MembershipsView : UserControl
    {
        public MembershipsView()
        {
            InitializeComponent();
        }
    }
}
