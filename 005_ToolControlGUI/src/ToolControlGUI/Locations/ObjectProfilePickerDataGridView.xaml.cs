/*
 * After the user sorts the grid, waits for the next layout pass and then scrolls the selected row
 * back into view.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Locations
{
    public partial class ObjectProfilePickerDataGridView : UserControl
    {
        public ObjectProfilePickerDataGridView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sorting fires before the rows are reordered, so the scroll waits until the next layout
        /// update.
        /// </summary>
        private void OnDataGridSorting(object sender, DataGridSortingEventArgs e)
        {
            // So we can scroll the row once the UI has been updated with the sorted items.
            PrimaryDataGrid.LayoutUpdated += OnPostSortLayoutUpdated;
        }

        private void OnPostSortLayoutUpdated(object sender, EventArgs e)
        {
            // Unsubscribing first makes this run once per sort. Otherwise every later layout pass
            // would pull the selection back into view.
            PrimaryDataGrid.LayoutUpdated -= OnPostSortLayoutUpdated;
            var selectedItem = PrimaryDataGrid.SelectedItem;
            if (selectedItem != null)
            {
                PrimaryDataGrid.ScrollIntoView(selectedItem);
            }
        }
    }
}
