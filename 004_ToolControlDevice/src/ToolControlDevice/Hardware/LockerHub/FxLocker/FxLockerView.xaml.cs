using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    /// <summary>
    /// Interaction logic for FxLockerView.xaml
    /// </summary>
    public partial class FxLockerView : UserControl
    {
        public FxLockerView()
        {
            // Builds the controls from the XAML; there is no other setup here.
            InitializeComponent();
        }
    }
}
