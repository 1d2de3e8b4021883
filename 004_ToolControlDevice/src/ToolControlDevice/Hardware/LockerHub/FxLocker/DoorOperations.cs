/*
 * Wraps the door control command executer of the locker hub's main hardware. LED and open requests
 * are sent one command at a time, each next command issued from the previous command's answer, and
 * the caller's callback runs after the last answer. Door address lists for all-door LED patterns
 * come from the compartment displays of the hardware's FxSetup. The monitor helpers build a
 * DoorMonitor, start it and return it so the caller can cancel it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    //  The locker hub's doors and LEDs through the door control of the main hardware's hardware layer: LED states,
    //  opening doors, and opening doors with a monitor that watches them until they are closed again
    public static class DoorOperations
    {
        public static IHardwareCommandExecuter GetDoorControl(IDeviceInfo info)
        {
            // Null when there is no hardware layer or its interface is not locker hub main
            // hardware; the callers here then answer at once without sending a command.
            return (info.HardwareLayer?.HardwareInterface as ILockerHubMainHw)?.HardwareLayer?.DoorControlInterface;
        }

        private static List<int> GetAllDoorAddresses(IDeviceInfo info)
        {
            // Addresses above zero, each once, in setup order; empty when there is no setup.
            return (info.HardwareLayer?.HardwareInterface as ILockerHubMainHw)?.FxSetup?.CompartmentDisplays
                .Select(cd => cd.Module.Address)
                .Where(a => a > 0)
                .Distinct()
                .ToList() ?? new List<int>();
        }

        //------------------------------------------------------------------------------------------
        public static void SetLeds(IDeviceInfo info, List<(int, LedStatesDralaNix, LedStatesDralaNix)> leds, Action callback)
        {
            var doorControl = GetDoorControl(info);
            if (doorControl == null)
            {
                Log.Write(Log.Type.Error, "Locker hub LEDs not set: no door control");
                // The callback still runs so a caller waiting on it carries on.
                callback?.Invoke();
                return;
            }
            // A null list is treated as empty, which calls back straight away.
            SetNextLed(doorControl, leds ?? new List<(int, LedStatesDralaNix, LedStatesDralaNix)>(), 0, callback);
        }

        private static void SetNextLed(IHardwareCommandExecuter doorControl, List<(int, LedStatesDralaNix, LedStatesDralaNix)> leds, int index, Action callback)
        {
            // Chain end, reached once every command in the list has answered.
            if (index >= leds.Count)
            {
                callback?.Invoke();
                return;
            }
            var (address, primary, secondary) = leds[index];
            // The next LED is set only from this command's answer, so commands never overlap; a
            // failed one is logged and skipped. Example for [(3, ...), (5, ...)]: index 0 sends 3,
            // its answer sends 5 at index 1, and that answer reaches index 2 and calls back.
            doorControl.SendCommandToDevice(new SetLedCommand((result, status) =>
            {
                if (result != ConditionCodes.NoError)
                {
                    Log.Write(Log.Type.Error, $"Locker hub LED of door {address} not set: {result}");
                }
                SetNextLed(doorControl, leds, index + 1, callback);
            }, address, primary, secondary));
        }

        public static void SetLeds(IDeviceInfo info, List<int> addresses, LedStatesDralaNix primary, LedStatesDralaNix secondary, Action callback = null)
        {
            // Every address gets the same primary and secondary state.
            SetLeds(info, (addresses ?? new List<int>()).Select(a => (a, primary, secondary)).ToList(), callback);
        }

        public static void SetLeds(IDeviceInfo info, int address, LedStatesDralaNix primary, LedStatesDralaNix secondary, Action callback = null)
        {
            SetLeds(info, new List<int> { address }, primary, secondary, callback);
        }

        public static void TurnOffAllLeds(IDeviceInfo info, Action callback)
        {
            // Covers every door address in the setup.
            SetLeds(info, GetAllDoorAddresses(info), LedStatesDralaNix.Off, LedStatesDralaNix.Off, callback);
        }

        //  the doors that can be chosen green, the others off
        public static void LedIndicateAvailableDoors(IDeviceInfo info, List<int> notSelectable, Action callback)
        {
            // A null list makes every door green.
            SetLeds(info, GetAllDoorAddresses(info)
                .Select(a => notSelectable != null && notSelectable.Contains(a)
                    ? (a, LedStatesDralaNix.Off, LedStatesDralaNix.Off)
                    : (a, LedStatesDralaNix.GreenSolid, LedStatesDralaNix.GreenSolid))
                .ToList(), callback);
        }

        //  the door about to open blinks, the others off
        public static void LedIndicateOpenDoor(IDeviceInfo info, int address, Action callback)
        {
            // An address not in the setup leaves every door off.
            SetLeds(info, GetAllDoorAddresses(info)
                .Select(a => a == address
                    ? (a, LedStatesDralaNix.AmberFastBlink, LedStatesDralaNix.AmberFastBlink)
                    : (a, LedStatesDralaNix.Off, LedStatesDralaNix.Off))
                .ToList(), callback);
        }

        //------------------------------------------------------------------------------------------
        //  unlatches the doors one after the other; the callback hears DoorWontOpen when the board refused or missed one
        public static void OpenDoors(IDeviceInfo info, List<int> addresses, Action<DoorMonitorUpdateInfo> userReportedErrorCallback)
        {
            var doorControl = GetDoorControl(info);
            if (doorControl == null)
            {
                Log.Write(Log.Type.Error, "Locker hub doors not opened: no door control");
                // DoorMonitor turns this error into HardwareError on its first pass.
                userReportedErrorCallback?.Invoke(new DoorMonitorUpdateInfo(null, FxDoorOperationCancelReasons.DoorWontOpen, false));
                return;
            }
            OpenNextDoor(doorControl, addresses ?? new List<int>(), 0, new List<int>(), userReportedErrorCallback);
        }

        private static void OpenNextDoor(IHardwareCommandExecuter doorControl, List<int> addresses, int index, List<int> failedDoors, Action<DoorMonitorUpdateInfo> callback)
        {
            if (index >= addresses.Count)
            {
                // Failures do not stop the chain. Example for [2, 4] where 4 fails: both commands
                // are sent, failedDoors is [4], and the callback gets DoorWontOpen with
                // TaskSuccessful false; an empty list answers None and true at once.
                var error = failedDoors.Count > 0 ? FxDoorOperationCancelReasons.DoorWontOpen : FxDoorOperationCancelReasons.None;
                callback?.Invoke(new DoorMonitorUpdateInfo(null, error, failedDoors.Count == 0));
                return;
            }
            doorControl.SendCommandToDevice(new DoorOpenCommand((result, status) =>
            {
                if (result != ConditionCodes.NoError)
                {
                    Log.Write(Log.Type.Error, $"Locker hub door {addresses[index]} did not open: {result}");
                    failedDoors.Add(addresses[index]);
                }
                OpenNextDoor(doorControl, addresses, index + 1, failedDoors, callback);
            }, addresses[index]));
        }

        //------------------------------------------------------------------------------------------
        //  the doors the board reports open
        public static void GetOpenDoors(IDeviceInfo info, Action<ConditionCodes, List<int>> callback)
        {
            var doorControl = GetDoorControl(info);
            if (doorControl == null)
            {
                callback?.Invoke(ConditionCodes.NullHardwareInterface, null);
                return;
            }
            // The caller's callback is handed straight to the command.
            doorControl.SendCommandToDevice(new GetDoorStatesCommand(callback));
        }

        //------------------------------------------------------------------------------------------
        public static DoorMonitor OpenDoorsAndMonitor(IDeviceInfo mInfo, List<int> doorAddresses, string waitMessage,
            Func<DoorMonitorUpdateInfo, ItemHighlighterVM, bool> callback, List<FxDoorOperationCancelReasons> alertedFailureCodes, List<LegendItem> legendItems)
        {
            // The failure codes become the problems the user can pick in diagnostics; no tool is
            // shown.
            var monitor = new DoorMonitor(mInfo, doorAddresses, waitMessage, new FxUserErrorReportingVM(mInfo, alertedFailureCodes), callback, legendItems, null);
            monitor.Start();
            return monitor;
        }

        public static DoorMonitor OpenDoorAndMonitor(IDeviceInfo info, int address, FxUserErrorReportingVM diagnosticsHandler,
            Func<DoorMonitorUpdateInfo, ItemHighlighterVM, bool> callback, List<LegendItem> legendItems = null)
        {
            // The wait message is the localized close-door text; a null diagnostics handler is
            // replaced inside DoorMonitor by one with no selectable errors.
            var monitor = new DoorMonitor(info, new List<int> { address }, ToolControlSystem.LocalizedText.GUIStrings.CloseDoor, diagnosticsHandler, callback, legendItems, null);
            monitor.Start();
            return monitor;
        }

        //  the door is done when opened and closed again (NoError) or when the user reports one of the selectable errors (its condition code)
        public static DoorMonitor OpenDoorAndMonitor(IDeviceInfo info, int address, string message, List<FxDoorOperationCancelReasons> selectableErrors,
            Action<ConditionCodes> callback, List<LegendItem> legendItems = null, ToolDisplay tool = null)
        {
            // The callback gets at most one code per monitor: a reported problem wins over success
            // in the same update, and both end the loop. Example: if the door fails to open, the
            // first update carries HardwareError, which converts to ConditionCodes.HardwareError
            // and stops monitoring.
            var monitor = new DoorMonitor(info, new List<int> { address }, message, new FxUserErrorReportingVM(info, selectableErrors), (update, highlighter) =>
            {
                if (update.UserReportedError != FxDoorOperationCancelReasons.None)
                {
                    callback?.Invoke(FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(update.UserReportedError));
                    return false;
                }
                if (update.TaskSuccessful)
                {
                    callback?.Invoke(ConditionCodes.NoError);
                    return false;
                }
                // Nothing decided yet, so polling goes on.
                return true;
            }, legendItems, tool);
            monitor.Start();
            return monitor;
        }
    }
}
