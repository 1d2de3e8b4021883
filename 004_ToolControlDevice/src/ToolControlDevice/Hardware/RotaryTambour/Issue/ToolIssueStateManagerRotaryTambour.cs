/*
 * Issues tools from a rotary tambour device that may also have a locker hub, extending the
 * locker-hub issue flow. Compartment numbers classed as flex hub go to the base locker-hub
 * handling. Other compartments get a status-and-confirm screen and wait on the tambour door
 * transaction, whose result drives the next task. The transaction can also return an image-save
 * callback. That callback is held until the commit step, called there with the commit's log info
 * and the first processing tool's id, and then cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.DisplayClasses;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.LockerHub.Issue;
using ToolControlGUI;
using ToolControlGUI.ToolCrib;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlHardware;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.Issue
{
    class ToolIssueStateManagerRotaryTambour : ToolIssueStateManagerLockerHub
    {
        public ToolIssueStateManagerRotaryTambour(IDeviceInfo info, RotaryTambourHardware hardware, ToolDisplayCache toolDisplayCache, List<ToolDisplay> preSelectedTools = null) :
            base(info, toolDisplayCache, preSelectedTools)
        {
            mHardware = hardware;
        }

        protected override bool CheckForUnexpectedOpenDoorsAtStart => base.CheckForUnexpectedOpenDoorsAtStart;

        protected override void HardwareSpecificAccessProcess(string waitMessage, List<FxDoorOperationCancelReasons> selectableErrors)
        {
            // Only the first queued door address decides which path runs, and indexing it throws
            // if the list is empty.
            var targetCompartmentNumber = mDoorAddressesToOpen[0];
            if (WcfCompartment.IsCompartmentNumberFlexHub(targetCompartmentNumber))
            {
                base.HardwareSpecificAccessProcess(waitMessage, selectableErrors);
            }
            else
            {
                // Built from the selectable errors so the status screen can offer them through the
                // error-reporting options callback passed below.
                var userErrorsVM = new FxUserErrorReportingVM(mInfo, selectableErrors);
                // The screen covers only the first currently processing tool. Its title names the
                // compartment, and its instructions are to remove the tool, set status if needed
                // and close the door.
                var status = new ToolConfirmAndStatusChangeVM(mCurrentlyProcessingTools[0], mInfo, mToolDisplayCache, mInfo.CurrentEmployeePermissionsAtDevice.ToArray(), null,
                    0, $"*Issue pending {WcfCompartment.CompartmentNumberToString(targetCompartmentNumber)}", GUIStrings.RemoveTool + "\n" + GUIStrings.SetStatusIfNeeded + "\n" + GUIStrings.CloseDoor,
                    false, null, userErrorsVM.ShowUserErrorReportingOptions);
                status.Launch();
                // Runs the door transaction for this compartment with the status screen and error
                // VM, passing the device's tambour image setting, and returns a result plus an
                // optional image-save callback.
                var tambourResult = TambourOperations.DoorTransactionWaitForResult(targetCompartmentNumber, mInfo, mHardware, userErrorsVM, status, DiagnosticsCallbackHandler, mInfo.DeviceConfig.TambourImage);
                // Kept until commit because the callback needs the commit's log info and the tool
                // id, which are supplied only in CommitProcessResultsSpecificProcessing.
                mPostCommitAction = tambourResult.ImageSaveCallback;
                // The transaction's result, tagged with this class's location, advances to the
                // next task.
                NextTask(new ConditionInfo(tambourResult.Result, ConditionLocations.TCT_Hw_Rt_ToolIssueStateManagerRotaryTambour), true);
            }
        }

        private void DiagnosticsCallbackHandler(FxDoorOperationCancelReasons reason)
        {
            throw new NotImplementedException(reason.ToString());
        }

        /// <summary>
        /// Tambour compartments offer no selectable user errors, so the list is empty. Flex hub
        /// compartments keep the locker-hub set.
        /// </summary>
        protected override List<FxDoorOperationCancelReasons> GetRemoveToolsFromBinWithStatusScreenSupportedUserErrors(int compartmentAddress)
        {
            if (WcfCompartment.IsCompartmentNumberFlexHub(compartmentAddress))
            {
                return base.GetRemoveToolsFromBinWithStatusScreenSupportedUserErrors(compartmentAddress);
            }
            return new List<FxDoorOperationCancelReasons>();
        }

        /// <summary>
        /// Calls the held callback, if any, before the base commit handling. It is then cleared so
        /// a later commit cannot save the image again.
        /// </summary>
        protected override void CommitProcessResultsSpecificProcessing(CommitProcessResults results)
        {
            mPostCommitAction?.Invoke(results.UpdaterLogInfo, mCurrentlyProcessingTools[0].Id);
            mPostCommitAction = null;
            base.CommitProcessResultsSpecificProcessing(results);
        }

        private readonly RotaryTambourHardware mHardware;
        /// <summary>
        /// Set only on the tambour path; the flex hub path leaves it null.
        /// </summary>
        private Action<LogInfo, int> mPostCommitAction;
    }
}
