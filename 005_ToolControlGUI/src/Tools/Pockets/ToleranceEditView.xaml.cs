using System.Windows.Controls;

namespace ToolControlGUI.Tools.Pockets
{
    /// <summary>
    /// Interaction logic for ToleranceEditView.xaml
    /// </summary>
    public partial class ToleranceEditView : UserControl
    {
        public ToleranceEditView()
        {
            // Only loads the XAML; there is no code-behind logic.
            InitializeComponent();
        }
    }
}
