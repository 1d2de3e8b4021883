/*
 * Code-behind that only loads the XAML-defined column indicator control.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
public partial class ColumnDisplayIndicator : UserControl
{
    public ColumnDisplayIndicator()
    {
        InitializeComponent();
    }
}
}
