/*
 * Code-behind that only loads the view's XAML markup; it holds no logic of its own.
 */
using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls.Menu
{
    /// <summary>
    /// Interaction logic for AltLogInAccessView.xaml
    /// </summary>
    public partial class AltLogInAccessView : UserControl
    {
        public AltLogInAccessView()
        {
            InitializeComponent();
        }
    }
}
