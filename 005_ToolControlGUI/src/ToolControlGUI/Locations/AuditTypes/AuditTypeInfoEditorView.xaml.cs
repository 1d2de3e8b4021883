/*
 * Code-behind that only loads the audit type editor's XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Locations.AuditTypes
{
	public partial class AuditTypeInfoEditorView : UserControl
	{
		public AuditTypeInfoEditorView()
		{
			InitializeComponent();
		}
	}
}
