/*
 * Code-behind whose constructor only loads the XAML-defined layout; it adds no behaviour of its
 * own.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools {
    /// <summary>
    /// Interaction logic for AbstractToolDisplayAcceptancePromptView.xaml
    /// </summary>
    public partial class AbstractToolDisplayAcceptancePromptView : UserControl {
        public AbstractToolDisplayAcceptancePromptView() {
            InitializeComponent();
        }
    }
}
