/*
 * Code-behind for the location main editor view; it only builds the XAML-defined content.
 */
using ToolControlGUI.AdminClient;
using System.Windows.Controls;

namespace ToolControlGUI.Locations
{
    public partial class LocationMainEditorView : UserControl
    {
        public LocationMainEditorView()
        {
            InitializeComponent();
        }
    }
}
