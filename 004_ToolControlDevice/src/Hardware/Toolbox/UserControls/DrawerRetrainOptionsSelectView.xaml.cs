/*
 * Code-behind for a WPF user control; its constructor only loads the layout defined in XAML.
 */
namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for DrawerRetrainOptionsSelectView.xaml
	/// </summary>
	public partial class DrawerRetrainOptionsSelectView : UserControl
	{
		public DrawerRetrainOptionsSelectView()
		{
			InitializeComponent();
		}
	}
}
