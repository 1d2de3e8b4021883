/*
 * Code-behind for the notifications list view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Subscriptions.Notifications
{
   /// <summary>
   /// Interaction logic for NotificationsControlView.xaml
   /// </summary>
   public partial class NotificationsControlView : UserControl
   {
      public NotificationsControlView() {
         InitializeComponent();
      }
   }
}
