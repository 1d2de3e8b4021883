/*
 * Collapses and restores the image row of the event history grid when its expander closes or
 * opens. Collapsing saves both row heights and the grid's total height, sizes the image row to its
 * content and disables the splitter. Expanding re-enables the splitter and restores the saved
 * heights only if the grid's height is unchanged; otherwise it splits the two rows evenly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using ToolControlGUI.Shared;
using ToolControlGUI.WpfResources;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.History
{
    /// <summary>
    /// Interaction logic for EventHistoryView.xaml
    /// </summary>
    public partial class EventHistoryView : UserControl
    {
        public EventHistoryView()
        {
            InitializeComponent();
        }

        private GridLength mImageRowHeight;
        private GridLength mEventGridRowHeight;
        /// <summary>
        /// Starts at -1, which no ActualHeight can equal, so the saved heights are never restored
        /// before a collapse has recorded them.
        /// </summary>
        private double mTotalHeight = -1;

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            mImageRowHeight = ImageRow.Height;
            mEventGridRowHeight = EventDataGridRow.Height;
            mTotalHeight = EventHistoryViewGrid.ActualHeight;
            ImageRow.Height = new GridLength(1, GridUnitType.Auto);

            ArchiveImageGridsplitter.IsEnabled = false;
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            ArchiveImageGridsplitter.IsEnabled = true;        

            // Star heights saved for a different total height would give a layout that no longer
            // fits, so the code falls back to an even split.
            if(mTotalHeight == EventHistoryViewGrid.ActualHeight)//overlay not been resized since expander was collapsed
            {
                ImageRow.Height = mImageRowHeight;
                EventDataGridRow.Height = mEventGridRowHeight;
            }
            else
            {
                ImageRow.Height = new GridLength(1, GridUnitType.Star);
                EventDataGridRow.Height = new GridLength(1, GridUnitType.Star);
            }
        }
    }
}
