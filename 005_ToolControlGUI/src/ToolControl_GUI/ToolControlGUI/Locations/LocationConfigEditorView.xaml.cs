/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControl.Database.Update;
using ToolControlOperations;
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
