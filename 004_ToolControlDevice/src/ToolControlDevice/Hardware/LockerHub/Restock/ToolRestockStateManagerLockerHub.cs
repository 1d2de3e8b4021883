/*
 * Implements the restock door step for the locker hub. LEDs mark the compartment, the door opens
 * under monitoring, and the calling thread blocks on an event until the monitor reports an end. A
 * user-reported error becomes the matching condition code; otherwise the result is NoError. The
 * status screen is then cancelled and the LEDs are turned off.
 */
using System.Collections.Generic;
using System.Threading;
using Common;
using GuiShared.ViewModels;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.Restock
{
    //  The locker hub's restock: the compartment's door opens and is watched until it is closed again
    public class ToolRestockStateManagerLockerHub : AbstractToolRestockStateManager
    {
        public ToolRestockStateManagerLockerHub(IDeviceInfo info, ToolDisplayCache toolDisplayCache)
            : base(info, toolDisplayCache)
        {
        }

        protected override List<FxDoorOperationCancelReasons> GetRestockBinWithStatusScreenSupportedUserErrors(int compartmentNumber)
        {
            // Only cancel and hardware error are offered to the user during a restock.
            return new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.CancelOperation, FxDoorOperationCancelReasons.HwDeviceErrorCancel };
        }

        protected override ConditionInfo RestockBinWithStatusScreenHwSpecific(int compartmentAddress, ToolConfirmAndStatusChangeVM statusConfirmVM)
        {
            // Stays Error unless the monitor callback sets it.
            ConditionCodes result = ConditionCodes.Error;
            using ManualResetEvent resetEvent = new ManualResetEvent(false);
            DoorOperations.LedIndicateOpenDoor(mInfo, compartmentAddress, () =>
                DoorOperations.OpenDoorAndMonitor(mInfo, compartmentAddress, mDiagnosticsHandler, (update, itemHighlighter) =>
                {
                    // With no user error and no success yet, the callback returns true to go on
                    // waiting.
                    if (update.UserReportedError == FxDoorOperationCancelReasons.None && !update.TaskSuccessful)
                    {
                        return true;
                    }
                    result = update.UserReportedError == FxDoorOperationCancelReasons.None
                        ? ConditionCodes.NoError
                        : FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(update.UserReportedError);
                    resetEvent.Set();
                    statusConfirmVM.HardCancel(OverlayFinishTypes.Cancelled);
                    return false;
                }));
            // Blocks the calling thread until the callback has stored the result.
            resetEvent.WaitOne();
            // The LEDs go off after the door step, whatever its result.
            DoorOperations.SetLeds(mInfo, compartmentAddress, CommandsDralaNix.LedStatesDralaNix.Off, CommandsDralaNix.LedStatesDralaNix.Off);
            Log.Write($"RestockBinWithStatusScreen result = {result}");
            return new ConditionInfo(result, ConditionLocations.ToolRestockStateManager_HandleRestock);
        }
    }
}
