/*
 * Holds the admin tabs as one crib screen: the constructor builds an employees tab and a master
 * tools tab with the first one current, and only the current tab's IsSelected follows this
 * screen's IsSelected. CloseCommand can run only while no tab has unsaved changes; closing
 * disposes every tab and then calls the close callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Employees;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlDevice.ToolCrib
{
    //  The admin client's tabs (employees, master tools) at the crib for the logged in employee; closed without unsaved
    //  changes, the crib's main screen comes back
    public class AdminModeManager : NotifyPropertyChangedBase, IToolCribScreenManager
    {
        private readonly Action mCloseCallback;
        private IAdminTabItem mSelectedTab;
        private bool mIsSelected;

        public AdminModeManager(IDeviceInfo info, Action closeCallback)
        {
            mCloseCallback = closeCallback;
            Tabs = new List<IAdminTabItem> { new EmployeesManager(info), new MasterToolsManager(info) };
            // The employees tab starts as the current tab.
            mSelectedTab = Tabs[0];

            // The command is disabled while any tab reports changes, so closing cannot drop
            // unsaved edits.
            CloseCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolCribStateManagerAdmin, HandlerType.OverlayDialog, true)
            {
                CanExecuteDelegate = x => !AreThereUnsavedChanges(),
                ExecuteDelegate = x => Close()
            };
        }

        public List<IAdminTabItem> Tabs { get; }

        public ICommand CloseCommand { get; }

        public IAdminTabItem SelectedTab
        {
            get { return mSelectedTab; }
            set
            {
                // The old tab is deselected and the new one takes this screen's selection, so a
                // tab chosen while the admin screen is hidden stays unselected.
                mSelectedTab.IsSelected = false;
                mSelectedTab = value;
                mSelectedTab.IsSelected = mIsSelected;
                OnPropertyChanged(nameof(SelectedTab));
            }
        }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                mIsSelected = value;
                // Passed on to the current tab only; the other tabs stay unselected.
                mSelectedTab.IsSelected = value;
            }
        }

        public bool AreThereUnsavedChanges()
        {
            return Tabs.Any(t => t.IsChanged);
        }

        private void Close()
        {
            Log.Write("Admin mode closed");
            // Tabs are disposed before the close callback runs.
            Tabs.ForEach(t => t.Dispose());
            mCloseCallback?.Invoke();
        }
    }
}
