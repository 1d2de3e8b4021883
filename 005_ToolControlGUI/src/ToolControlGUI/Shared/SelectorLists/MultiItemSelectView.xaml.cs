using System.Windows.Controls;

namespace ToolControlGUI.Shared.SelectorLists
{
    /// <summary>
    /// Interaction logic for MultiItemSelectView.xaml
    /// </summary>
    public partial class MultiItemSelectView : UserControl
    {
        public MultiItemSelectView()
        {
            // Builds the controls declared in the XAML, so it has to run first in the constructor.
            InitializeComponent();
        }
    }
}
