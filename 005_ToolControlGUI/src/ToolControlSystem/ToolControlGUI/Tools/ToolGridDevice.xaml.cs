/*
 * Data grid user control that exposes bindable properties for the tool view, the selection,
 * several commands and display options. It opens item details either on a double-click or on a
 * press held for one second. A press starts a shared DispatcherTimer that a release cancels. If
 * the timer fires, or a double-click arrives, the details command runs with the collection view's
 * current item. The timer's Tick subscription is added per press and removed on release or on
 * firing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools {
    /// <summary>
    /// Interaction logic for ToolGridDevice.xaml
    /// </summary>
    public partial class ToolGridDevice : UserControl {
        #region Dependency Properties

        /// <summary>
        /// The details command receives this view's CurrentItem, so the item opened is whatever the
        /// view reports as current at that moment.
        /// </summary>
        public static readonly DependencyProperty ToolsViewProperty = DependencyProperty.Register(
            "ToolsView",
            typeof(ICollectionView),
            typeof(ToolGridDevice),
            new UIPropertyMetadata(null));

        public ICollectionView ToolsView {
            get { return (ICollectionView)this.GetValue(ToolsViewProperty); }
            set { this.SetValue(ToolsViewProperty, value); }
        }
        
        /// <summary>
        /// Registered to bind two-way by default, so a selection made in the grid flows back to the
        /// bound source without the binding declaring it.
        /// </summary>
        public static DependencyProperty SelectedToolProperty = DependencyProperty.Register(
            "SelectedTool",
            typeof(object),
            typeof(ToolGridDevice),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object SelectedTool {
            get { return this.GetValue(SelectedToolProperty); }
            set { this.SetValue(SelectedToolProperty, value); }
        }

        public static readonly DependencyProperty ItemShowDetailsCommandProperty = DependencyProperty.Register(
            "ItemShowDetailsCommand",
            typeof(ICommand),
            typeof(ToolGridDevice),
            new UIPropertyMetadata(null));

        public ICommand ItemShowDetailsCommand {
            get { return (ICommand)this.GetValue(ItemShowDetailsCommandProperty); }
            set { this.SetValue(ItemShowDetailsCommandProperty, value); }
        }
        
        public static readonly DependencyProperty CustomButtonTextProperty = DependencyProperty.Register(
            "CustomButtonText",
            typeof(string),
            typeof(ToolGridDevice),
            new UIPropertyMetadata(null));

        /// <inheritdoc cref="MaintenanceListView.CustomButtonText"/>
        public string CustomButtonText {
            get { return (string)this.GetValue(CustomButtonTextProperty); }
            set { this.SetValue(CustomButtonTextProperty, value); }
        }

        public static readonly DependencyProperty CustomButtonCommandProperty = DependencyProperty.Register(
            "CustomButtonCommand",
            typeof(ICommand),
            typeof(ToolGridDevice),
            new UIPropertyMetadata(null));

        /// <inheritdoc cref="MaintenanceListView.CustomButtonCommand"/>
        public ICommand CustomButtonCommand {
            get { return (ICommand)this.GetValue(CustomButtonCommandProperty); }
            set { this.SetValue(CustomButtonCommandProperty, value); }
        }
        
        /// <summary>
        /// Defaults to true, unlike the other properties here, whose defaults are null.
        /// </summary>
        public static readonly DependencyProperty ShowStatusInfoProperty = DependencyProperty.Register(
            "ShowStatusInfo",
            typeof(bool),
            typeof(ToolGridDevice),
            new UIPropertyMetadata(true));

        /// <inheritdoc cref="MaintenanceListView.ShowStatusInfo"/>
        public bool ShowStatusInfo {
            get { return (bool)this.GetValue(ShowStatusInfoProperty); }
            set { this.SetValue(ShowStatusInfoProperty, value); }
        }

        public static readonly DependencyProperty ConditionButtonCommandProperty  = DependencyProperty.Register(
            "ConditionButtonCommand",
            typeof(ICommand),
            typeof(ToolGridDevice),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Command attached to all the Condition buttons in the datagrid
        /// </summary>
        public ICommand ConditionButtonCommand {
            get { return (ICommand)this.GetValue(ConditionButtonCommandProperty); }
            set { this.SetValue(ConditionButtonCommandProperty, value); }
        }
        #endregion

        /// <summary>
        /// One timer serves every row; each press reuses it instead of creating a new one.
        /// </summary>
        private readonly DispatcherTimer mLongPressTimer = new DispatcherTimer();

        public ToolGridDevice() {
            InitializeComponent();
            // Set DataContext for ToggleExpanderBase etc.
            ((FrameworkElement)this.Content).DataContext = this;
        }

        private void OnDataGridRowMouseDownPreview(object sender, MouseButtonEventArgs e) {
            // Stopping first makes Start below begin a full one-second countdown again if an
            // earlier press was still pending.
            this.mLongPressTimer.Stop();
            this.mLongPressTimer.Interval = TimeSpan.FromSeconds(1);
            // Subscribed per press; the matching unsubscribe happens in the release handler or
            // when the command runs.
            this.mLongPressTimer.Tick += this.OnLongPressTimerElapsed;
            this.mLongPressTimer.Start();
        }

        private void OnDataGridMouseUpPreview(object sender, MouseButtonEventArgs e) {
            // Releasing before one second has passed cancels the long press, so a normal click
            // never opens the details.
            this.mLongPressTimer.Stop();
            this.mLongPressTimer.Tick -= this.OnLongPressTimerElapsed;
        }

        private void OnLongPressTimerElapsed(object sender, EventArgs e) {
            this.ExecuteItemDetailsCommand();
        }

        private void ExecuteItemDetailsCommand() {
            // Stops and detaches first so a held button fires the command once rather than on
            // every one-second tick.
            this.mLongPressTimer.Stop();
            this.mLongPressTimer.Tick -= this.OnLongPressTimerElapsed;
            // A null command does nothing; CanExecute is queried with null, while Execute receives
            // the current item.
            if (this.ItemShowDetailsCommand != null && this.ItemShowDetailsCommand.CanExecute(null)) {
                this.ItemShowDetailsCommand.Execute(this.ToolsView.CurrentItem);
            }
        }

        /// <summary>
        /// A double-click takes the same path, which also cancels any pending long-press timer so
        /// the command does not run a second time.
        /// </summary>
        private void OnDataGridRowMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            this.ExecuteItemDetailsCommand();
        }
    }
}
