/*
 * Code-behind for a WPF user control; its constructor only loads the layout defined in the
 * control's markup.
 */
using System.Windows.Controls;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Interaction logic for AdminDashboardCustomEditorView.xaml
    /// </summary>
    public partial class AdminDashboardCustomEditorView : UserControl
    {
        public AdminDashboardCustomEditorView()
        {
            InitializeComponent();
        }
    }
}
