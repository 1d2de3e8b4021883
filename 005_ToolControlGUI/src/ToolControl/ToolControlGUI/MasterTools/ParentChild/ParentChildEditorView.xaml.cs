/*
 * Code-behind for the parent–child editor view; it only loads the content defined in its XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.MasterTools.ParentChild
{
    /// <summary>
    /// Interaction logic for ParentChildEditorView.xaml
    /// </summary>
    public partial class ParentChildEditorView : UserControl
    {
        #region Construction and Destruction

        public ParentChildEditorView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
