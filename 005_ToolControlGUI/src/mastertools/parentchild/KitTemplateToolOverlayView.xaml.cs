/*
 * Code-behind for the kit template tool overlay; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.MasterTools.ParentChild
{
	/// <summary>
	/// Interaction logic for KitTemplateToolOverlayView.xaml
	/// </summary>
	public partial class KitTemplateToolOverlayView : UserControl
	{
		public KitTemplateToolOverlayView()
		{
			InitializeComponent();
		}

	}
}
