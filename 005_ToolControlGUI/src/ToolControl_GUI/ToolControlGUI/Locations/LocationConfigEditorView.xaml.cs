using System.Windows;
using System.Windows.Controls;
using ToolControl.Database.Update;
using ToolControl.Utility;
using ToolControlGUI.DataEditors;
using ToolControlGUI.DisplayManagement;
using ToolControlGUI.GUIClasses;
using ToolControlOperations;
using ToolControlSystem.Authorization;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations
{
    public partial class LocationConfigEditorView : UserControl
    {
        public LocationConfigEditorView()
        {
            InitializeComponent();
        }
    }
}
