using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Common;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Locations
{
    public partial class LocationTreePickerView : UserControl
    {
        public LocationTreePickerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This pushes the tree's selection into the view model by hand. The DisconnectedSource
        /// check skips a DataContext that has been detached from its item. Exceptions are logged
        /// and swallowed, so a selection change never breaks the view.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // evil. don't use the bindingexpression
                if (DataContext != null && DataContext != BindingOperations.DisconnectedSource)
                {
                    var newTreeNode = e.NewValue as LocationTreeNode;
                    ((LocationTreePickerOverlayVM)DataContext).SelectedNode = newTreeNode;
                }
            }
            catch (System.Exception ex)
            {
                Log.Write(ex);
            }
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            // help instad of the tree item being scrolled to the top of the view, scroll to the expanded view
            // (shows stuff under the children)
            if (sender is TreeViewItem item)
            {
                item.BringIntoView();
                // Marking it handled stops the event from bubbling to ancestor items, which would
                // otherwise each bring themselves into view.
                e.Handled = true;
            }
        }
    }
}
