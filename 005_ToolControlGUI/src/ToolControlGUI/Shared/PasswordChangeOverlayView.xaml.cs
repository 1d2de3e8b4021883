/*
 * Code-behind that copies both password boxes' SecurePassword into the view model whenever either
 * box changes, because PasswordBox offers no bindable password.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    public partial class PasswordChangeOverlayView : UserControl
    {
        public PasswordChangeOverlayView()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is PasswordChangeOverlayVM vm)
            {
                // Both values are copied on every change, so the view model always compares the
                // two boxes' current contents.
                vm.Password = PasswordBox.SecurePassword;
                vm.ConfirmPassword = ConfirmPasswordBox.SecurePassword;
            }
        }
    }
}
