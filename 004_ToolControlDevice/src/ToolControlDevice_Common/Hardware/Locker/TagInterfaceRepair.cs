/*
 * Drives an overlay that recovers the RFID tag reader. Activate disposes the current reader,
 * obtains a fresh reader initializer from the hardware layer and relays its status messages into
 * CurrentStatus. When the initializer reports a result, the outcome is logged and the device
 * status updated. On failure an error overlay is shown. The overlay then closes before the
 * caller's callback receives true or false.
 */
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;

using System;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Locker
{
	public class TagInterfaceRepair : AbstractOverlayVM
	{
		private readonly ILockerHAL mHal;
		private readonly Action<bool> mResultCallback;
		private IHardwareInitializer mInitializer;
		private string mCurrentStatus = string.Empty;
		private readonly IDeviceInfo mInfo;

		public string MainTitle { get; }
		public string CurrentStatus
		{
			get { return mCurrentStatus; }
			set
			{
				mCurrentStatus = value;
				OnPropertyChanged(nameof(CurrentStatus));
			}
		}

		public TagInterfaceRepair(IDeviceInfo info, ILockerHAL hal, Action<bool> resultCallback)
			: base(info)
		{
			MainTitle = GUIStrings.RfidReaderRecoveryMessage;
			mHal = hal;
			mResultCallback = resultCallback;
			mInfo = info;
		}

		public override void Activate()
		{
			if (mHal.TagReaderInterface != null)
			{
				mHal.TagReaderInterface.Dispose();
				mHal.TagReaderInterface = null;
			}
			mInitializer = mHal.GetTagReaderInitializer(mInfo.DeviceParameters);
			mInitializer.StatusUpdated += OnStatusUpdated;
			mInitializer.Start(OnReaderInitializationResult);
		}

		private void OnStatusUpdated(string status)
		{
			CurrentStatus = status;
		}
		private void OnReaderInitializationResult(ConditionInfo result)
		{
			// Unsubscribing first keeps any later status messages from this initializer out of the
			// view.
			mInitializer.StatusUpdated -= OnStatusUpdated;
			bool isSuccess = (result.Condition == ConditionCodes.no_error);
			mInfo.SaveEventLogToDatabase(ToolControlSystem.EventLog.Events.SystemLogBuilder.RfidReaderReset(mInfo.EventInfo,
				isSuccess ? GUIStrings.Success : GUIStrings.Failed));
			// The state flag passed for deviceTagInterfaceFailure is true only when
			// reinitialization failed. Reading ToolId.Value requires the device to have a tool id.
			DeviceStatusHelper.UpdateDeviceStatusState(!isSuccess, ToolStatuses.deviceTagInterfaceFailure, mInfo, mInfo.Device.ToolId.Value, true, true);
			if (!isSuccess)
			{
				// The error overlay keeps the original condition code but reports it under the
				// HWAbstractionReaderFailure location.
				var newResult = new ConditionInfo(result.Condition, ConditionLocations.HWAbstractionReaderFailure);
				new GuiShared.ViewModels.ErrorMessageOverlayVM(newResult, mInfo).Launch();
			}
			OnFinished();
			mResultCallback?.Invoke(isSuccess);
		}
	}
}
