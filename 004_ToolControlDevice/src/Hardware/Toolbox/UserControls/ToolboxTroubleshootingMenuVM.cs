/*
 * Builds the toolbox troubleshooting menu: lock diagnostics, a calibration submenu, drawer
 * retraining, archive image diagnostics, ROI scaling diagnostics, and three shared service
 * entries. Most entries are limited to technicians, and the wrapped-access ones also run a
 * precondition check before launching. The lock diagnostics and calibration buttons come from
 * static factories, so other code can reuse them. The lock-fail dialog, for example, runs the lock
 * diagnostics button's SelectCommand directly.
 */
using System;
using ToolControlDevice.Hardware.Toolbox.Camera_Calibration;
using ToolControlDevice.Hardware.Toolbox.DrawerImageDiagnostics;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlGUI.Shared;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlGUI;
using ToolControlDevice.Hardware.Toolbox.LockDiagnostics;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{

    public class ToolboxTroubleshootingMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        private readonly ToolboxHardware mToolboxHardware;

        public ToolboxTroubleshootingMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware) : base(info, GUIStrings.Troubleshooting)
        {
            mToolboxHardware = toolboxHardware;
            mMenuOptionsCollection.Add(GetLockDiagnosticsMenuButton(mDeviceInfo, mToolboxHardware));            
            mMenuOptionsCollection.Add(GetCameraCalibrationMenuButton(mDeviceInfo, mToolboxHardware));
            // Retraining uses a plain menu item, so the drawer selector opens without a
            // precondition check or completion callback.
            mMenuOptionsCollection.Add(new GuiShared.ViewModels.MainMenuItem(GUIStrings.RetrainDrawer, Permissions.Technician, info,
                () =>
                {
                    AbstractOverlayVM retrainDrawerSelector = new DrawerRetrainSelectorMenuVM(mDeviceInfo, mToolboxHardware);
                    retrainDrawerSelector.Launch();
                },
                ConditionLocations.Locked_Object500
            ));

            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ArchiveImage + ": " + GUIStrings.Diagnostics, info, Permissions.Technician, ConditionLocations.Locked_Object658,
                 cb =>
                 {
                     AbstractOverlayVM diagnostics = new DrawerImageDiagnosticsVM(mToolboxHardware, info, cb);
                     diagnostics.Launch();
                 },
                 () => DrawerImageDiagnosticsVM.PreConditionCheck(mToolboxHardware)
           ));

            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.RoiScalingDiagnosticsButton, info, Permissions.Technician, ConditionLocations.Locked_Object849,
                cb =>
                {
                    // The list of valid drawer numbers is computed when the button is pressed, not
                    // when the menu is built, so it reflects the state at launch.
                    AbstractOverlayVM roiDiagnostics = new DrawerRoiCorrectionVM(info, DrawerRoiCorrectionVM.GetListOfValidDrawerNumbers(info), cb);
                    roiDiagnostics.Launch();
                },
                () => DrawerRoiCorrectionVM.PreConditionCheck(mToolboxHardware)
                ));

            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateServiceDiagnosticsWrappedAccessMenuItem(info));
            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateAllowRemoteSupportItem(info));
            mMenuOptionsCollection.Add(MainMenuItemFactory.CreateForceReinitItem(info));

        }

        /// <summary>
        /// Passes no Permissions argument, unlike the other entries; the calibration submenu it
        /// opens still gates each of its own items to technicians.
        /// </summary>
        public static IMenuButtonProvider GetCameraCalibrationMenuButton(IDeviceInfo info, ToolboxHardware toolboxHardware)
        {
            return new MainMenuItem(GUIStrings.ToolboxCalibration, () =>

            {
                AbstractOverlayVM toolboxCalibrationMenu = new ToolboxCalibrationMenuVM(info, toolboxHardware);
                toolboxCalibrationMenu.Launch();
            },
            ConditionLocations.Locked_Object680, info);
        }
        /// <summary>
        /// The optional chainedCallback is handed to the wrapped-access item; the lock-fail dialog
        /// calls this without one and runs SelectCommand itself.
        /// </summary>
        public static IMenuButtonProvider GetLockDiagnosticsMenuButton(IDeviceInfo info, ToolboxHardware toolboxHardware, Action chainedCallback = null)
        {
            return new MenuItemWrappedAccess(GUIStrings.Lock + ": " + GUIStrings.Diagnostics, info, Permissions.Technician, ConditionLocations.Locked_Object14,
                cb =>
                {
                    AbstractOverlayBaseVM lockDiagnosticsVm = new LockDiagnosticsVM(info, toolboxHardware, cb);
                    lockDiagnosticsVm.Launch();
                },
                () => LockDiagnosticsVM.PreConditionCheck(toolboxHardware), chainedCallback
            );
        }
    }
}
