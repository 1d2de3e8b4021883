/*
 * User control that exposes two bindable settings, an okay flag and a condition kind, and points
 * its inner content's data context at itself. Bindings inside its XAML can therefore read these
 * properties directly, while its own DataContext is still inherited from the page that hosts it.
 */
using System.Windows;
using System.Windows.Controls;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools {
    public partial class ConditionView : UserControl {
        /// <summary>
        /// Defaults to false, so the okay state stays off until a binding or setter turns it on.
        /// </summary>
        public static DependencyProperty ShowOkayProperty  =DependencyProperty.Register(
            "ShowOkay",
            typeof(bool),
            typeof(ConditionView),
            new UIPropertyMetadata(false));

        public bool ShowOkay {
            get { return (bool)this.GetValue(ShowOkayProperty); }
            set { this.SetValue(ShowOkayProperty, value); }
        }
        
        /// <summary>
        /// Defaults to default(ConditionViewTypes), the enum member whose underlying value is zero,
        /// until a value is bound.
        /// </summary>
        public static DependencyProperty ConditionViewConditionProperty = DependencyProperty.Register(
            "ConditionViewCondition",
            typeof(ConditionViewTypes),
            typeof(ConditionView),
            new UIPropertyMetadata(default(ConditionViewTypes)));

        /// <summary>
        /// Calls some special methods on the bound tool that return necessary condition information
        /// </summary>
        public ConditionViewTypes ConditionViewCondition {
            get { return (ConditionViewTypes)this.GetValue(ConditionViewConditionProperty); }
            set { this.SetValue(ConditionViewConditionProperty, value); }
        }

        public ConditionView() {
            // Must run before the DataContext assignment below, because Content holds the root
            // element only after the XAML has been loaded.
            InitializeComponent();
            // Set DataContext for ToggleExpanderBase etc.
            ((FrameworkElement)this.Content).DataContext = this;

        }
    }
}
