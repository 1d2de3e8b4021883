/*
 * Code-behind of the import overlay: when a column's field combo box changes, it passes that
 * column to the importer's HeaderChoiceChangeCommand, which clears the same field from every other
 * column.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Shared.Importers
{
    public partial class ImporterView : UserControl
    {
        public ImporterView()
        {
            InitializeComponent();
        }

        private void OnFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is AbstractImporter importer && ((ComboBox)sender).DataContext is AbstractImporter.ImportColumn column
                && importer.HeaderChoiceChangeCommand.CanExecute(column))
            {
                importer.HeaderChoiceChangeCommand.Execute(column);
            }
        }
    }
}
