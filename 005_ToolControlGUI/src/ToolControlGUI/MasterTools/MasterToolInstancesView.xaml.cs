/*
 * Code-behind of a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.MasterTools
{
    public partial class MasterToolInstancesView : UserControl
    {
        public MasterToolInstancesView()
        {
            InitializeComponent();
        }
    }
}
