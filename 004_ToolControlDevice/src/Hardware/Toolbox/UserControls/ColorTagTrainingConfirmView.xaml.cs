/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for ColorTagTrainingConfirmView.xaml
	/// </summary>
	public partial class ColorTagTrainingConfirmView : UserControl
	{
		// - Constructors --------------------------------------------------------------------------
		public ColorTagTrainingConfirmView()
		{
			InitializeComponent();
		}
	}
}
