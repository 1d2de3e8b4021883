using System.Windows.Controls;

namespace ToolControlGUI.Employees.Groups
{
    /// <summary>
    /// Interaction logic for GroupMainEditorView.xaml
    /// </summary>
    public partial class GroupMainEditorView : UserControl
    {
        /// <summary>
        /// Only loads the XAML. This class has no logic of its own.
        /// </summary>
        public GroupMainEditorView()
        {
            InitializeComponent();
        }
    }
}
