/*
 * Runs the admin client's window from badge sign-in to shutdown. A successful login disables the
 * login panel, connects to the service and runs the licence check off the UI thread. The check's
 * callbacks are marshalled back through the dispatcher, to add the tabs or to close the window.
 * Each tab holds factories in its Tag and builds its content only when first shown. Hot links pick
 * the tab whose target matches and hand the link to its content. Closing disposes every built tab
 * content and every scan source.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Common;
using Common.EventAggregator.Events;
using GuiShared.Events;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Employees;
using ToolControlGUI.Employees.Groups;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.HardwareInterfaces.Zebra;
using ToolControlGUI.History;
using ToolControlGUI.Licensing;
using ToolControlGUI.Locations;
using ToolControlGUI.Locations.Templates;
using ToolControlGUI.MasterTools;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlGUI.MasterTools.Units;
using ToolControlGUI.MasterTools.Verifications;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.StatusTypes;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI
{
    //  The admin client's window: sign in by badge, the service connection, the licence check, then one tab per manager screen;
    //  badges and bar codes come from the keyboard and the handheld scanner
    public partial class MainWindow : Window
    {
        private readonly AdminDisplayManagerInfo mInfo;
        private readonly OverlayManager mOverlayManager;
        private readonly TabController mTabController;
        private readonly List<IDisposable> mScanSources = new List<IDisposable>();

        public MainWindow(AdminDisplayManagerInfo info)
        {
            InitializeComponent();
            mInfo = info;
            mOverlayManager = new OverlayManager(info);
            // The overlay host is bound to the overlay manager, which is also given to the tab
            // controller.
            OverlayHost.DataContext = mOverlayManager;
            HotLinkMenu.SetInfo(this, info);
            mTabController = new TabController(MainTabControl, info, mOverlayManager);
            // Hot link requests are handled on the UI thread. The tab controller is given
            // ExecuteHotLink to switch tabs.
            info.EventManager.GetEvent<HotLinkRequestEvent>().Subscribe(hotLink => mTabController.OnHotLinkRequestEvent(hotLink, ExecuteHotLink), ThreadOption.UIThread, true);
            // The keyboard listener is always added. A handheld scanner that fails to start is
            // only logged, and the window runs with keyboard input alone.
            mScanSources.Add(new KeyboardListener(info.EventManager));
            try
            {
                mScanSources.Add(ScannerFactory.HandheldScanner(info.EventManager));
            }
            catch (Exception ex)
            {
                Log.Write($"Zebra scanner failed: {ex.Message}");
            }
        }

        private void OnLoginClick(object sender, RoutedEventArgs e)
        {
            // A rejected badge clears the box and leaves the login panel enabled for another try.
            if (!mInfo.Login(BadgeBox.Password))
            {
                BadgeBox.Clear();
                return;
            }
            // The panel is disabled first so that no second login can start while the connection
            // and licence check run.
            LoginPanel.IsEnabled = false;
            // Connecting and checking the licence run on a worker thread. The first callback adds
            // the tabs and the second closes the window, each through Dispatcher.Invoke because
            // both touch UI elements.
            Task.Run(() =>
            {
                mInfo.ConnectToService();
                LicenseCheck.Check(mInfo, () => Dispatcher.Invoke(AddTabs), () => Dispatcher.Invoke(Close));
            });
        }

        private void AddTabs()
        {
            // Only History has its own view. The other tabs get a ContentControl around the
            // manager. Tabs given a null target cannot be reached by a hot link.
            AddTab(GUIStrings.History, HotLinkTargetTypes.HistoryTabForensics, () => new HistoryVM(mInfo), () => new EventHistoryView());
            AddTab(GUIStrings.Employee, HotLinkTargetTypes.EmployeesTab, () => new EmployeesManager(mInfo));
            AddTab(GUIStrings.MasterTools, HotLinkTargetTypes.ToolsTab, () => new MasterToolsManager(mInfo));
            AddTab(GUIStrings.Groups, HotLinkTargetTypes.GroupsTab, () => new GroupsManager(mInfo));
            AddTab(EnumStrings.HotLinkTargetTypes_LocationsTab, HotLinkTargetTypes.LocationsTab, () => new LocationsManager(mInfo));
            AddTab(GUIStrings.Templates, null, () => new TemplatesManager(mInfo));
            AddTab(GUIStrings.Units, null, () => new UnitsManager(mInfo));
            AddTab(GUIStrings.MaintenanceTypes, null, () => new MaintenanceTypesManager(mInfo));
            AddTab(GUIStrings.StatusTypes, null, () => new StatusTypesManager(mInfo));
            AddTab(GUIStrings.Verifications, null, () => new VerificationsManager(mInfo));
            MainTabControl.SelectedIndex = 0;
        }

        private void AddTab(string header, HotLinkTargetTypes? hotLinkTarget, Func<IAdminTabItem> createTabItem, Func<FrameworkElement> createView = null)
        {
            // The Tag stores the hot link target and both factories; neither the manager nor the
            // view is created here.
            MainTabControl.Items.Add(new TabItem { Header = header, Tag = Tuple.Create(hotLinkTarget, createTabItem, createView) });
        }

        private void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mTabController.OnTabControlSelectionChanged(sender, e, SetTabContent);
        }

        private void SetTabContent(TabItem tab)
        {
            // Content is built once per tab. Later selections of the same tab return here because
            // the content is already set.
            if (tab == null || tab.Content != null)
            {
                return;
            }
            var factories = (Tuple<HotLinkTargetTypes?, Func<IAdminTabItem>, Func<FrameworkElement>>)tab.Tag;
            var tabItem = factories.Item2();
            // Without a view factory, a ContentControl shows the manager itself. In both cases the
            // manager is the view's DataContext.
            var view = factories.Item3?.Invoke() ?? new ContentControl { Content = tabItem };
            view.DataContext = tabItem;
            tab.Content = view;
        }

        private void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            foreach (TabItem tab in MainTabControl.Items)
            {
                // The first tab whose target equals the link's type is selected, and then its
                // content, when it has any, runs the link.
                if (((Tuple<HotLinkTargetTypes?, Func<IAdminTabItem>, Func<FrameworkElement>>)tab.Tag).Item1 == hotLink.Type)
                {
                    MainTabControl.SelectedItem = tab;
                    mTabController.GetAdminTabContentFromTab(tab)?.ExecuteHotLink(hotLink);
                    return;
                }
            }
            // When no tab has the link's target, the link is logged and nothing changes.
            Log.Write($"No tab for the hot link {hotLink.LogInfo()}");
        }

        protected override void OnClosed(EventArgs e)
        {
            foreach (TabItem tab in MainTabControl.Items)
            {
                // Only tabs whose content was built have anything to dispose; the null check skips
                // the others.
                mTabController.GetAdminTabContentFromTab(tab)?.Dispose();
            }
            // Scan sources are disposed after the tab content.
            mScanSources.ForEach(source => source.Dispose());
            Log.Write("Admin client closed");
            base.OnClosed(e);
        }
    }
}
