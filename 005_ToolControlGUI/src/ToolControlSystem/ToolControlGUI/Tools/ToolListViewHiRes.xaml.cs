using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace ToolControlGUI.Tools {
    /// <summary>
    /// List view. This is currently used on the hires UI, but could be easlily parameterized for either
    /// lowres or hires if necessary.
    /// </summary>
    public partial class ToolListViewHiRes : UserControl {
        /// <summary>
        /// The layout comes from the XAML loaded here; no parameters select a low or high
        /// resolution variant.
        /// </summary>
        public ToolListViewHiRes() {
            InitializeComponent();
        }
    }
}
