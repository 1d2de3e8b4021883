/*
 * Code-behind for the lock-fail dialog control; its constructor only loads the layout defined in
 * XAML.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// Interaction logic for LockFailDialogView.xaml
    /// </summary>
    public partial class LockFailDialogView : UserControl
    {
        public LockFailDialogView()
        {
            InitializeComponent();
        }
    }
}
