/*
 * Drawer retraining menu. It offers only drawers that have a bypass file for this device's serial
 * number and opens the option overlay for the chosen drawer. It then turns the chosen flags into
 * either full camera training or a pocket signature training request.
 */
namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
	using System;
	using System.IO;
	using Common;
	using GuiShared;
	using ToolControl.Database;
	using ToolControlDevice.Hardware.Toolbox.DrawerTraining.SignatureTraining;
	using ToolControlDevice.Hardware.Toolbox.DrawerTraining.SignatureTrainerBGW;
	using ToolControlDevice.OverlayControls;
	using ToolControlSystem.Enums;
	using ToolControlSystem.FileTransfer;
	using ToolControlSystem.Wcf;

	public class DrawerRetrainSelectorMenuVM : AbstractDrawerSelectorMenuVM
	{
		public DrawerRetrainSelectorMenuVM(IDeviceInfo info, ToolboxHardware toolboxHardware)
			: base(info, toolboxHardware, ToolControlSystem.LocalizedText.GUIStrings.RetrainDrawer, ToolControlSystem.LocalizedText.GUIStrings.NoneAvailable, ConditionLocations.DrawerRetrainLaunch)
		{

		}

		/// <summary>
		/// Each option has its own bit (Absent 2, Present 4, TrainingImage 8, Cameras 16), so any
		/// combination can be tested with HasFlag.
		/// </summary>
		[Flags]
		public enum DrawerRetrainModes
		{
			None = 0,

			Absent = 1 << 1,
			Present = 1 << 2,
			TrainingImage = 1 << 3,

			Cameras = 1 << 4
		}

		private void OnModeSelectedCallback(DrawerRetrainModes selectedMode, int drawerNumber)
		{
			// None comes from cancel, and in that case this menu's FinishCommand is not run.
			if (selectedMode == DrawerRetrainModes.None)
			{
				Log.Write("No selected mode, cancelling");
				return;
			}

			Log.Write($"Launching training mode, drawer {drawerNumber} mode {selectedMode}");

			if (selectedMode.HasFlag(DrawerRetrainModes.Cameras))
			{
				new DrawerFoamTrainingOverlayVM(drawerNumber, false, mToolboxHardware.HardwareLayer, mDeviceInfo).Launch();
			}
			else
			{
				// Absent sets both markEmpty and hasStaticPockets; Present picks KITTING_PRESENT
				// as the correction target, otherwise INVENTORY_ABSENT is used.
				new DrawerFoamTrainingOverlayVM(new PocketSignatureTrainingRequest(drawerNumber,
						markEmpty: selectedMode.HasFlag(DrawerRetrainModes.Absent),
						correctionTargetStateIfPresent: selectedMode.HasFlag(DrawerRetrainModes.Present) ? ToolState.KITTING_PRESENT : ToolState.INVENTORY_ABSENT,
						updateTrainingImage: selectedMode.HasFlag(DrawerRetrainModes.TrainingImage),
						overwriteBackgroundImage: true,
						hasStaticPockets: selectedMode.HasFlag(DrawerRetrainModes.Absent),
						trainForToolIds: null),
						mToolboxHardware.HardwareLayer,
						mDeviceInfo).Launch();
			}

			// Runs after either training overlay has been launched.
			FinishCommand.Execute(null);
		}

		protected override void ButtonLaunchMethod(int drawerNumber)
		{
			new DrawerRetrainOptionsSelectVM(drawerNumber, mDeviceInfo, OnModeSelectedCallback).Launch();
		}

		protected override bool DrawerSelectFilter(int drawerNumber)
		{
			var fileTransferRequest = new WcfFileTransferRequest()
			{
				Type = FileTypes.DrawerBypass,
				TypeIndex = drawerNumber,
				SerialNumber = mDeviceInfo.Device.SerialNumber
			};

			// The bypass file path is located from the file type, drawer number and serial number,
			// and the drawer is listed only if that file exists.
			var bypassFileLocator = new FileTypesLocator(fileTransferRequest, null, false);

			return File.Exists(bypassFileLocator.FullPath);
		}
	}
}
