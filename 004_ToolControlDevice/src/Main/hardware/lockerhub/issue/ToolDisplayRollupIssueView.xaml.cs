/*
 * Code-behind for the rollup issue view, whose constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    /// <summary>
    /// Interaction logic for ToolDisplayRollupIssueView.xaml
    /// </summary>
    public partial class ToolDisplayRollupIssueView : UserControl
    {
        public ToolDisplayRollupIssueView()
        {
            InitializeComponent();
        }
    }
}
