/*
 * State manager for rotary tambour devices, built on the locker hub manager. It adds a device
 * status view model and a dashboard widget manager, and supplies a tambour-specific compartment
 * workflow screen. Init and error handling are the hub's, passed through unchanged.
 */
using System;
using System.Collections.Generic;
using ToolControlDevice.ToolCrib;
using ToolControlGUI;
using ToolControlGUI.Dashboard;
using GuiShared.Device;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.StateManagers
{
    public class RotaryTambourStateManager : LockerHubStateManager, IPortalStateManager
    {
        #region Constructor / Dispose / Setup

        public RotaryTambourStateManager(IDeviceInfo deviceInfo, bool testMode = false)
            : base(deviceInfo, testMode)
        {
            // The status predicate always returns true, and the widget manager starts out
            // selected.
            DeviceStatus = new DeviceStatusVM(deviceInfo, () => true, ConditionLocations.ROTARY_TAMBOUR_STATE_MANAGER_CONSTRUCTOR);
            WidgetManager = new WidgetManagerVM(deviceInfo, new WidgetFactoryDevice(deviceInfo), null);
            WidgetManager.IsSelected = true;
        }

        /// <summary>
        /// Disposes its own view models before handing over to the hub base's device cleanup.
        /// </summary>
        protected override void DeviceSpecificDispose()
        {
            WidgetManager?.Dispose();
            DeviceStatus?.Dispose();
            base.DeviceSpecificDispose();
        }

        #endregion

        #region Initialize / Login features

        protected override ToolControlDevice.Hardware.LockerHub.UserControls.AbstractCompartmentWorkFlowSelectVM GetCompartmentWorkFlowSelectVM(
            WcfDropOffDeviceLogInInfo loginInfo, Action logOutCallback)
        {
            // Uses the inventory list's display cache, so ToolListManager must have been built (a
            // database was available) before a compartment workflow is requested.
            return new Hardware.RotaryTambour.UserControls.RotaryTambourCompartmentWorkFlowSelectVM(mDeviceInfo, ToolListManager.ToolDisplayCache, loginInfo, logOutCallback);
        }

        protected override StateManagerStates OnInitHardwareResultSpecific(ConditionInfo result)
        {
            return base.OnInitHardwareResultSpecific(result);
        }

        public override void HandleInitializeError(ConditionInfo result, List<ConditionInfo> additionalConditions, bool isLogInAttempt, Action<ConditionCodes> resultCallback)
        {
            base.HandleInitializeError(result, additionalConditions, isLogInAttempt, resultCallback);
        }

        #endregion

        #region Properties

        public WidgetManagerVM WidgetManager { get; }
        public DeviceStatusVM DeviceStatus { get; }

        /// <summary>
        /// Explicit members map the inherited connection state and menu command onto
        /// IPortalStateManager.
        /// </summary>
        bool IPortalStateManager.IsConnectedToService => IsConnectedToService;

        System.Windows.Input.ICommand IPortalStateManager.MenuCommand => MenuCommand;

        #endregion
    }
}
