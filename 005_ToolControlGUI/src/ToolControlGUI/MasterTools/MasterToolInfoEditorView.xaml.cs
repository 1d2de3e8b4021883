/*
 * Code-behind for a WPF user control whose constructor only builds the content defined in its
 * XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.MasterTools
{
    /// <summary>
    /// Interaction logic for MasterToolInfoEditorView.xaml
    /// </summary>
    public partial class MasterToolInfoEditorView : UserControl
    {
        public MasterToolInfoEditorView()
        {
            InitializeComponent();
        }
    }
}
