/*
 * Code-behind that only loads the XAML-defined scheduled reports user control.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
	public partial class ScheduledReportsControlView : UserControl
	{
		public ScheduledReportsControlView()
		{
			InitializeComponent();
		}
	}
}
