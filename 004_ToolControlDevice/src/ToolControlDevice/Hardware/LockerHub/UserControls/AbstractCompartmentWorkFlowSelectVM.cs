/*
 * Exposes one command per work flow for the view, each built by CreateCommand with its own enable
 * rule and start action. The issue, return, restock and verification state managers come from
 * abstract factory methods, so each hardware supplies its own. Drop-off and delivery use shared
 * managers and are enabled only when the subclass supports drop-off bags and has drop
 * compartments. Audit is routed to the device's hardware layer when that layer is an
 * AbstractDeviceStateManager. Log out calls back to the owner instead of starting a work flow.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.LockerHub.Delivery;
using ToolControlDevice.Hardware.LockerHub.DropOff;
using ToolControlDevice.Hardware.LockerHub.Issue;
using ToolControlDevice.Hardware.LockerHub.Restock;
using ToolControlDevice.Hardware.LockerHub.Return;
using ToolControlDevice.Hardware.LockerHub.Verifications;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    //  The compartment work flows open to the employee logged in at a locker hub or tambour: issue, return, restock, verify,
    //  drop-off and delivery where the hub takes bags, audit and log out; each work flow runs in the background, the hardware's subclass makes it
    public abstract class AbstractCompartmentWorkFlowSelectVM : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Supplies the employee for return and drop-off, and the full log-in info for drop-off.
        /// </summary>
        protected readonly WcfDropOffDeviceLogInInfo mCurrentLoggedInInfo;
        private readonly ToolDisplayCache mToolDisplayCache;
        private readonly Action mLogOutCallback;

        protected AbstractCompartmentWorkFlowSelectVM(IDeviceInfo info, ToolDisplayCache cache, WcfDropOffDeviceLogInInfo loggedInInfo, Action logOutCallback)
        {
            TheDeviceInfo = info;
            mToolDisplayCache = cache;
            mCurrentLoggedInInfo = loggedInInfo;
            mLogOutCallback = logOutCallback;

            // Issue, return and verification are always enabled.
            IssueCommand = CreateCommand(() => true,
                () => GetToolIssueStateManager(TheDeviceInfo, mToolDisplayCache).Start());
            ReturnCommand = CreateCommand(() => true,
                () => GetToolReturnStateManager(TheDeviceInfo, mToolDisplayCache, mCurrentLoggedInInfo.Employee).Start());
            // By default this is enabled only when the subclass reports inventory compartments;
            // subclasses may override the rule.
            RestockCommand = CreateCommand(() => RestockCanExecute,
                () => GetRestockStateManager(TheDeviceInfo, mToolDisplayCache).Start());
            VerifyCommand = CreateCommand(() => true,
                () => GetVerificationStateManager(TheDeviceInfo).Start());
            // Evaluated on every CanExecute query; because of the short-circuit, the compartment
            // check runs only when drop-off bags are supported.
            DropOffCommand = CreateCommand(() => SupportsDropOffBags && CheckHasDropCompartments(),
                () => new DropOffStateManager(TheDeviceInfo, mToolDisplayCache, mCurrentLoggedInInfo, mCurrentLoggedInInfo.Employee).Start());
            DeliverCommand = CreateCommand(() => SupportsDropOffBags && CheckHasDropCompartments(),
                () => new DeliveryStateManager(TheDeviceInfo, mToolDisplayCache).Start());
            AuditCommand = CreateCommand(() => SupportsAudit, StartAudit);
            // Log out is always enabled; with no callback it does nothing.
            LogOutCommand = CreateCommand(() => true, () => mLogOutCallback?.Invoke());
        }

        public IDeviceInfo TheDeviceInfo { get; }

        public ICommand IssueCommand { get; }
        public ICommand ReturnCommand { get; }
        public ICommand RestockCommand { get; }
        public ICommand VerifyCommand { get; }
        public ICommand DropOffCommand { get; }
        public ICommand DeliverCommand { get; }
        public ICommand AuditCommand { get; }

        //  tools in process wait for the employee logged in
        public bool HasToolsForReceive => CheckHasToolsForReceive();
        public ICommand LogOutCommand { get; }

        protected virtual bool SupportsAudit => false;
        protected virtual bool SupportsDropOffBags => false;
        protected virtual bool RestockCanExecute => CheckHasInventoryCompartments();

        protected abstract bool CheckHasDropCompartments();
        protected abstract bool CheckHasInventoryCompartments();
        protected abstract bool CheckHasToolsForReceive();

        protected abstract AbstractToolReturnStateManager GetToolReturnStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, WcfEmployee targetEmployee, ToolDisplay preSelectedReturnTool = null);
        protected abstract AbstractToolIssueStateManager GetToolIssueStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, List<ToolDisplay> preSelectedTools = null);
        protected abstract VerificationStateManager GetVerificationStateManager(IDeviceInfo info);
        protected abstract AbstractToolRestockStateManager GetRestockStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache);

        private void StartAudit()
        {
            // A hardware layer that is null or not an AbstractDeviceStateManager yields
            // AuditNotSupported; any result other than NoError is only logged here, and nothing is
            // shown.
            var result = (TheDeviceInfo.HardwareLayer as AbstractDeviceStateManager)?.StartAudit() ?? ConditionCodes.AuditNotSupported;
            if (result != ConditionCodes.NoError)
            {
                Log.Write(Log.Type.Error, $"Audit not started: {result}");
            }
        }

        //  the work flow starts off the UI thread: its tasks wait on doors and screens
        private ICommand CreateCommand(Func<bool> canExecute, Action workFlow)
        {
            // Errors from a command go to the device's error handler factory, with the
            // work-flow-select location and feedback handling.
            return new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, ConditionLocations.LockerHubWorkFlowSelect, HandlerType.Feedback, true)
            {
                CanExecuteDelegate = x => canExecute(),
                ExecuteDelegate = x => ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.LockerHubWorkFlowSelect, TheDeviceInfo, workFlow)
            };
        }
    }
}
