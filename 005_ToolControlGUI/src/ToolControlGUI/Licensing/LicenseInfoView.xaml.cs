using System.Windows.Controls;

namespace ToolControlGUI.Licensing
{
   /// <summary>
   /// Interaction logic for LicenseInfoView.xaml
   /// </summary>
   public partial class LicenseInfoView : UserControl
   {
      /// <summary>
      /// Code-behind only loads the XAML; no logic lives here.
      /// </summary>
      public LicenseInfoView() {
         InitializeComponent();
      }
   }
}
