/*
 * Builds a technician-only menu of six calibration and configuration entries. Each entry pairs a
 * label, the Technician permission and a condition location with a launch action and a
 * precondition check on the toolbox hardware. The launch action receives a callback cb that is
 * handed to the started calibration or editor so it can report when it ends. Some entries run just
 * by constructing an object, while others build an overlay and call Launch on it.
 */
using ToolControlDevice.Hardware.Toolbox.Camera_Calibration;
using ToolControlDevice.Hardware.Toolbox.Camera_Calibration.CameraChipConfig;
using ToolControlDevice.Hardware.Toolbox.Camera_Calibration.ColorTagConfig;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlGUI.Shared;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class ToolboxCalibrationMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {

        public ToolboxCalibrationMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware) : base(info, GUIStrings.ToolboxCalibration)
        {
            // Full calibration is started by construction alone; no Launch call is made and the
            // object is not stored.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ToolboxCalibration + ": " + GUIStrings.Full, info, Permissions.Technician,
                    ConditionLocations.Locked_Object475,
                 cb => new FullCalibration(info, toolboxHardware, cb),
                    () => FullCalibration.PreConditionCheck(toolboxHardware)
                  ));

            // Opens the drawer selector overlay; the selector invokes cb once calibration finishes
            // or the selector is cancelled.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ToolboxCalibration + ": " + GUIStrings.SingleDrawer, info, Permissions.Technician,
             ConditionLocations.Locked_Object499,
             cb =>
             {
                 AbstractOverlayVM recalibrateDrawer = new SingleDrawerRecalSelectorMenuVM(mDeviceInfo, toolboxHardware, cb);
                 recalibrateDrawer.Launch();
             },
             () => SingleDrawerCalibration.PreConditionCheck(toolboxHardware)
           ));
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ToolboxCalibration + ": " + GUIStrings.WhiteBalance, info, Permissions.Technician,
             ConditionLocations.Locked_Object681,
             cb => new WhiteBalanceOnlyCalibration(mDeviceInfo, toolboxHardware, cb),
             () => WhiteBalanceOnlyCalibration.PreConditionCheck(toolboxHardware)
           ));
            // Launches the camera chip configuration editor as an overlay and passes cb on to it.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ToolboxCalibration + ": " + GUIStrings.CameraChipConfiguration, info, Permissions.Technician,
                ConditionLocations.Locked_Object1401,
                cb =>
                {
                    AbstractOverlayVM changeFoam = new CameraChipConfigEditVM(mDeviceInfo, toolboxHardware, cb);
                    changeFoam.Launch();
                },
                () => CameraChipConfigEditVM.PreConditionCheck(toolboxHardware)
            ));
            // As with full calibration, constructing the manager is the entire launch step;
            // nothing else holds a reference to it.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ToolboxCalibration + ": " + GUIStrings.AllCameras, info, Permissions.Technician,
                ConditionLocations.Locked_Object1411,
                cb =>
                {
                    new AllCameraViewsManager(mDeviceInfo, toolboxHardware, cb);
                },
                () => AllCameraViewsManager.PreConditionCheck(toolboxHardware)
            ));
            // Color ID tag settings are listed here beside calibration and use the same Technician
            // gating and hardware precondition.
            mMenuOptionsCollection.Add(new MenuItemWrappedAccess(GUIStrings.ColorIdTag + ": " + GUIStrings.Settings, info, Permissions.Technician,
                ConditionLocations.Locked_Object1567,
                cb =>
                {
                    AbstractOverlayVM editor = new ColorTagBinEditorVM(mDeviceInfo, toolboxHardware, cb);
                    editor.Launch();
                },
                () => ColorTagBinEditorVM.PreConditionCheck(toolboxHardware)
            ));
        }
    }
}
