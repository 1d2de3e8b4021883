/*
 * Returns a tool to a bin on a rotary tambour device and passes flex hub compartments to the
 * locker-hub return flow. Tambour compartments run the door transaction with the status screen.
 * Its close-door instruction shows an overlay saying to remove the tool and close the door. Any
 * image-save callback from the transaction is held until commit. It is then called with the
 * commit's log info and the returned tool's id before the base commit runs.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Update;
using ToolControlDevice.Hardware.LockerHub.Return;
using ToolControlGUI;
using ToolControlGUI.ToolCrib;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlHardware;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.Return
{
    class ToolReturnStateManagerRotaryTambour : ToolReturnStateManagerLockerHub
    {
        public ToolReturnStateManagerRotaryTambour(IDeviceInfo info, RotaryTambourHardware hardware, ToolDisplayCache toolDisplayCache, WcfEmployee targetEmployee,
            ToolDisplay preSelectedReturnTool = null) : base(info, toolDisplayCache, targetEmployee, preSelectedReturnTool)
        {
            mHardware = hardware;
        }

        protected override bool CheckForUnexpectedOpenDoorsAtStart => base.CheckForUnexpectedOpenDoorsAtStart;

        protected override ConditionInfo ReturnToolToBinWithStatusScreenHwSpecific(int compartmentAddress, ToolConfirmAndStatusChangeVM statusConfirmVM)
        {
            if (WcfCompartment.IsCompartmentNumberFlexHub(compartmentAddress))
            {
                return base.ReturnToolToBinWithStatusScreenHwSpecific(compartmentAddress, statusConfirmVM);
            }
            // Passing the tambour image setting lets the transaction return an image-save callback
            // along with its result.
            var tambourResult = TambourOperations.DoorTransactionWaitForResult(compartmentAddress, mInfo, mHardware, mDiagnosticsHandler, statusConfirmVM, (reason) =>
            {
                if (reason == FxDoorOperationCancelReasons.InstructedToCloseDoor)
                {
                    new MessageOverlayVM(GUIStrings.RemoveTool + ". 🠊 " + GUIStrings.CloseDoor + ".", mInfo, null).Launch();
                }
                else
                {
                    throw new NotImplementedException(reason.ToString());
                }
            }, mInfo.DeviceConfig.TambourImage);
            mPostCommitAction = tambourResult.ImageSaveCallback;
            // Clears the shared diagnostics handler's error callback after the transaction, so the
            // lambda above is not left attached for later operations.
            mDiagnosticsHandler.ErrorCallback = null;
            return new ConditionInfo(tambourResult.Result, ConditionLocations.TCT_Hw_Rt_ToolReturnStateManagerRotaryTambour);
        }

        protected override List<FxDoorOperationCancelReasons> GetReturnToolToBinWithStatusScreenSupportedUserErrors(int compartmentNumber)
        {
            if (WcfCompartment.IsCompartmentNumberFlexHub(compartmentNumber))
            {
                return base.GetReturnToolToBinWithStatusScreenSupportedUserErrors(compartmentNumber);
            }
            // Tambour compartments offer only the close-door instruction, the one reason the error
            // callback above handles without throwing.
            return new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.InstructedToCloseDoor };
        }

        /// <summary>
        /// Uses the current return selection's id, then clears the callback so a second commit
        /// cannot invoke it again.
        /// </summary>
        protected override void CommitProcessResultsSpecificProcessing(CommitProcessResults results)
        {
            mPostCommitAction?.Invoke(results.UpdaterLogInfo, mCurrentReturnSelection.Id);
            mPostCommitAction = null;
            base.CommitProcessResultsSpecificProcessing(results);
        }

        private readonly RotaryTambourHardware mHardware;
        private Action<LogInfo, int> mPostCommitAction;
    }
}
