/*
 * Mirrors the locker door's closed and locked state as bindable properties. After construction,
 * HardwareLayerInitialized must be called to subscribe to the hardware's door status events. Each
 * event copies both flags through the device's error handler, and Dispose removes the
 * subscription.
 */
using System;
using Common;
using GuiShared;
using GuiShared.Device.Hardware;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
	public class DoorStateMonitor : NotifyPropertyChangedBase, IDisposable
	{
		private readonly IDeviceInfo mInfo;
		/// <summary>
		/// Both flags start true, so the door reads as closed and locked until the first status
		/// event arrives.
		/// </summary>
		private bool mIsClosed = true;
		private bool mIsLocked = true;

		public bool IsClosed
		{
			get { return mIsClosed; }
			set
			{
				if (mIsClosed != value)
				{
					mIsClosed = value;
					OnPropertyChanged(nameof(IsClosed));
				}
			}
		}
		public bool IsLocked
		{
			get { return mIsLocked; }
			set
			{
				if (mIsLocked != value)
				{
					mIsLocked = value;
					OnPropertyChanged(nameof(IsLocked));
				}
			}
		}

		private ILockerHAL mHardwareLayer;

		public DoorStateMonitor(IDeviceInfo info)
		{
			mInfo = info;
		}

		public void HardwareLayerInitialized(ILockerHAL hardwareLayer)
		{
			mHardwareLayer = hardwareLayer;
			if (mHardwareLayer.DoorStatusInterface != null)
			{
				mHardwareLayer.DoorStatusInterface.DoorStatusUpdated +=
					OnDoorStatusUpdatedEvent;
			}
		}

		public void Dispose()
		{
			if (mHardwareLayer?.DoorStatusInterface != null)
			{
				mHardwareLayer.DoorStatusInterface.DoorStatusUpdated -= OnDoorStatusUpdatedEvent;
			}
		}

		private void OnDoorStatusUpdatedEvent(DoorStatusData newStatus)
		{
			// The update runs inside a delegate built by the error handler factory under the
			// HWAbstractionException location and is invoked at once. The setters notify only when
			// a value differs, so repeated identical reports raise no change events.
			mInfo.ErrorHandlerFactory.Get(() =>
			{
				IsClosed = newStatus.IsClosed;
				IsLocked = newStatus.IsLocked;
			}, ConditionLocations.HWAbstractionException)();
		}
	}
}
