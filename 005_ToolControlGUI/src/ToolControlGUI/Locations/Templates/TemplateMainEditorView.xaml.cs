/*
 * Code-behind for the template editor view; after the grid is sorted, it scrolls the selected row
 * back into view.
 */
using System;
using System.Windows.Controls;

namespace ToolControlGUI.Locations.Templates
{
    public partial class TemplateMainEditorView : UserControl
    {
        public TemplateMainEditorView()
        {
            InitializeComponent();
        }

        private void OnDataGridSorting(object sender, DataGridSortingEventArgs e)
        {
            // Sorting fires before rows are reordered, so the scroll waits for the next layout
            // pass.
            PrimaryDataGrid.LayoutUpdated += OnPostSortLayoutUpdated;
        }

        private void OnPostSortLayoutUpdated(object sender, EventArgs e)
        {
            // Unhooking first makes the handler run once per sort.
            PrimaryDataGrid.LayoutUpdated -= OnPostSortLayoutUpdated;

            var selectedItem = PrimaryDataGrid.SelectedItem;
            if (selectedItem != null)
            {
                PrimaryDataGrid.ScrollIntoView(selectedItem);
            }
        }
    }
}
