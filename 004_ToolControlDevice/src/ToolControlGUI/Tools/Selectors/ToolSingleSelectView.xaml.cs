/*
 * Code-behind of a WPF user control; its constructor only loads the markup-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools.Selectors
{
    /// <summary>
    /// Interaction logic for ToolSingleSelectView.xaml
    /// </summary>
    public partial class ToolSingleSelectView : UserControl
    {
        public ToolSingleSelectView()
        {
            InitializeComponent();
        }
    }
}
