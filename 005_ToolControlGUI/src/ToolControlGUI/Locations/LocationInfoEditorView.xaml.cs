/*
 * Code-behind for the location info editor: it loads its XAML and keeps the Return key away from
 * the controls inside it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControl.Database;
using System.Data.Common;
using ToolControl.Database.Getters;

namespace ToolControlGUI.Locations
{
  /// <summary>
  /// Interaction logic for LocationInfoEditorView.xaml
  /// </summary>
  public partial class LocationInfoEditorView : System.Windows.Controls.UserControl
  {
    public LocationInfoEditorView()
    {
      InitializeComponent();
    }

    private void OnPreviewKeyDownIgnoreEnter(object sender, KeyEventArgs e)
    {
      // PreviewKeyDown tunnels down from this control, so marking Return as handled here stops the
      // KeyDown event the focused child would otherwise receive.
      if (e.Key == Key.Return)
        e.Handled = true;
    }

  }
}
