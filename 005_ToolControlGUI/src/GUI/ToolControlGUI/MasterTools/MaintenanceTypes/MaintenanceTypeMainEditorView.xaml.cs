/*
 * Code-behind for the maintenance type editor's WPF user control; it holds no logic beyond loading
 * its XAML-defined layout.
 */
using System.Data.Common;
using System.Windows.Controls;
using ToolControlGUI.AdminClient;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.Events;
using ToolControlGUI.Shared;
using ToolControlSystem;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlSystem.Enums;

namespace ToolControlGUI.MasterTools.MaintenanceTypes
{
    public partial class MaintenanceTypeMainEditorView : UserControl
    {
        public MaintenanceTypeMainEditorView()
        {
            // Builds the XAML element tree; named elements are unusable before this runs.
            InitializeComponent();
        }
    }
}
