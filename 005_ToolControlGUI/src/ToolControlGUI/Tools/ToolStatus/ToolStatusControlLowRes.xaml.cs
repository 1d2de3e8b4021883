/*
 * Code-behind for ToolStatusControlLowRes; its constructor only calls InitializeComponent, so all
 * layout comes from the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Tools.ToolStatus
{
    /// <summary>
    /// Interaction logic for ToolStatusControlLowRes.xaml
    /// </summary>
    public partial class ToolStatusControlLowRes : UserControl
    {
        public ToolStatusControlLowRes()
        {
            InitializeComponent();
        }
    }
}
