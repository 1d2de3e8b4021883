using System.Windows.Controls;

namespace ToolControlGUI.Employees
{
    public partial class LocationProfilesView : UserControl
    {
        public LocationProfilesView()
        {
            InitializeComponent();
        }
    }
}
