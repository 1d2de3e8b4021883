/*
 * Code-behind for the locker hub diagnostics view; the constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Diagnostics
{
    /// <summary>
    /// Interaction logic for LockerHubDiagnosticsView.xaml
    /// </summary>
    public partial class LockerHubDiagnosticsView : UserControl
    {
        public LockerHubDiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
