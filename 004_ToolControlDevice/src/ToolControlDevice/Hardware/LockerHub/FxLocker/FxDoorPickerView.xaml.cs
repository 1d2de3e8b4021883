/*
 * Code-behind for the door picker view; it only loads the XAML and holds no logic.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    /// <summary>
    /// Interaction logic for FxDoorPickerView.xaml
    /// </summary>
    public partial class FxDoorPickerView : UserControl
    {
        public FxDoorPickerView()
        {
            InitializeComponent();
        }
    }
}
