/*
 * Code behind for the tag interface repair view; it only loads the view's markup.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Locker
{
    /// <summary>
    /// Interaction logic for TagInterfaceRepairView.xaml
    /// </summary>
    public partial class TagInterfaceRepairView : UserControl
    {
        public TagInterfaceRepairView()
        {
            InitializeComponent();
        }
    }
}
