/*
 * Code-behind for the compartment workflow selection view; its constructor only loads the layout
 * declared in the XAML.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    /// <summary>
    /// Interaction logic for AbstractCompartmentWorkFlowSelectView.xaml
    /// </summary>
    public partial class AbstractCompartmentWorkFlowSelectView : UserControl
    {
        public AbstractCompartmentWorkFlowSelectView()
        {
            InitializeComponent();
        }
    }
}
