/*
 * Activate subscribes to the initializer's status updates and starts it on a background task, and
 * each status is mirrored into Status for the view. Whether the initializer finishes or the
 * background task reports an error, OnInitializerFinished unsubscribes, calls OnFinished and
 * passes the result to the caller's callback.
 */
using System;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware
{
    //  Covers the screen while a hardware start runs, shows the steps it reports, and hands on its result when it is done
    public class HardwareInitializerOverlayVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        private readonly IHardwareInitializer mInitializer;
        private readonly Action<ConditionInfo> mCallback;

        public HardwareInitializerOverlayVM(IHardwareInitializer initializer, Action<ConditionInfo> callback, string message, string serialNumber, IDisplayManagerBase info)
            : base(info, 0, null)
        {
            mInitializer = initializer;
            mCallback = callback;
            WaitMessage = message;
            SerialNumber = serialNumber;
        }

        public string WaitMessage { get; }
        public string SerialNumber { get; }
        public string Status { get; private set; }

        public override void Activate()
        {
            base.Activate();
            // Subscribing before the start means no early status report is missed.
            mInitializer.StatusUpdated += OnStatusUpdated;
            // OnInitializerFinished serves both as the background task's error callback and as the
            // initializer's completion callback, so either path ends the overlay the same way.
            ErrorHandlerFactory.BackgroundTaskWithErrorCallback(ConditionLocations.AutoCribInitFailed, OnInitializerFinished, () => mInitializer.Start(OnInitializerFinished));
        }

        private void OnStatusUpdated(string status)
        {
            Status = status;
            // Status has a private setter without notification, so the change is raised by hand
            // for the view's binding.
            OnPropertyChanged(nameof(Status));
        }

        private void OnInitializerFinished(ConditionInfo result)
        {
            mInitializer.StatusUpdated -= OnStatusUpdated;
            OnFinished();
            mCallback?.Invoke(result);
        }
    }
}
