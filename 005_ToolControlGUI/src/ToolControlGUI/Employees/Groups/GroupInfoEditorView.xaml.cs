using System.Windows.Controls;

namespace ToolControlGUI.Employees.Groups
{
    /// <summary>
    /// Interaction logic for GroupInfoEditorView.xaml
    /// </summary>
    public partial class GroupInfoEditorView : UserControl
    {
        /// <summary>
        /// Only loads the XAML. This class has no logic of its own.
        /// </summary>
        public GroupInfoEditorView()
        {
            InitializeComponent();
        }
    }
}
