/*
 * Holds the locker's hardware interfaces and runs its shutdown sequence. Shutdown records a
 * power-off delay and a completion callback. It then either asks the system power controller to
 * cut power after that delay and finishes when the controller answers, or it finishes at once.
 * Finishing disposes and clears the mode, tag reader and power controller interfaces before it
 * reports a condition code to the callback. The class also hands out initializers for the whole
 * hardware and for the tag reader alone.
 */
using System;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Commands;
using ToolControlDevice.Hardware.Commands;
using GuiShared.Device.Hardware.DoorStatus;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using GuiShared.Device.Hardware.BatteryControlBoard;

namespace ToolControlDevice.Hardware.Locker
{
	/// <summary>
	/// DoorStatusInterface is not declared here, so the DoorStateMonitor reads it through the
	/// inherited interface.
	/// </summary>
	public interface ILockerHAL : ILockerHalBatteryControlBoard
	{
		IHardwareCommandExecuter SetSystemModeInterface { get; set; }
		ITagReader TagReaderInterface { get; set; }
		void Shutdown(int removePowerSeconds, bool emergencyShutdown, Action<ConditionCodes> callback);

		IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters);
		IHardwareInitializer GetTagReaderInitializer(WcfDeviceParameters deviceParameters);
	}

	public class HwAbstractionLayer : ILockerHAL
	{
		public IBatteryStatusProvider BatteryStatusInterface { get; set; }
		public IDoorStatusProvider DoorStatusInterface { get; set; }
		public IHardwareCommandExecuter SystemPowerControllerInterface { get; set; }
		public IHardwareCommandExecuter SetSystemModeInterface { get; set; }
		public ITagReader TagReaderInterface { get; set; }

		private Action<ConditionCodes> mDisposeCallback;
		private int mRemovePowerAtShutdownTimeout;

		public void Shutdown(int removePowerSeconds, bool emergencyShutdown, Action<ConditionCodes> callback)
		{
			mRemovePowerAtShutdownTimeout = removePowerSeconds;
			mDisposeCallback = callback;
			PullThePlugIfNeeded(ConditionCodes.no_error);
		}
		private void PullThePlugIfNeeded(ConditionCodes result)
		{
			// Power removal needs both a positive delay and a controller. Shutdown(30, ...) with a
			// controller sends a 30-second power-off command and waits for its reply. Shutdown(0,
			// ...) or a missing controller goes straight to disposal with no_error.
			if (mRemovePowerAtShutdownTimeout > 0 && SystemPowerControllerInterface != null)
			{
				Log.Write(string.Format("Telling system power controller to remove power in {0} seconds", mRemovePowerAtShutdownTimeout));
				SystemPowerControllerInterface.SendCommandToDevice(
					new PowerOffCommand(mRemovePowerAtShutdownTimeout, OnPlugPullCommandResponse));
			}
			else
			{
				FinishDisposeInternalHardware(result);
			}
		}
		private void OnPlugPullCommandResponse(CommandResults result)
		{
			var condition = ConditionCodes.no_error;
			// Any command result other than no_error is reported to the callback as
			// auto_locker_boot_status_query_failed, and disposal still goes ahead.
			if (result != CommandResults.no_error)
			{
				condition = ConditionCodes.auto_locker_boot_status_query_failed;
			}
			FinishDisposeInternalHardware(condition);
		}

		private void FinishDisposeInternalHardware(ConditionCodes result)
		{
			if (SetSystemModeInterface != null)
			{
				SetSystemModeInterface.Dispose();
				SetSystemModeInterface = null;
			}
			if (TagReaderInterface != null)
			{
				TagReaderInterface.Dispose();
				TagReaderInterface = null;
			}
			// The power controller is released last, after any power-off reply has arrived, and
			// the callback runs only after all three interfaces have been handled.
			DisposeBattery();
			mDisposeCallback?.Invoke(result);
		}
		private void DisposeBattery()
		{
			if (SystemPowerControllerInterface != null)
			{
				SystemPowerControllerInterface.Dispose();
				SystemPowerControllerInterface = null;
			}
		}

		public IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters)
		{
			return new Initializer(this, deviceParameters);
		}

		public IHardwareInitializer GetTagReaderInitializer(WcfDeviceParameters deviceParameters)
		{
			return new ToolControlDevice.Hardware.RfidReaders.ThingMagicReader.Initializer(this, deviceParameters.RfidReadTimeMilliSecs, deviceParameters.RfidReaderConfig);
		}
	}
}
