using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration;

/// <summary>
/// Interaction logic for ToolChoiceConfirmView.xaml
/// </summary>
public partial class ToolChoiceConfirmView : UserControl
{
    /// <summary>
    /// Code-behind only loads the content defined in the XAML.
    /// </summary>
    public ToolChoiceConfirmView()
    {
        InitializeComponent();
    }
}
