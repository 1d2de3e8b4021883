namespace ToolControlDevice.Hardware.Toolbox.Audit
{
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for ToolboxAuditView.xaml
	/// </summary>
	public partial class ToolboxAuditView : UserControl
	{
		/// <summary>
		/// Code-behind only loads the XAML layout; it holds no other logic.
		/// </summary>
		public ToolboxAuditView()
		{
			InitializeComponent();
		}
	}
}
