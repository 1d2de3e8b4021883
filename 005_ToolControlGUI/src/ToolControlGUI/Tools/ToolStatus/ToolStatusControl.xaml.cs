/*
 * The constructor only loads this status control's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Tools.ToolStatus {
    public partial class ToolStatusControl : UserControl {
        public ToolStatusControl () {
            InitializeComponent();
        }
    }
}
