using System.Windows.Controls;

namespace ToolControlGUI.Employees
{
    public partial class EmployeeInfoEditorView : UserControl
    {
        public EmployeeInfoEditorView()
        {
            InitializeComponent();
        }
    }
}
