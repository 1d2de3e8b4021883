/*
 * User control that exposes a nullable colour tag value for its XAML to render, with inner
 * bindings resolved against the control itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Tools {
    /// <summary>
    /// Interaction logic for ToolColorTag.xaml
    /// </summary>
    public partial class ToolColorTagDisplay : UserControl {
        public ToolColorTagDisplay() {
            // Runs first so Content exists when its DataContext is set.
            InitializeComponent();
            // Set DataContext for ToggleExpanderBase etc.
            ((FrameworkElement)this.Content).DataContext = this;
        }

        /// <summary>
        /// The null default keeps an unset tag distinct from any numeric tag value.
        /// </summary>
        public static readonly DependencyProperty ColorTagValueProperty = DependencyProperty.Register(
            "ColorTagValue",
            typeof(int?),
            typeof(ToolColorTagDisplay),
            new UIPropertyMetadata(null));

        public int? ColorTagValue {
            get { return (int?)this.GetValue(ColorTagValueProperty); }
            set { this.SetValue(ColorTagValueProperty, value); }
        }
    }
}
