/*
 * Code-behind for the verification editor's WPF user control; it only loads its XAML layout.
 */
using System.Windows.Controls;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.MasterTools.Verifications
{
    public partial class VerificationsMainEditorView : UserControl
    {
        public VerificationsMainEditorView()
        {
            InitializeComponent();
        }
    }
}
