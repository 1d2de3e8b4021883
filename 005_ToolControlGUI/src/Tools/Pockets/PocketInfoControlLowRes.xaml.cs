/*
 * Code-behind for a pocket info control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools.Pockets
{
    /// <summary>
    /// Interaction logic for PocketInfoControlLowRes.xaml
    /// </summary>
    public partial class PocketInfoControlLowRes : UserControl
    {
        public PocketInfoControlLowRes()
        {
            InitializeComponent();
        }
    }
}
