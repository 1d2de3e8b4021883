/*
 * Code-behind for the LockDiagnosticsView user control, whose layout is defined in its XAML.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.LockDiagnostics
{
    /// <summary>
    /// Interaction logic for LockDiagnosticsView.xaml
    /// </summary>
    public partial class LockDiagnosticsView : UserControl
    {
        public LockDiagnosticsView()
        {
            // Loads the XAML layout; without this call the control stays empty.
            InitializeComponent();
        }
    }
}
