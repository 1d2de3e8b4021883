/*
 * Code-behind for the employee editor view; it only loads the XAML-defined layout.
 */
using ToolControlGUI.Locations;
using System.Windows.Controls;

namespace ToolControlGUI.Employees
{
	public partial class EmployeeMainEditorView : UserControl
	{
		public EmployeeMainEditorView()
		{
			InitializeComponent();
		}
	}
}
