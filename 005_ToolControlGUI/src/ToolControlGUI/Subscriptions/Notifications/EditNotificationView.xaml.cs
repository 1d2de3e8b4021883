/*
 * WPF UserControl whose constructor only calls InitializeComponent, the generated method that
 * builds the element tree declared in its XAML. It holds no state or logic itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Data.OleDb;

using ToolControl.Database;
using ToolControl.Database.Getters;

using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControl.Database.Update;
using GuiShared;
using GuiShared.ViewModels;


namespace ToolControlGUI.Subscriptions.Notifications
{
    /// <summary>
    /// Interaction logic for EditNotificationView.xaml
    /// </summary>
    public partial class EditNotificationView : UserControl
    {
        public EditNotificationView()
        {
            InitializeComponent();
        }
    }
}
