/*
 * Code-behind for the tool-with-options overlay view; the constructor only loads the markup
 * layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools.Selectors
{
    /// <summary>
    /// Interaction logic for ToolDisplayWithOptionsView.xaml
    /// </summary>
    public partial class ToolDisplayWithOptionsView : UserControl
    {
        public ToolDisplayWithOptionsView()
        {
            InitializeComponent();
        }
    }
}
