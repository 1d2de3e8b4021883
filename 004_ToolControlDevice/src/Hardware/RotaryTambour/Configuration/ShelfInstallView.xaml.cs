/*
 * Code-behind for the shelf install view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
  public partial class ShelfInstallView : UserControl
  {
    public ShelfInstallView() => this.InitializeComponent();
  }
}
