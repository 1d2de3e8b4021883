/*
 * Code-behind for the session screen: a button click flips the checkbox that forms the button's
 * content, and the control takes keyboard focus once it is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;

namespace ToolControlGUI.ToolCrib
{
    /// <summary>
    /// Interaction logic for EmployeeSessionScreen.xaml
    /// </summary>
    public partial class EmployeeSessionScreen : UserControl
    {

        public EmployeeSessionScreen()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (sender as Button).Content as CheckBox;
            // Flips true and false. A null, indeterminate state stays null.
            cb.IsChecked = cb.IsChecked != null ? !cb.IsChecked : default(bool?);
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }
    }
}
