/*
 * Runs the compartment edit process for a rotary tambour device by overriding steps of the base
 * compartment edit process. It turns the selected bin into a compartment address, offers edit
 * choices for an existing compartment, and runs door transactions that issue the old inventory or
 * load new inventory. Each step runs in a background task and moves the process on through
 * NextTask, passing a Cancel condition when the user backs out. Confirming a delete sets a flag
 * that GetCompartmentUpdate reads to build a free-space update in place of the base update.
 */
using System.Collections.Generic;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using System.Linq;
using System;
using System.Data.Common;
using ToolControl.Database.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlDevice.Hardware.LockerHub.CompartmentEdit;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.Tools.Compartments;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    public class CompartmentEditRotaryTambourVM : CompartmentEditProcessVM
    {
        #region Private Fields

        /// <summary>
        /// The bin picked on the navigation screen. Its stack, column, shelf height, bin height and
        /// size are the only inputs to the address, and it is used without a null check.
        /// </summary>
        private readonly BinDisplay mSelectedBin = null;
        private readonly ToolDisplayCache mToolDisplayCache;
        private readonly RotaryTambourHardware mHardware;
        /// <summary>
        /// Set only by confirming Delete and read only by GetCompartmentUpdate.
        /// </summary>
        private bool mDeletingCompartment = false;
        #endregion

        public CompartmentEditRotaryTambourVM(IDeviceInfo info, Action<object> callback, BinDisplay selectedBin, RotaryTambourHardware hardware, ToolDisplayCache toolDisplayCache)
            : base(info, callback)
        {
            mSelectedBin = selectedBin;
            mToolDisplayCache = toolDisplayCache;
            mHardware = hardware;
        }

        #region Override Methods

        protected override void SelectTargetCompartment()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditRotaryTambour_SelectTargetCompartment, mInfo, delegate
            {
                // The last argument is true only for small bins; every other size encodes as
                // false.
                mCompartmentAddress = WcfCompartment.EncodeTambourAddress(mSelectedBin.StackAddress, mSelectedBin.ColumnAddress, mSelectedBin.ShelfHeight, mSelectedBin.BinHeight, mSelectedBin.BinSize == RotaryTambourBinSizes.SmallBin);
                // The drop-off change is never offered for tambour compartments.
                mValidToChangeToDropOff = false;
                // This moves to the next step with no condition, so address selection cannot
                // cancel.
                this.NextTask(null, true);
            }, GeneralTaskLaunchErrorHandler);
        }
        
        protected override void SelectCompartmentOperation()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditRotaryTambour_SelectCompartmentOperation, mInfo, delegate
            {
                // With no existing compartment there is nothing to edit or delete, so the step
                // advances without loading inventory.
                if (mExistingCompartment == null)
                {
                    mNewInventoryBeingLoaded = false;
                    NextTask();
                    return;
                }

                List<ScreenObjectSelectorDisplay> items = new List<ScreenObjectSelectorDisplay>();
                // Reset here because the process can return to this menu after an earlier delete
                // choice; a stale true would turn a later edit into a delete.
                mDeletingCompartment = false; // clear this state just in case we previously were deleting and came back through

                // tambour doesn't care about locking, so we only worry about editing / deleting

                if (mExistingCompartment.Type == CompartmentTypes.Stocked)
                {
                    // this option allows the user to set the compartment type to stocked and point to a different existing inventory in the DB
                    items.Add(new ScreenObjectSelectorDisplay(new NameId((int)EditOptions.ChangeInventory, GUIStrings.ChangeAssignedInventory), x => ExecuteChangeAssignedInventoryChoice(), mInfo, null, true));

                    // option to just remove the tool from the slot
                    if (mOldInventory != null)
                    {
                        // Offered only when inventory is assigned. The type stays stocked and no
                        // new inventory is loaded, which leaves the slot without a tool.
                        items.Add(new ScreenObjectSelectorDisplay(new NameId((int)EditOptions.CompartmentFree, GUIStrings.RemoveAssignedInventory), x =>
                        {
                            mNewCompartmentType = CompartmentTypes.Stocked;
                            mNewInventoryBeingLoaded = false;
                            NextTask(); // advances to CompartmentEditProcess_OnChangeCompartmentTypeComplete
                        }, mInfo, null, true));
                    }

                    // this option deletes the slot, turning it into free space
                    items.Add(new ScreenObjectSelectorDisplay(new NameId((int)EditOptions.CompartmentFreeAndOpenDoorToReturnTool, GUIStrings.Delete), x =>
                    {
                        // Picks one of three warnings. Issued inventory means the tool cannot be
                        // returned, unissued inventory will be issued to the current user, and no
                        // inventory adds no extra text.
                        string issueMsg = mOldInventory != null ? mOldInventory.IsIssued ? "User will not be able to return issued tool.\n" : "Current bin inventory will be issued to you.\n" : "";
                        new DialogOverlayVM("This will delete the selected bin and change it to free space.\n" + issueMsg + "Are you sure?", mInfo, delegate(bool result)
                        {
                            if (result) // delete slot
                            {
                                mDeletingCompartment = true; // mark this up for the CompartmentUpdatePacket generator to notice
                                mNewCompartmentType = CompartmentTypes.Stocked;
                                mNewInventoryBeingLoaded = false;
                                NextTask(); // advances to CompartmentEditProcess_OnChangeCompartmentTypeComplete
                            }
                            else
                            {
                                // Declining the confirmation cancels this step rather than
                                // returning to the menu.
                                NextTask(new ConditionInfo(ConditionCodes.Cancel, ConditionLocations.CompartmentEditRotaryTambour_SelectCompartmentOperation));
                            }
                        }, GUIStrings.Delete, GUIStrings.Cancel, buttonCount: 0, width:28).Launch();
                    }, mInfo, null, true));
                }

                // Cancel is added for every compartment type, so for a non-stocked compartment it
                // is the only choice shown.
                items.Add(new ScreenObjectSelectorDisplay(new NameId((int)EditOptions.CompartmentFreeAndOpenDoorToReturnTool, GUIStrings.Cancel), x =>
                {
                    NextTask(new ConditionInfo(ConditionCodes.Cancel, ConditionLocations.CompartmentEditRotaryTambour_SelectCompartmentOperation));
                }, mInfo, null, true));

                // The prompt names the compartment by its encoded address and, if inventory is
                // assigned, adds its grid data and tool description.
                string msg = GUIStrings.Compartment + " " + WcfCompartment.CompartmentNumberToString(mCompartmentAddress) + ": " + GUIStrings.SelectOptionPrompt;
                if (mOldInventory != null)
                    msg += "\n" + GUIStrings.CurrentlyContains + ":\n" + mOldInventory.PrimaryGridData + "\n" + mOldInventory.ToolDescriptionString;
                // Closing the dialog without choosing gives the same Cancel result as the Cancel
                // button.
                new DialogMultiButtonVM(mInfo, msg, items, cancelCallback: delegate
                {
                    NextTask(new ConditionInfo(ConditionCodes.Cancel, ConditionLocations.CompartmentEditRotaryTambour_SelectCompartmentOperation));
                }).Launch();
            }, GeneralTaskLaunchErrorHandler);
        }
            

        /// <summary>
        /// for tambour existing inventory handling after choosing, issue it manually and followup as needed
        /// </summary>
        protected override void IssueExistingInventory()
        {
            // Only the user-error reason is offered here, while LoadNewInventory also offers
            // ResetPressed. DiagnosticsCallbackHandler handles both reasons.
            FxUserErrorReportingVM userErrorVM = new FxUserErrorReportingVM(mInfo, new List<FxDoorOperationCancelReasons>() { FxDoorOperationCancelReasons.UserErrorDuringDoorOperation });
            ToolConfirmAndStatusChangeVM statusVM = new ToolConfirmAndStatusChangeVM(mOldInventory, mInfo, mToolDisplayCache, mInfo.CurrentEmployeePermissionsAtDevice.ToArray(),
                skippedVM: null, transactionElapsedSec: 0,
                stepTitle: "*Issuing previous inventory " + WcfCompartment.CompartmentNumberToString(mCompartmentAddress),
                stepMsg: GUIStrings.RemoveTool + "\n" + GUIStrings.SetStatusIfNeeded + "\n" + GUIStrings.CloseDoor,
                upperPromptMsg: null, userErrorReportingCallback: userErrorVM.ShowUserErrorReportingOptions);
            // The status screen is launched before the wait so the user sees the remove-tool
            // prompt while the door transaction runs.
            statusVM.Launch();

            // Waits for the door transaction to finish, checking both the image and the tool
            // status in the database.
            TambourOperationsResult opResult = TambourOperations.DoorTransactionWaitForResult(mCompartmentAddress, mInfo, mHardware, userErrorVM, statusVM, DiagnosticsCallbackHandler, TambourImageModes.VerifyImageAndDBToolStatus);

            // Only Cancel stops here. Success and every other failure code go to
            // CompleteIssueTransaction, which receives the raw result.
            if (opResult.Result == ConditionCodes.Cancel)
            {
                NextTask(new ConditionInfo(opResult.Result, ConditionLocations.CompartmentEditRotaryTambour_IssueExistingInventory));
                return;
            }

            CompleteIssueTransaction(opResult.Result);
        }
        
        /// <summary>
        /// for tambour device we want to handle a few additional admin needs
        /// </summary>
        private void DiagnosticsCallbackHandler(FxDoorOperationCancelReasons reason)
        {
            // Each reason only shows a message telling the user to return the tool and close the
            // door, or just to close it. Any other reason throws, so a new cancel reason needs a
            // case here before it can be offered.
            switch (reason)
            {
                case FxDoorOperationCancelReasons.UserErrorDuringDoorOperation:
                    new MessageOverlayVM(GUIStrings.ReturnToolAndCloseDoor, mInfo).Launch(); break;
                case FxDoorOperationCancelReasons.ResetPressed:
                    new MessageOverlayVM(GUIStrings.CloseDoor, mInfo).Launch(); break;
                default:
                    throw new NotImplementedException(reason.ToString());
            }
        }

        protected override List<ToolDisplay> GetNewInventoryCandidates(DbConnection dbConnection)
        {
            // Keeps active tools with no compartment whose master tool's issue behavior is valid
            // in a tambour bin and that are not part of a kit.
            return new ToolDisplayGetter(dbConnection, mInfo.UserDefinedFieldCache).FilterByActiveNotAssignedToCompartment().Where(tc => tc.MasterTool.IssueBehavior.ValidInRotaryTambourBin() && !tc.IsInKit).ToList();
        }

        /// <summary>
        /// for tambour devices we need to the same as issuing existing inventory, but prompt to place the input tool instead
        /// </summary>
        protected override void LoadNewInventory()
        {
            // Both cancel reasons are offered while loading, and each has a case in
            // DiagnosticsCallbackHandler.
            FxUserErrorReportingVM userErrorVM = new FxUserErrorReportingVM(mInfo, new List<FxDoorOperationCancelReasons>() { FxDoorOperationCancelReasons.UserErrorDuringDoorOperation, FxDoorOperationCancelReasons.ResetPressed });
            ToolConfirmAndStatusChangeVM statusVM = new ToolConfirmAndStatusChangeVM(mNewInventory, mInfo, mToolDisplayCache, mInfo.CurrentEmployeePermissionsAtDevice.ToArray(),
                skippedVM: null, transactionElapsedSec: 0,
                stepTitle: "*Loading new inventory " + WcfCompartment.CompartmentNumberToString(mCompartmentAddress),
                stepMsg: "Load tool into bin" + "\n" + GUIStrings.SetStatusIfNeeded + "\n" + GUIStrings.CloseDoor,
                upperPromptMsg: null, userErrorReportingCallback: userErrorVM.ShowUserErrorReportingOptions);
            statusVM.Launch();

            // wait for the close/select to happen, or the the cancel
            var doorOpResult = TambourOperations.DoorTransactionWaitForResult(mCompartmentAddress, mInfo, mHardware, userErrorVM, statusVM, DiagnosticsCallbackHandler, TambourImageModes.VerifyImageAndDBToolStatus);
            ConditionCodes cc = doorOpResult.Result;
            
            // re-map result codes in to the internal meaning used by this class
            if (cc == ConditionCodes.WindowClosed)
            {
                // A closed door counts as a finished load, so the loading flag is cleared and the
                // code becomes Success. All other codes, including Cancel, pass through unchanged.
                mNewInventoryBeingLoaded = false;
                cc = ConditionCodes.Success;
            }
            
            NextTask(new ConditionInfo(cc, ConditionLocations.CompartmentEditRotaryTambour_LoadNewInventory));
        }
        /// <summary>
        /// overrides for tambour device
        /// </summary>
        protected override WcfCompartmentUpdate GetCompartmentUpdate()
        {
            WcfCompartment updateTo;

            // For a delete, the compartment keeps its ID, type and address but gets a null tool,
            // and the method returns without calling the base update.
            if (mDeletingCompartment == true)
            {
                // deleting compartment override
                updateTo = new WcfCompartment(mExistingCompartment.ID, mInfo.DeviceLocation.Id, mExistingCompartment.Type, mCompartmentAddress, null); // no associated tool / free space delete

                return new WcfCompartmentUpdate(updateTo, true); // ignore rest of tool counting stuff
            }
            else
            {
                return base.GetCompartmentUpdate();
            }
        }

        /// <summary>
        /// tambour cannot restart
        /// </summary>
        protected override bool AllowProcessRestartAtSummary
        {
            get
            {
                // Returning false means the summary step cannot restart the edit process on this
                // device.
                return false;
            }
        }
       
        #endregion
    }
}
