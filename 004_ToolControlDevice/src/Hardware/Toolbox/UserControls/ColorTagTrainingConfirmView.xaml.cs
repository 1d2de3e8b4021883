namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
	using System.Windows.Controls;
	using ToolControlGUI.Components;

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
