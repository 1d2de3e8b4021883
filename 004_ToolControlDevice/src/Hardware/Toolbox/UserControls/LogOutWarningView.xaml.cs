/*
 * Code-behind for the log-out warning control; its constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// Interaction logic for LogOutWarningView.xaml
    /// </summary>
    public partial class LogOutWarningView : UserControl
    {
        public LogOutWarningView()
        {
            InitializeComponent();
        }
    }
}
