/*
 * Drawer selector menu that starts calibration of one chosen drawer. Every drawer passes the
 * filter, so all drawers are offered. Finishing the calibration, finishing the menu or cancelling
 * it runs the base handling first and then reports back through the optional callback, which
 * receives null.
 */
using ToolControlDevice.Hardware.Toolbox.Camera_Calibration;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{

    public class SingleDrawerRecalSelectorMenuVM : AbstractDrawerSelectorMenuVM
    {
        private readonly System.Action<object> mCallback;

        public SingleDrawerRecalSelectorMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware, System.Action<object> callback) : base(info, toolboxHardware, GUIStrings.ToolboxCalibration + ": " + GUIStrings.Full, GUIStrings.NoneAvailable, ConditionLocations.Locked_Object377, true, true, false)
        {
            mCallback = callback;
        }

        protected override void ButtonLaunchMethod(int drawerNumber)
        {
            // The calibration object is not kept; its completion callback routes into
            // FinishCommandExecute, which in turn fires mCallback.
            Hardware.Toolbox.Camera_Calibration.SingleDrawerCalibration manager = new SingleDrawerCalibration(drawerNumber, mDeviceInfo, mToolboxHardware, x => FinishCommandExecute());
        }
        protected override void FinishCommandExecute()
        {
            base.FinishCommandExecute();
            mCallback?.Invoke(null);
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(null);
        }

        protected override bool DrawerSelectFilter(int drawerNumber)
        {
            return true;
        }
    }
}
