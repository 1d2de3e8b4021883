/*
 * Code-behind that forwards key presses and focus loss from the constant text boxes to the bound
 * view model, which marks the editor changed. Both events do nothing when the DataContext is not
 * an AbstractPocketSignatureConstantsVM.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Tools.Pockets
{
    /// <summary>
    /// Interaction logic for PocketSignatureConstantsView.xaml
    /// </summary>
    public partial class PocketSignatureConstantsView : UserControl
    {
        public PocketSignatureConstantsView()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(this.DataContext is AbstractPocketSignatureConstantsVM vm)
            {
                vm.KeyPressedInConstant(e.Key);
            }
        }

        private void TextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if(this.DataContext is AbstractPocketSignatureConstantsVM vm)
            {
                vm.ConstantLostFocus();
            }
        }
    }
}
