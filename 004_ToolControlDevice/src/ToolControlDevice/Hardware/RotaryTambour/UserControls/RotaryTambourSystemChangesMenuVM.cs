/*
 * Builds the system-changes menu for a rotary tambour device. It holds service connection, column
 * browsing, bin adding, two shelf install demos and tool import. A locker-hub submenu is added
 * only when the hardware layer reports one attached. The last entry shows the current flex hub
 * setting and writes the chosen value to the device parameters in the database. As the prompt
 * says, the new value takes effect only after a restart.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    class RotaryTambourSystemChangesMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        public RotaryTambourSystemChangesMenuVM(IDeviceInfo deviceInfo, RotaryTambourHardware rotaryTambourHardware) : base(deviceInfo, GUIStrings.SystemChanges)
        {
            mHardware = rotaryTambourHardware;
            mMenuOptionsCollection.Add(MainMenuVM.GetChangeServiceConnectionMenuButton(deviceInfo));
            // Browse and bin add are wrapped with the add/remove/modify permission, and each
            // launched VM receives the wrapper's callback.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess("Browse", deviceInfo, Permissions.AddRemoveModifyToolsBinsEtc,
                ConditionLocations.TCT_Dev_Rt_RotaryTambourSystemChangesMenuVM, cb =>
                {
                    new BinNavigationVM(deviceInfo, cb, title: "*Browse Columns").Launch();
                }));
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.BinAddMenuText, deviceInfo, Permissions.AddRemoveModifyToolsBinsEtc, ConditionLocations.TCT_Dev_Rt_RotaryTambourSystemChangesMenuVM2,
                cb =>
                {
                    new BinAddVM(deviceInfo, cb).Start();
                }));
            // The two shelf install entries differ only in their column argument: none here, and
            // install-ordered columns from GetAltSortColumns in the next entry.
            mMenuOptionsCollection.Add(new MainMenuItem("Shelf install (demo)", () =>
            {
                new ShelfInstallBinNavigationVM(deviceInfo, null, "Shelf install demo").Launch();
            }, ToolControlSystem.Enums.ConditionLocations.TCT_Dev_Rt_Usercontrols_RotaryTambourSystemChangesMenuVM, deviceInfo));
            mMenuOptionsCollection.Add(new MainMenuItem("Shelf install (alt sort)", () =>
            {
                new ShelfInstallBinNavigationVM(deviceInfo, GetAltSortColumns(), "Shelf install demo, alt sort").Launch();
            }, ToolControlSystem.Enums.ConditionLocations.TCT_Dev_Rt_Usercontrols_RotaryTambourSystemChangesMenuVM2, deviceInfo));
            mMenuOptionsCollection.Add(MainMenuVM.GetImportToolsMenuButton(deviceInfo));
            // Checked once at construction, so the locker-hub entry appears only if a hub is
            // attached when the menu is built.
            if (mHardware.HardwareLayer.LockerHubAttached)
            {
                mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.SystemChanges + ": " + GUIStrings.LockerHub, () => { new LockerHubSystemChangesMenuVM(deviceInfo, mHardware, true).Launch(); },
                    ToolControlSystem.Enums.ConditionLocations.TCT_Dev_Rt_RotaryTambourSystemChanges, deviceInfo));
            }
            mMenuOptionsCollection.Add(new MainMenuItem("*Set Attached Flexhub", Permissions.AddRemoveModifyToolsBinsEtc, deviceInfo, () =>
            {
                new DialogOverlayVM($"Flexhub enabled is {mDeviceInfo.DeviceParameters.HasLockerHub}. Select new value and restart for changes to take effect.", mDeviceInfo,
                    OnLockerHubEnableSet, "Enabled", "Disabled").Launch();
            }, ToolControlSystem.Enums.ConditionLocations.TCT_Dev_Rt_RotaryTambourSystemChangesMenuVM3));
        }

        /// <summary>
        /// Opens a connection for this call and updates only the HasLockerHub parameter. The
        /// in-memory DeviceParameters are not changed here.
        /// </summary>
        private void OnLockerHubEnableSet(bool isEnabled)
        {
            Log.Write($"Setting HasLockerHub to {isEnabled}");
            using (var conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                conn.Open();
                var dp = new DeviceParametersDb(conn);
                dp.UpdateSingleParameter(ToolControlSystem.Enums.ParameterNamesDevice.HasLockerHub, valueBoolean: isEnabled);
            }
        }
        /// <summary>
        /// Use one of the alt sorts when demoing this to clients. The idea is to match what their system will likely use in the long term
        /// </summary>
        private List<ColumnDisplay> GetAltSortColumns()
        {
            // Builds column displays from the locker-hub tool list's inventory, then orders them
            // with the install-order comparer.
            var toolList = mDeviceInfo.HardwareLayer?.ToolListManager as LockerHubToolListVM;
            var comparer = new ColumnDisplayInstallOrderComparer();
            var columns = ColumnDisplay.RotaryTambourDisplayBuilder(Info, toolList.ToolInventory.ToList());
            return columns.OrderBy(t => t, comparer).ToList();
        }

        private readonly RotaryTambourHardware mHardware;
    }
}
