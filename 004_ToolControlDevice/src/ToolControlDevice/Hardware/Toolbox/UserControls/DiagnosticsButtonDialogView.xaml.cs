/*
 * Code-behind that only loads the dialog's XAML markup; it holds no logic of its own.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// Interaction logic for DiagnosticsButtonDialogView.xaml
    /// </summary>
    public partial class DiagnosticsButtonDialogView : UserControl
    {
        public DiagnosticsButtonDialogView()
        {
            InitializeComponent();
        }
    }
}
