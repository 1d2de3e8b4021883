using System.Windows.Controls;

namespace ToolControlGUI.Tools.StatusTypes
{
	/// <summary>
	/// Interaction logic for StatusTypeMainEditorView.xaml
	/// </summary>
	public partial class StatusTypeMainEditorView : UserControl
	{
		/// <summary>
		/// Only loads the XAML. All behaviour is in the view models.
		/// </summary>
		public StatusTypeMainEditorView()
		{
			InitializeComponent();
		}
	}
}
