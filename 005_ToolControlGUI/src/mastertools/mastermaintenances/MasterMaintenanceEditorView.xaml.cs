using System.Windows;
using System.Windows.Controls;
using GuiShared;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using Common;

namespace ToolControlGUI.MasterTools.MasterMaintenances
{
	/// <summary>
	/// Interaction logic for MasterMaintenanceEditorView.xaml
	/// </summary>
	public partial class MasterMaintenanceEditorView : UserControl
	{
		/// <summary>
		/// Only loads the XAML layout. This view has no logic of its own.
		/// </summary>
		public MasterMaintenanceEditorView()
		{
			InitializeComponent();
		}
	}
}
