/*
 * Code-behind for the item highlighter view; it only loads the XAML and holds no logic.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    /// <summary>
    /// Interaction logic for ItemHighlighterView.xaml
    /// </summary>
    public partial class ItemHighlighterView : UserControl
    {
        public ItemHighlighterView()
        {
            InitializeComponent();
        }
    }
}
