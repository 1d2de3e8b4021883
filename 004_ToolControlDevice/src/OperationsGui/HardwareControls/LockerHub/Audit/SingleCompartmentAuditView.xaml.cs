/*
 * Code-behind of a WPF user control; the constructor only loads the layout defined in the matching
 * XAML.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Audit
{
    /// <summary>
    /// Interaction logic for SingleCompartmentAuditView.xaml
    /// </summary>
    public partial class SingleCompartmentAuditView : UserControl
    {
        public SingleCompartmentAuditView()
        {
            InitializeComponent();
        }
    }
}
