/*
 * Runs a locker hub device on the shared device state manager: Setup creates the hub's tool list
 * when the database is available, and each update of that list relights the door LEDs through
 * OnToolListUpdated. Hardware initialization builds the door view from the hub's setup and lights
 * the doors if it succeeded. A login opens the compartment work flow selection in an overlay, and
 * both the overlay's close and the view model's log out callback request the log out state.
 * Logging out closes that overlay, disposes any running audit, relights the doors and reports
 * success at once, with no hardware call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared.Device;
using GuiShared.Device.Login;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.LockerHub.Audit;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.StateManagers
{
    //  The locker hub: its tools and tools in process, its doors on the screen with their LEDs showing what each compartment holds;
    //  an employee logged in gets the compartment work flows, an audit goes compartment by compartment
    public class LockerHubStateManager : AbstractDeviceStateManager
    {
        /// <summary>
        /// The overlay holding CompartmentWorkFlowSelect while an employee is logged in; it is null
        /// otherwise, so CloseCompartmentWorkFlowSelect can run more than once.
        /// </summary>
        private StandardOverlayVM mWorkFlowOverlay;
        /// <summary>
        /// The running audit, if any; StartAudit replaces it and log out disposes it.
        /// </summary>
        private LockerHubAuditManager mAuditManager;

        /// <summary>
        /// Same as the two-argument constructor with testMode false.
        /// </summary>
        public LockerHubStateManager(IDeviceInfo deviceInfo)
            : this(deviceInfo, false)
        {
        }

        public LockerHubStateManager(IDeviceInfo deviceInfo, bool testMode)
            : base(deviceInfo, testMode)
        {
        }

        protected override void Setup()
        {
            // Without a database the tool list stays unset, so ToolListManager is null and
            // UpdateDoorLeds lights every door with a compartment off.
            if (mDbAvailable)
            {
                // The last argument reads the hub's FxSetup each time it is asked rather than now,
                // and gives false while the hardware or its setup is missing.
                ToolListManager = new LockerHubToolListVM(mDeviceInfo, OnToolListUpdated, () => LockerHubHardware?.FxSetup?.HasDropOffCompartments ?? false);
            }
        }

        /// <summary>
        /// Hides the base property with the hub's list type; the getter gives null if the base list
        /// is of another type.
        /// </summary>
        public new LockerHubToolListVM ToolListManager
        {
            get => base.ToolListManager as LockerHubToolListVM;
            protected set => base.ToolListManager = value;
        }

        /// <summary>
        /// Null when the hardware interface is not a locker hub's, which the null checks below rely
        /// on.
        /// </summary>
        public ILockerHubMainHw LockerHubHardware => HardwareInterface as ILockerHubMainHw;

        //  the hub's doors on the screen; the audit picks a compartment here
        public FxLockerVM FxLocContentVM { get; private set; }

        public AbstractCompartmentWorkFlowSelectVM CompartmentWorkFlowSelect { get; private set; }

        public override string LogOutMessage => GUIStrings.LogoutClick;

        protected override SoundFiles DeviceOpenNagSound => SoundFiles.DEVICE_CABINET_NAG;

        #region Initialize / Dispose

        protected override StateManagerStates OnInitHardwareResultSpecific(ConditionInfo result)
        {
            // Rebuilt on every hardware initialization result, error or not, so the screen gets a
            // door view even after a failed initialization; FxSetup may be null here.
            FxLocContentVM = new FxLockerVM(mDeviceInfo, LockerHubHardware?.FxSetup);
            OnPropertyChanged(nameof(FxLocContentVM));
            // Doors are lit only when the hardware came up with no error.
            if (result.Condition == ConditionCodes.NoError)
            {
                UpdateDoorLeds(false);
            }
            // Every result, error or not, leaves the manager idle.
            return StateManagerStates.Idle;
        }

        protected override void DeviceSpecificDispose()
        {
            // Closes any open work flow overlay when the manager is disposed.
            CloseCompartmentWorkFlowSelect();
        }

        #endregion

        #region LogIn / Out

        /// <summary>
        /// Virtual so a derived manager can supply its own selection view model.
        /// </summary>
        protected virtual AbstractCompartmentWorkFlowSelectVM GetCompartmentWorkFlowSelectVM(WcfDropOffDeviceLogInInfo loginInfo, Action logOutCallback)
        {
            return new LockerHubCompartmentWorkFlowSelectVM(mDeviceInfo, ToolListManager.ToolDisplayCache, loginInfo, logOutCallback);
        }

        protected override void OnDeviceLogInCompleted(LogInCompleteData loginResult)
        {
            // Only the employee from the login result goes into the drop-off login info.
            var loginInfo = new WcfDropOffDeviceLogInInfo { Employee = loginResult.Employee };
            // The callback given to the view model lets it end the session by requesting the log
            // out state.
            CompartmentWorkFlowSelect = GetCompartmentWorkFlowSelectVM(loginInfo, () => RequestStateChange(StateManagerStates.LogOutState));
            OnPropertyChanged(nameof(CompartmentWorkFlowSelect));
            // The overlay's close callback also requests log out, whatever way the overlay
            // finishes, so closing it ends the employee's session.
            mWorkFlowOverlay = new StandardOverlayVM(mDeviceInfo, loginResult.Employee?.DisplayName, CompartmentWorkFlowSelect, false,
                callback: x => RequestStateChange(StateManagerStates.LogOutState));
            mWorkFlowOverlay.Launch();
        }

        protected override void StartLogOutProcess(Action<ConditionCodes, StateManagerStates, DateTime> callback)
        {
            // Closes the work flow overlay and drops the running audit, then lights every door
            // from the tool list with isActive false.
            CloseCompartmentWorkFlowSelect();
            mAuditManager?.Dispose();
            UpdateDoorLeds(false);
            // Log out needs no hardware step here, so success is reported straight away.
            callback?.Invoke(ConditionCodes.NoError, StateManagerStates.IdleState, DateTime.UtcNow);
        }

        private void CloseCompartmentWorkFlowSelect()
        {
            // The field is cleared before HardCancel, so a callback run during the cancel finds no
            // overlay to close again.
            var overlay = mWorkFlowOverlay;
            mWorkFlowOverlay = null;
            CompartmentWorkFlowSelect = null;
            overlay?.HardCancel(GuiShared.ViewModels.OverlayFinishTypes.Submitted);
            OnPropertyChanged(nameof(CompartmentWorkFlowSelect));
        }

        #endregion

        #region Audit

        public override bool SupportsAudit => true;

        public override ConditionCodes StartAudit()
        {
            // An audit needs a logged in employee and an initialized hub with its door view; each
            // missing part returns its own condition code without starting anything.
            if (!mDeviceInfo.IsEmployeeLoggedIn)
            {
                return ConditionCodes.TOOL_INVENTORY_NO_USER;
            }
            if (LockerHubHardware?.FxSetup == null || FxLocContentVM == null)
            {
                return ConditionCodes.HardwareNotInitialized;
            }
            // Only one audit runs at a time: a previous one is disposed before the new one starts.
            mAuditManager?.Dispose();
            mAuditManager = new LockerHubAuditManager(mDeviceInfo, () => Log.Write("Locker hub audit completed"));
            mAuditManager.Launch();
            return ConditionCodes.NoError;
        }

        #endregion

        #region Door LEDs

        private void OnToolListUpdated(bool listRebuilt)
        {
            // Any tool list update, rebuilt or not, relights all doors.
            UpdateDoorLeds(false);
        }

        //  every compartment's door lit as GetDoorLedState says
        public void UpdateDoorLeds(bool isActive)
        {
            // Nothing is lit without the hub's compartment displays or its door control interface.
            var compartments = LockerHubHardware?.FxSetup?.CompartmentDisplays;
            if (compartments == null || LockerHubHardware.HardwareLayer?.DoorControlInterface == null)
            {
                return;
            }
            // Takes a snapshot of the inventory, or an empty list when there is no tool list, in
            // which case every door goes off.
            var tools = ToolListManager?.ToolInventory.ToList() ?? new List<ToolDisplay>();
            // Compartment displays without a compartment are skipped; each remaining compartment
            // is matched to the first tool whose Id equals the compartment's ToolID. For example,
            // compartment 3 holding tool 17 that is not issued and needs no verification gives (3,
            // GreenSolid, GreenSolid).
            var leds = compartments
                .Where(cd => cd.Compartment != null)
                .Select(cd => GetDoorLedState(cd.Compartment.CompartmentNumber, tools.FirstOrDefault(t => t.Id == cd.Compartment.ToolID), isActive))
                .ToList();
            // All LEDs are set in one call.
            DoorOperations.SetLeds(mDeviceInfo, leds, null);
        }

        //  a door being opened blinks; one holding its tool is green, one whose tool waits for verification amber; an empty one is off
        public (int, LedStatesDralaNix, LedStatesDralaNix) GetDoorLedState(int compartmentNumber, ToolDisplay tool, bool isActive)
        {
            LedStatesDralaNix led;
            // isActive outranks the tool's state: with it every door blinks amber whatever it
            // holds.
            if (isActive)
            {
                led = LedStatesDralaNix.AmberFastBlink;
            }
            else if (tool == null || tool.IsIssued)
            {
                // A missing tool and an issued tool both leave the door off.
                led = LedStatesDralaNix.Off;
            }
            else if (tool.GetToolStatusDisplay(ToolStatuses.NeedsVerification) != null)
            {
                led = LedStatesDralaNix.AmberSolid;
            }
            else
            {
                led = LedStatesDralaNix.GreenSolid;
            }
            // The same state is given for both LED fields of the tuple.
            return (compartmentNumber, led, led);
        }

        #endregion
    }
}
