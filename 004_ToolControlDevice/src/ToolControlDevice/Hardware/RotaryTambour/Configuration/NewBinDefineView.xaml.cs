/*
 * Code-behind view; the constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
	public partial class NewBinDefineView : UserControl, IComponentConnector
	{
		public NewBinDefineView()
		{
			InitializeComponent();
		}
	}
}
