/*
 * View model for the overlay shown when a lock operation fails, offering up to five actions:
 * retry, cancel, diagnostics, shutdown and continue. Each command is enabled only while
 * ProcessIsActive is false, and all but Retry also need their Enable flag. Retry, Cancel and
 * Continue forward to the transition helper in mItem, Shutdown publishes a system shutdown
 * request, and Diagnostics opens the lock diagnostics menu item. Once a blocking action starts,
 * every command stays disabled until RetryCallback clears the flag; Close ends the overlay through
 * OnFinished.
 */
using System.Windows.Input;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class LockFailDialogVM : AbstractOverlayVM
    {
        /// <summary>
        /// Backing field for ProcessIsActive; while it is true, CommandCanExecute returns false and
        /// all five buttons are disabled.
        /// </summary>
        private bool mProcessIsActive;
        public ICommand RetryCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand DiagnosticsCommand { get; }
        public ICommand ShutdownCommand { get; }
        public ICommand ContinueCommand { get; }
        public bool ProcessIsActive
        {
            get => mProcessIsActive;
            set
            {
                mProcessIsActive = value;
                OnPropertyChanged(nameof(ProcessIsActive));
                // Forces commands to re-query CanExecute so the buttons reflect the new flag at
                // once instead of keeping a stale enabled state.
                ThreadHelper.RefreshCommandCanExecute();
            }
        }
        public string ErrorMessage { get; }

        public string RetryMessage { get; }
        public bool EnableShutdown { get; }
        public bool EnableDiagnostics { get; }
        public bool EnableContinue { get; }
        public bool EnableCancel { get; }
        public string DeviceInfo { get; }
        private readonly GuiShared.Device.Hardware.Interfaces.IDeviceChangeStateTransitionHelper mItem;
        private readonly IDeviceInfo mDeviceInfo;
        private readonly ToolboxHardware mToolboxHardware;
        private readonly bool mInvokeCancelWhenDiagnosticsLaunched;
        /// <summary>
        /// With the defaults, Cancel and Diagnostics are on, while Continue, Shutdown and
        /// cancel-after-diagnostics are off.
        /// </summary>
        public LockFailDialogVM(IDeviceInfo deviceInfo, string errorMessage, string retryMessage, GuiShared.Device.Hardware.Interfaces.IDeviceChangeStateTransitionHelper item,
            ToolboxHardware toolboxHardware, bool enableContinue = false, bool enableShutdown = false, bool enableCancel = true, bool invokeCancelWhenDiagnosticsLaunched = false, bool enableDiagnostics = true) : base(deviceInfo)
        {
            mDeviceInfo = deviceInfo;
            mToolboxHardware = toolboxHardware;
            mItem = item;
            ErrorMessage = errorMessage;
            RetryMessage = retryMessage;
            DeviceInfo = mDeviceInfo.IdAndTimeStamp(true);
            EnableContinue = enableContinue;
            // Diagnostics needs the hardware object, so it is forced off when none is given; for
            // example, enableDiagnostics true with toolboxHardware null gives false.
            EnableDiagnostics = enableDiagnostics && toolboxHardware != null;
            EnableShutdown = enableShutdown;
            EnableCancel = enableCancel;
            mInvokeCancelWhenDiagnosticsLaunched = invokeCancelWhenDiagnosticsLaunched;
            // Retry has no Enable flag, so it can run whenever no action is in progress.
            RetryCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.Locked_Object459, true)
            {
                CanExecuteDelegate = x => CommandCanExecute(),
                ExecuteDelegate = x => RetryCommandExecute()
            };
            CancelCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.Locked_Object460, true)
            {
                CanExecuteDelegate = x => CommandCanExecute() && EnableCancel,
                ExecuteDelegate = x => CancelCommandExecute()
            };
            DiagnosticsCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.Locked_Object462, true)
            {
                CanExecuteDelegate = x => CommandCanExecute() && EnableDiagnostics,
                ExecuteDelegate = x => DiagnosticsCommandExecute()
            };
            ShutdownCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.Locked_Object461, true)
            {
                CanExecuteDelegate = x => CommandCanExecute() && EnableShutdown,
                ExecuteDelegate = x => ShutdownCommandExecute()
            };
            ContinueCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.Locked_Object463, true)
            {
                CanExecuteDelegate = x => CommandCanExecute() && EnableContinue,
                ExecuteDelegate = x => ContinueCommandExecute()
            };
        }

        private bool CommandCanExecute()
        {
            return !ProcessIsActive;
        }

        private void RetryCommandExecute()
        {
            ProcessIsActive = true;
            mItem.Retry();
        }

        private void CancelCommandExecute()
        {
            ProcessIsActive = true;
            mItem.Cancel(false);
        }

        /// <summary>
        /// Does not set ProcessIsActive, so the other buttons stay usable while diagnostics is
        /// open; when the constructor flag asks for it, the failed transition is cancelled after
        /// the diagnostics menu item runs.
        /// </summary>
        private void DiagnosticsCommandExecute()
        {
            ToolboxTroubleshootingMenuVM.GetLockDiagnosticsMenuButton(mDeviceInfo, mToolboxHardware).SelectCommand.Execute(null);
            if (mInvokeCancelWhenDiagnosticsLaunched)
            {
                mItem.Cancel(false);
            }
        }

        private void ShutdownCommandExecute()
        {
            ProcessIsActive = true;
            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.ShutdownRequestEvent>().Publish(new GuiShared.ShutdownRequestInfo(ShutdownTypes.System, "Lock fail dialog"));
        }

        /// <summary>
        /// Takes the same path as Cancel but passes true instead of false to the helper's Cancel.
        /// </summary>
        private void ContinueCommandExecute()
        {
            ProcessIsActive = true;
            mItem.Cancel(true);
        }

        /// <summary>
        /// Clearing the flag re-enables every command whose Enable flag allows it, so another retry
        /// or choice can be made.
        /// </summary>
        public void RetryCallback()
        {
            ProcessIsActive = false;
        }

        public void Close()
        {
            OnFinished();
        }
    }
}
