/*
 * Code-behind of a WPF user control; its constructor only loads the markup-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ToolControlGUI.TrackingBags
{
    /// <summary>
    /// Interaction logic for TrackingBagsEditorView.xaml
    /// </summary>
    public partial class TrackingBagsEditorView : UserControl
    {
        public TrackingBagsEditorView()
        {
            InitializeComponent();
        }
    }
}
