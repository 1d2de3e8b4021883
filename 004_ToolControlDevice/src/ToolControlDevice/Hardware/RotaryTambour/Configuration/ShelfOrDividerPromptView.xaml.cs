using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration;

/// <summary>
/// Interaction logic for ShelfOrDividerPromptView.xaml
/// </summary>
public partial class ShelfOrDividerPromptView : UserControl
{
    /// <summary>
    /// Code-behind only loads the content defined in the XAML.
    /// </summary>
    public ShelfOrDividerPromptView()
    {
        InitializeComponent();
    }
}
