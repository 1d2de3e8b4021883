/*
 * Compartment-edit flow that puts an incoming tool into a compartment of this locker hub and
 * transfers responsibility for it from its current device location to this one. It overrides steps
 * of the base edit process. These steps choose the target compartment, either directly or by
 * picking a tool whose compartment to take over, and ask for confirmation when the target already
 * holds an item. They then run the responsibility transfer through the service and reload the tool
 * as the new inventory. The steps hand control onward through NextTask, reporting UserCancelled
 * when the user backs out. mCompartmentAddress, mOldInventory and mNewInventory are shared with
 * the base class, and mWasSelectedByTool carries the chosen selection method to the confirmation
 * step.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GuiShared.ViewModels;
using Common;
using System;
using GuiShared;
using ToolControl.Database;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit
{
    public class ToolTransferProcessVM : CompartmentEditProcessVM
    {
        private readonly ToolDisplay mIncomingTool;
        /// <summary>
        /// Set when the user picks an option in SelectTargetCompartment. True means the target came
        /// from choosing an existing tool, which changes the warning text in
        /// SelectCompartmentOperation.
        /// </summary>
        private bool mWasSelectedByTool;

        public ToolTransferProcessVM(IDeviceInfo info, Action<object> callback, ToolDisplay incomingTool)
            : base(info, callback)
        {
            mIncomingTool = incomingTool;
        }

        /// <summary>
        /// Transfers return false here, overriding the base setting for restarting at the summary.
        /// </summary>
        protected override bool AllowProcessRestartAtSummary => false;

        /// <summary>
        /// Counts tool-type compartments on this hub. When none carries a ToolID, it falls through
        /// to the base compartment picker; otherwise it lets the user pick by tool or by
        /// compartment.
        /// </summary>
        protected override void SelectTargetCompartment()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEdit_ToolTransfer_SelectTargetCompartment, mInfo,
                () =>
                {
                    // Null when the hardware is not LockerHubHardware; both counts then fall to 0
                    // and the exception below is thrown.
                    var displays = (mInfo.HardwareLayer.HardwareInterface as LockerHubHardware)?.FxSetup.CompartmentDisplays;
                    // Counts tool compartments with no ToolID. For example, three tool
                    // compartments of which one holds a tool give 2 here and 1 on the next line.
                    var toolInventoryCompartments = displays?.Count(c => c.Compartment is { Type: CompartmentTypes.Tool } && !c.Compartment.ToolID.HasValue) ?? 0;
                    var emptyToolCompartments = displays?.Count(c => c.Compartment is { Type: CompartmentTypes.Tool } && c.Compartment.ToolID.HasValue) ?? 0;

                    // no tool compartments available at all
                    if(emptyToolCompartments == 0 && toolInventoryCompartments == 0)
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.NoneFound, ConditionLocations.CompartmentEdit_ToolTransfer_SelectTargetCompartment, $"{GUIStrings.Compartments}: {GUIStrings.NoneAvailable}"));

                    // With no tool compartment holding a ToolID, picking by tool is skipped and
                    // the base picker runs directly.
                    if (emptyToolCompartments == 0)
                    {
                        base.SelectTargetCompartment();
                        return;
                    }

                    var optionControls = new List<ScreenObjectSelectorDisplay>
                                         {
                                             new(GUIStrings.PickNewCompartmentByTool,
                                                 () =>
                                                 {
                                                     // Marks the by-tool path before listing tools, so
                                                     // the later warning says the chosen item loses its
                                                     // compartment.
                                                     mWasSelectedByTool = true;
                                                     SelectToolForSwap();
                                                 },
                                                 mInfo),
                                             new(GUIStrings.PickByCompartment,
                                                 () =>
                                                 {
                                                     mWasSelectedByTool = false;
                                                     base.SelectTargetCompartment();
                                                 },
                                                 mInfo)
                                         };

                    // Shows the incoming tool with both options and puts the
                    // toolInventoryCompartments count into the message. Only a cancel is handled
                    // in the finish callback, because each option starts the next step itself.
                    new ToolDisplayWithOptionsVM(string.Format(GUIStrings.EmptyInventoryCompartmentsMessage, toolInventoryCompartments),
                                                 GUIStrings.CompartmentSelectionMethodPrompt,
                                                 mInfo,
                                                 mIncomingTool,
                                                 optionControls, 0, true,
                                                 finishType =>
                                                 {
                                                     if (finishType.IsCancelled())
                                                         NextTask(new ConditionInfo(ConditionCodes.UserCancelled, ConditionLocations.CompartmentEdit_ToolTransfer_SelectCompartmentMethod), true);
                                                 }).Launch(); 
                },
                GeneralTaskLaunchErrorHandler);
        }

        /// <summary>
        /// Lists tools at this device's inventory location that are not in a kit and have
        /// compartment info, then takes the picked tool's compartment number as the target.
        /// </summary>
        private void SelectToolForSwap()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEdit_ToolTransfer_SelectToolForSwap, mInfo,
                () =>
                {
                    List<ToolDisplay> possibleToolCompartments;
                    using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        con.Open();

                        var x = new ToolDisplayGetter(con, mInfo.UserDefinedFieldCache);
                        //filtering is to remove tools that are in a kit or were never assigned a compartment
                        possibleToolCompartments = x.FilterByLocationId(mInfo.Device.InventoryLocationId)
                                                    .Where(t => !t.IsInKit && t.CompartmentInfo != null)
                                                    .ToList();
                    }

                    new ToolSingleSelectVM(GUIStrings.SelectItemForCompartmentSwap,
                                           mInfo,
                                           possibleToolCompartments,
                                           t =>
                                           {
                                               // No selection, or a tool without compartment info,
                                               // gives -1, which is reported as UserCancelled.
                                               // Picking a tool in compartment 5 sets 5 and moves
                                               // on with no condition.
                                               mCompartmentAddress = t?.CompartmentInfo?.CompartmentNumber ?? -1;
                                               NextTask(mCompartmentAddress == -1 ? new ConditionInfo(ConditionCodes.UserCancelled, ConditionLocations.CompartmentEdit_ToolTransfer_SelectToolForSwap) : null,
                                                        true);
                                           }).Launch();
                },
                GeneralTaskLaunchErrorHandler);
        }

        /// <summary>
        /// Blocks each compartment whose type is not Tool, so only tool compartments remain
        /// selectable. Entries with a null Compartment are not listed, and a non-LockerHubHardware
        /// interface yields null.
        /// </summary>
        protected override List<int> GetNotSelectableCompartmentAddresses(List<FxModuleItem> modules)
        {
            var tools = (mInfo.HardwareLayer.HardwareInterface as LockerHubHardware)?.FxSetup.CompartmentDisplays.Where(cd => cd.Compartment is { Type: not CompartmentTypes.Tool })
                                                                                   .ToList();
            return tools?.Select(cd => cd.Compartment.CompartmentNumber).ToList();
        }

        /// <summary>
        /// mOldInventory is what the target compartment holds now. If it is set, the user must
        /// confirm replacing it before the transfer runs; otherwise the transfer starts at once.
        /// </summary>
        protected override void SelectCompartmentOperation()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEdit_ToolTransfer_SelectCompartmentOperation, mInfo,
                () =>
                {
                    //existing tool in the new destination
                    if (mOldInventory != null)
                    {
                        var optionControls = new List<ScreenObjectSelectorDisplay>
                                             {
                                                 new(GUIStrings.Confirm,
                                                     () =>
                                                     {
                                                         ExecuteToolHomeTransfer();
                                                     },
                                                     mInfo),
                                                 new(GUIStrings.SelectNewValue,
                                                     () =>
                                                     {
                                                         // Replaces the task list with a fresh one from
                                                         // MakeTaskList and advances to its next task instead
                                                         // of transferring.
                                                         AlterTaskList(MakeTaskList());
                                                         NextTask(null, true);
                                                     },
                                                     mInfo)
                                             };

                        // The first line of the warning depends on how the target was chosen, and
                        // the second on whether the displaced item is currently issued.
                        var reason = mWasSelectedByTool
                                         ? GUIStrings.SelectedItemWillLoseCompartmentWarning
                                         : GUIStrings.ItemAlreadyAssignedToCompartment;
                        if (!mOldInventory.IsIssued)
                        {
                            reason += "\n" + GUIStrings.ItemWillBeIssuedToYou;
                        }
                        else
                        {
                            reason += "\n" + GUIStrings.ItemCurrentlyIssuedAndCannotBeReturnedWarning;
                        }


                        new ToolDisplayWithOptionsVM(reason,
                                                     GUIStrings.ReplaceExistingItemPrompt,
                                                     mInfo,
                                                     mOldInventory,
                                                     optionControls).Launch();
                    }
                    else
                        ExecuteToolHomeTransfer();
                },
                GeneralTaskLaunchErrorHandler);
        }

        /// <summary>
        /// Runs inside a wait screen. It first logs the current employee into the service by badge
        /// as an RFID credential, without showing login errors. It then moves responsibility for
        /// the incoming tool from its own device location to this device's location for that
        /// employee. Transfer messages go to the log, the outcome arrives in OnTransferComplete,
        /// and an error code from the wait screen ends the step through NextTask.
        /// </summary>
        private void ExecuteToolHomeTransfer()
        {
            new PleaseWaitVM(() =>
                             {
                                 mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.LockerProcessForm_ProcessOpenDoor, () => mInfo.ServiceInterface.LogIn(AuthenticationCredentialTypes.RFID, mInfo.CurrentEmployee.Badge), showErrorMessage: false);

                                 new ToolResponsibilityTransferVM(mInfo, new List<int> { mIncomingTool.Id }, mIncomingTool.ToolInfo.DeviceLocationID, mInfo.DeviceLocation.Id, mInfo.CurrentEmployee.Id, mInfo.UserDefinedFieldCache,
                                                                  s => Log.Write(s),
                                                                  OnTransferComplete).Launch();
                             },
                             GUIStrings.SendingDataToService, mInfo,
                             null,
                             ec => NextTask(new ConditionInfo(ec, ConditionLocations.CompartmentEdit_ToolTransfer_ExecuteToolHomeTransfer)),
                             true).Launch();
        }

        /// <summary>
        /// A null result means the transfer succeeded and the flow moves on to assigning inventory.
        /// Any exception is shown in an overlay and, once that is closed, ends the step as
        /// UserCancelled.
        /// </summary>
        private void OnTransferComplete(ToolControlException result)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEdit_ToolTransfer_BeginOnTransferComplete, mInfo,
                                                          () =>
                                                          {
                                                              if (result == null)
                                                                  //drop off success, allow agency to assign the changed compartments to new inventories
                                                                  ExecuteChangeAssignedInventoryChoice();
                                                              else
                                                              {
                                                                  //write the drop off error to the general error handler and return to task selection as a cancel
                                                                  ConditionInfo taskReport = new(ConditionCodes.UserCancelled, ConditionLocations.CompartmentEdit_ToolTransfer_OnTransferComplete);
                                                                  // The cast selects the ErrorMessageOverlayVM
                                                                  // overload for validation exceptions; both branches
                                                                  // then continue the same way.
                                                                  if (result is ToolControlValidationException validException)
                                                                      new ErrorMessageOverlayVM(validException, mInfo,
                                                                                                () => NextTask(taskReport, true)).Launch();
                                                                  else
                                                                      new ErrorMessageOverlayVM(result, mInfo, 
                                                                                                () => NextTask(taskReport, true)).Launch();
                                                              }
                                                          },
                                                          GeneralTaskLaunchErrorHandler);
        }

        /// <summary>
        /// Stores the reloaded tool as mNewInventory instead of reusing the instance passed to the
        /// constructor, then advances with no condition.
        /// </summary>
        protected override void SelectNewInventoryContents()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEdit_ToolTransfer_SelectNewInventoryContents, mInfo,
                                                          () =>
                                                          {
                                                              using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                                                              {
                                                                  //get a fresh copy of this tool so agency assignment is correct when displayed
                                                                  con.Open();
                                                                  var x = new ToolDisplayGetter(con, mInfo.UserDefinedFieldCache);
                                                                  var t = x.GetByPrimaryKey(mIncomingTool.Id);
                                                                  mNewInventory = t;
                                                              }
                                                              NextTask(null, true);
                                                          },
                                                          GeneralTaskLaunchErrorHandler);
        }
    }
}
