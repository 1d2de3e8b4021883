/*
 * Code-behind for the import selector user control; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Interaction logic for ImportSelectorView.xaml
    /// </summary>
    public partial class ImportSelectorView : UserControl
    {
        public ImportSelectorView()
        {
            InitializeComponent();
        }
    }
}
