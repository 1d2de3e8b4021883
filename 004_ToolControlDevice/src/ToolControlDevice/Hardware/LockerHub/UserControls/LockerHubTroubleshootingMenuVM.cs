/*
 * Builds the locker hub troubleshooting menu. Each entry pairs a permission and a condition
 * location with an action that launches its own view model, passing the menu's callback through.
 * Entries that launch a view model also carry a precondition check that is run against the same
 * hardware object. When the menu is opened from the combined hardware screen, the general service
 * diagnostics, remote support and forced reinit entries are left out.
 */
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlDevice.Hardware.LockerHub.Diagnostics;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlGUI;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
	public class LockerHubTroubleshootingMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
	{
		private readonly ILockerHubMainHw mLockerHubHardware;

		public LockerHubTroubleshootingMenuVM(IDeviceInfo info, ILockerHubMainHw lockerHubHardware, bool launchedFromCombinedHardwareScreen) : base(info, GUIStrings.Troubleshooting, null)
		{
			mLockerHubHardware = lockerHubHardware;

			mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.Diagnostics, info, Permissions.LockerHubDiagnostics_Menu_Button, ConditionLocations.InDiagnosticsMenu, cb =>
			{
				new LockerHubDiagnosticsVM(info, mLockerHubHardware, cb).Launch();
			}, LockerHubDiagnosticsVM.PreConditionCheck));

			mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.FxDoorWontCloseDiagnosticsTitle, info, Permissions.LockerHubDiagnostics_Menu_Button, ConditionLocations.InFXDoorTroubleShootMainVM, cb =>
			{
				new FxDoorNoCloseTroubleshootingVM(info, mLockerHubHardware, cb).Launch();
			}, () => FxDoorNoCloseTroubleshootingVM.PreConditionCheck(mLockerHubHardware)));

			if (!launchedFromCombinedHardwareScreen)
			{
				mMenuOptionsCollection.Add(MainMenuItemFactory.CreateServiceDiagnosticsWrappedAccessMenuItem(info));
			}

			// FxSetup and SetupInfo may be null. In that case the null-conditional chain passes
			// null compartment displays and null module items to the assigner and its precondition
			// check.
			mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.FxLatchAddressAssignment, info, Permissions.EditLockerHub_Menu_Button, ConditionLocations.InEditLockerHub,
				cb => new FxLatchAssignerVM(info, mLockerHubHardware.FxSetup?.CompartmentDisplays, mLockerHubHardware, cb, true).Launch(),
				() => FxLatchAssignerVM.PreConditionCheck(mLockerHubHardware, mLockerHubHardware.FxSetup?.SetupInfo?.ModuleItems)));

			if (!launchedFromCombinedHardwareScreen)
			{
				mMenuOptionsCollection.Add(MainMenuItemFactory.CreateAllowRemoteSupportItem(info));
				mMenuOptionsCollection.Add(MainMenuItemFactory.CreateForceReinitItem(info));
			}
		}
	}
}
