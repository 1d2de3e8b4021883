/*
 * Code-behind for the touch keyboard that keeps a password box and the view model's Text in step
 * in both directions, each side writing only when the values differ so the two change handlers do
 * not loop. Key and backspace clicks edit Text directly and reach the password box through the
 * property-changed handler.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GuiShared.ViewModels;

namespace ToolControlGUI.Shared
{
    //  The touch keyboard: a key adds its character to the view model's text, backspace takes the last one off; a hidden text is shown as a password box
    public partial class TouchScreenKeyboardOverlayView : UserControl
    {
        public TouchScreenKeyboardOverlayView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private TouchScreenKeyboardOverlayVM ViewModel => DataContext as TouchScreenKeyboardOverlayVM;

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model is unsubscribed so it no longer pushes text into this view.
            if (e.OldValue is TouchScreenKeyboardOverlayVM oldVm)
            {
                oldVm.PropertyChanged -= OnViewModelPropertyChanged;
            }
            if (e.NewValue is TouchScreenKeyboardOverlayVM newVm)
            {
                newVm.PropertyChanged += OnViewModelPropertyChanged;
                HiddenTextBox.Password = newVm.Text;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TouchScreenKeyboardOverlayVM.Text) && HiddenTextBox.Password != ViewModel?.Text)
            {
                HiddenTextBox.Password = ViewModel?.Text ?? string.Empty;
            }
        }

        private void OnHiddenTextChanged(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null && ViewModel.Text != HiddenTextBox.Password)
            {
                ViewModel.Text = HiddenTextBox.Password;
            }
        }

        private void OnKeyClick(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel;
            // Keys are ignored once Text reaches MaxLength: with a limit of 4 and "123", one more
            // key gives "1234" and further keys do nothing. The button's Content is appended by
            // string concatenation.
            if (vm != null && vm.Text.Length < vm.MaxLength)
            {
                vm.Text += ((Button)sender).Content;
            }
        }

        private void OnBackspaceClick(object sender, RoutedEventArgs e)
        {
            var vm = ViewModel;
            if (vm != null && vm.Text.Length > 0)
            {
                vm.Text = vm.Text.Substring(0, vm.Text.Length - 1);
            }
        }
    }
}
