using System.Windows.Controls;

namespace ToolControlDevice.Tools
{
    /// <summary>
    /// Interaction logic for UniqueToolSelectView.xaml
    /// </summary>
    public partial class UniqueToolSelectView : UserControl
    {
        public UniqueToolSelectView()
        {
            InitializeComponent();
        }
    }
}
