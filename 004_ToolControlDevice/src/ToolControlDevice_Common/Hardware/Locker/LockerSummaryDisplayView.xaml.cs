/*
 * Code behind for the locker summary view; a mouse down anywhere in it, caught in the preview
 * phase, restarts the summary view model's timer.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlDevice.Hardware.Locker
{
    //  The locker's summary: a touch restarts its timeout
    public partial class LockerSummaryDisplayView : UserControl
    {
        public LockerSummaryDisplayView()
        {
            InitializeComponent();
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as LockerSummaryDisplayVM)?.ResetTimer();
        }
    }
}
