/*
 * Code-behind for the summary overlay: a mouse press anywhere on the control runs the bound
 * SessionSummaryOverlayVM's CancelCommand, if one exists.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Shared.Devices
{
    public partial class SessionSummaryOverlayView : UserControl
    {
        public SessionSummaryOverlayView()
        {
            InitializeComponent();
        }
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (((UserControl)sender)?.DataContext as SessionSummaryOverlayVM)?.CancelCommand?.Execute(null);
        }
    }
}
