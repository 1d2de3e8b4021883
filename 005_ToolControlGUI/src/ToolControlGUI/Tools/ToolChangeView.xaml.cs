/*
 * Code-behind that only loads the view's XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    public partial class ToolChangeView : UserControl
    {
        public ToolChangeView()
        {
            InitializeComponent();
        }
    }
}
