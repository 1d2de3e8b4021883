/*
 * Code-behind that only loads the view's XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Locations.Templates
{
    public partial class TemplateChildrenSelectorOverlayView : UserControl
    {
        public TemplateChildrenSelectorOverlayView()
        {
            InitializeComponent();
        }
    }
}
