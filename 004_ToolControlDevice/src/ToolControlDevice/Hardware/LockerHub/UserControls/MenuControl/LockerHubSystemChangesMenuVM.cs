/*
 * Builds the locker hub system changes menu by adding buttons in order: service connection (only
 * outside the combined hardware screen), return door configuration, edit compartment and import
 * tools. The door configuration and edit compartment buttons both require the local config change
 * permission. Both run the same hardware precondition check before their process launches.
 */
using GuiShared.ViewModels;
using GuiShared.Events;
using ToolControlDevice.Hardware.LockerHub.CompartmentEdit;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlGUI;
using ToolControlHardware;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using static ToolControlSystem.LocalizedText.GUIStrings;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    internal class LockerHubSystemChangesMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        private readonly ILockerHubMainHw mLockerHubHardware;

        /// <summary>
        /// The menu title comes from the statically imported SystemChanges string.
        /// </summary>
        public LockerHubSystemChangesMenuVM(IDeviceInfo info, ILockerHubMainHw lockerHubHardware, bool launchedFromCombinedHardwareScreen) : base(info, SystemChanges)
        {
            mLockerHubHardware = lockerHubHardware;

            // Only show Change Service Connection menu if we're just in the regular locker hub mode and we
            // aren't showing this menu from the combined hardware screen (they have one change service 
            // connection option up above)
            if (!launchedFromCombinedHardwareScreen)
            {
                mMenuOptionsCollection.Add(MainMenuVM.GetChangeServiceConnectionMenuButton(info));
            }

            mMenuOptionsCollection.Add(GetDoorConfigurationButton(info, mLockerHubHardware));

            //Edit Compartment
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.EditCompartment,
                info,
                Permissions.LockerHubConfigChange_LocalWithPermission,
                ConditionLocations.ToolAccessHubConfigurationSelect_SystemMenu_12,
                cb => new CompartmentEditProcessVM(info, cb).Start(),
                () => FxConfigurationSelectVM.PreConditionCheck(lockerHubHardware)));

            mMenuOptionsCollection.Add(MainMenuVM.GetImportToolsMenuButton(info));
        }

        /// <summary>
        /// Public and static, so the door configuration button can be built without an instance of
        /// this menu.
        /// </summary>
        public static IMenuButtonProvider GetDoorConfigurationButton(IDeviceInfo info, ILockerHubMainHw lockerHubHardware)
        {
            // An empty label is used if the localized string is null.
            return new MenuItemWrappedAccess(GUIStrings.ToolReturnDoorConfiguration ?? "",
                info,
                Permissions.LockerHubConfigChange_LocalWithPermission,
                ConditionLocations.ToolAccessHubConfigurationSelect_SystemMenu_13,
                cb => new FxConfigurationSelectVM(info, lockerHubHardware, cb).Launch(),
                () => FxConfigurationSelectVM.PreConditionCheck(lockerHubHardware));
        }
    }
}
