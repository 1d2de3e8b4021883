/*
 * Code-behind for the diagnostics view; its results text box handler scrolls to the end on every
 * text change so the newest output stays visible.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour.Diagnostics
{
    public partial class RotaryTambourDiagnosticsView
    {
        public RotaryTambourDiagnosticsView()
        {
            InitializeComponent();
        }

        private void OnResultsTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            (sender as TextBox)?.ScrollToEnd();
        }
    }
}
