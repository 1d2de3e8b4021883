/*
 * Code-behind for a WPF user control; its only behavior is loading the XAML-defined layout when it
 * is constructed.
 */
using Common;
using GuiShared;
using System.Windows;
using System.Windows.Controls;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Favorites
{
    public partial class FavoritesEditorView : UserControl
    {
        public FavoritesEditorView()
        {
            // This must run in the constructor before any named elements of the control are used.
            InitializeComponent();
        }
    }
}
