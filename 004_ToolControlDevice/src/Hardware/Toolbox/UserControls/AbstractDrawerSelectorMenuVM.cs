/*
 * Base for drawer selection menus. The constructor builds one button per drawer, numbered from 1
 * up to the count in the first camera calibration entry. It keeps only the drawers the subclass
 * filter accepts and wires each button to the subclass launch method. A missing or empty
 * calibration set gives no drawers; when no button survives, a single do-nothing item shows the
 * no-items message.
 */
namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
	using System;
	using System.Linq;
	using ToolControlDevice.Hardware.CameraBoard;
	using ToolControlGUI.Shared;
	using ToolControlSystem.Enums;
	using GuiShared.ViewModels;

    public abstract class AbstractDrawerSelectorMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
	{
		protected AbstractDrawerSelectorMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware, string titleString, string noItemsMessage, ConditionLocations buttonLocation,
			bool hardwareMustSupportStateChange = true, bool hardwareCannotBeLoggingOut = true, bool hardwareMustSupportLogIn = true)
			: base(info, titleString)
		{
			mHardwareMustSupportLogIn = hardwareMustSupportLogIn;
			mHardwareMustSupportStateChange = hardwareMustSupportStateChange;
			mHardwareCannotBeLoggingOut = hardwareCannotBeLoggingOut;
			mToolboxHardware = toolboxHardware;
			mButtonLocation = buttonLocation;
			NoItemsMessage = noItemsMessage;
			int numDrawers = 0;

			var cameraCalibrationDataSet = mToolboxHardware?.HardwareLayer?.CameraCalibrationDataSet;

			if (cameraCalibrationDataSet != null && cameraCalibrationDataSet.Count > 0)
			{
				// Negative counts become zero.
				numDrawers = Math.Max(mToolboxHardware.HardwareLayer.CameraCalibrationDataSet[0].NumToolboxDrawers, 0);
			}

			// Safety check
			numDrawers = Math.Min(numDrawers, 14);

			for (var i = 1; i <= numDrawers; i++)
			{
				// Each button's lambda captures its own copy, because a for-loop variable is
				// shared across iterations and capturing i would give every button the final
				// value.
				var closureCopy = i;
				// The abstract filter runs inside this base constructor, before the subclass's own
				// constructor body, so an override can only rely on state set up before that
				// point.
				if (DrawerSelectFilter(closureCopy))
				{
					mMenuOptionsCollection.Add(new MainMenuItem(string.Format("{0} {1}", ToolControlSystem.LocalizedText.GUIStrings.Drawer, closureCopy), () => ButtonLaunchMethod(closureCopy), buttonLocation, info));
				}
			}

			if (mMenuOptionsCollection.Count == 0)
			{
				mMenuOptionsCollection.Add(new MainMenuItem(NoItemsMessage, () => { }, buttonLocation, info));
			}
		}
		protected abstract bool DrawerSelectFilter(int drawerNumber);

		protected abstract void ButtonLaunchMethod(int drawerNumber);

		protected ToolboxHardware mToolboxHardware;
		private readonly bool mHardwareMustSupportStateChange;
		private readonly bool mHardwareMustSupportLogIn;
		private readonly bool mHardwareCannotBeLoggingOut;

		private readonly ConditionLocations mButtonLocation;

		protected readonly string NoItemsMessage;
	}
}
