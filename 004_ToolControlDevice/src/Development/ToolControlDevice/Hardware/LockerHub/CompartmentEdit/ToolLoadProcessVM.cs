/*
 * Runs a compartment-load workflow that puts a tool into a locker hub compartment, built on the
 * base compartment-edit process and its task list. The tool either arrives through the constructor
 * or is picked by a task added at the head of the list. Later tasks choose a target compartment,
 * optionally by picking an already-housed tool whose compartment is taken over, and then decide
 * what to do with any item already in that compartment. When the tool's home device location
 * differs from this device, or the user confirms replacing an occupant, a badge log-in and a
 * responsibility transfer run before the assignment change. Each task ends by calling NextTask,
 * with a ConditionInfo when the flow stops early.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControl.Database;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using GuiShared;

namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit
{
    public class ToolLoadProcessVM : CompartmentEditProcessVM
    {
        /// <summary>
        /// Set when the user picks the target compartment by choosing a tool to swap with, and
        /// cleared when picking by compartment. It is read only to choose the warning text in
        /// SelectCompartmentOperation.
        /// </summary>
        private bool mWasSelectedByTool;

        public ToolLoadProcessVM(IDeviceInfo info, Action<object> callback, ToolDisplay incomingTool) : base(info, callback)
        {
            // A null tool here makes MakeTargetToolSelection run the base inventory picker; a
            // non-null tool skips that step.
            mNewInventory = incomingTool;
        }
        
        protected override List<Action> MakeTaskList()
        {
            var tl = base.MakeTaskList();
            // Tool selection must come first because later base tasks read mNewInventory, and
            // index 0 places it ahead of every base task.
            tl.Insert(0, MakeTargetToolSelection);
            return tl;
        }
        
        protected override bool AllowProcessRestartAtSummary
        {
            // Restart from the summary is not offered for loads; in this class the list is rebuilt
            // only through the Select New Value button.
            get { return false; }
        }

        void MakeTargetToolSelection()
        {
            if (mNewInventory != null)
            {
                NextTask();
                return;
            }

            // Flags to the base class that inventory is being loaded. The base picker is called
            // explicitly, so the refreshing override further down is not used for this step.
            mNewInventoryBeingLoaded = true;
            base.SelectNewInventoryContents();
        }
        
        protected override void HandleNoInventorySelection()
        {
            // Declining to pick a tool ends the process with a ModuleDoorLoad condition instead of
            // continuing without inventory.
            NextTask(new ConditionInfo(ConditionCodes.ModuleDoorLoad, ConditionLocations.ToolLoadProcessVM_HandleNoInventorySelection));
        }

        protected override void SelectTargetCompartment()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolLoadProcessVM_SelectTargetCompartment, mInfo,
                delegate
                {
                    List<CompartmentDisplay> cds = (mInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw)?.FxSetup.CompartmentDisplays;
                    // Internal compartments count as locker slots and external ones as kiosk
                    // slots, and only those with no ToolID are free. Example: 3 empty internal and
                    // 0 empty external give lockerCount 3 and kioskCount 0, so the plain base
                    // picker runs.
                    int lockerCount = cds.Count(c => c.Compartment?.Type == CompartmentTypes.Internal && c.Compartment.ToolID == null);
                    int kioskCount = cds.Count(c => c.Compartment?.Type == CompartmentTypes.External && c.Compartment.ToolID == null);
                    // With no free compartment of either type the task throws, and
                    // GeneralTaskLaunchErrorHandler receives the DataIntegrityFailure.
                    if (kioskCount == 0 && lockerCount == 0)
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.DataIntegrityFailure,
                            ConditionLocations.ToolLoadProcessVM_SelectTargetCompartment, GUIStrings.Compartments + ": " + GUIStrings.NoneAvailable ));

                    if (kioskCount == 0)
                    {
                        base.SelectTargetCompartment();
                    }
                    else
                    {
                        var buttons = new List<ScreenObjectSelectorDisplay>
                        {
                            new ScreenObjectSelectorDisplay(GUIStrings.PickNewCompartmentByTool, delegate
                            {
                                mWasSelectedByTool = true;
                                SelectToolForSwap();
                            }, mInfo),
                            new ScreenObjectSelectorDisplay(GUIStrings.PickByCompartment, delegate
                            {
                                mWasSelectedByTool = false;
                                base.SelectTargetCompartment();
                            }, mInfo)
                        };

                        // The message shows the number of empty locker compartments. Only a
                        // cancelled finish stops the process here; otherwise the button delegates
                        // drive the next step.
                        new ToolDisplayWithOptionsVM(string.Format(GUIStrings.EmptyInventoryCompartmentsMessage, lockerCount), GUIStrings.CompartmentSelectionMethodPrompt,
                            mInfo, mNewInventory, buttons, 0, true,
                            delegate(OverlayFinishTypes finishType)
                            {
                                if (finishType.IsCancelled())
                                    NextTask(new ConditionInfo(ConditionCodes.ModuleDoorLoad, ConditionLocations.ToolLoadProcessVM_CompartmentSelection));
                            }).Launch();
                    }
                },
                GeneralTaskLaunchErrorHandler);
        }

        void SelectToolForSwap()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolLoadProcessVM_SelectToolForSwap, mInfo, delegate
            {
                List<ToolDisplay> ytl;
                using (DbConnection cn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    cn.Open();
                    // Candidates are tools homed at this device's inventory location that are not
                    // in a kit and already hold a compartment, since only those have an address to
                    // take over.
                    ytl = new ToolDisplayGetter(cn, mInfo.UserDefinedFieldCache).FilterByLocationId(mInfo.Device.InventoryLocationId).Where(t => !t.IsInKit && t.CompartmentInfo != null).ToList();
                }

                new ToolSingleSelectVM(GUIStrings.SelectItemForCompartmentSwap,
                                        mInfo,
                                        ytl,
                                        delegate(ToolDisplay t)
                                        {
                                            // A null pick, or a tool without compartment info,
                                            // ends the process with a condition rather than going
                                            // on with mCompartmentAddress unset.
                                            if (t?.CompartmentInfo == null)
                                            {
                                                NextTask(new ConditionInfo(ConditionCodes.ModuleDoorLoad, ConditionLocations.ToolLoadProcessVM_SelectToolForSwap));
                                            }
                                            else
                                            {
                                                // locker address exists, convert it to compartment
                                                mCompartmentAddress = t.CompartmentInfo.CompartmentNumber;
                                                NextTask();
                                            }
                                        }).Launch();
            },
            GeneralTaskLaunchErrorHandler);
        }

        protected override List< int > GetNotSelectableCompartmentAddresses(List<FxModuleItem> modules)
        {
            var cl = (mInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw)?.FxSetup.CompartmentDisplays;
            // Every compartment that is not External is reported as unselectable, so the base
            // compartment picker offers only external (kiosk) compartments. Entries without a
            // Compartment are left selectable.
            return cl.Where(cd => cd.Compartment != null && cd.Compartment.Type != CompartmentTypes.External)
                     .Select(cd => cd.Compartment.CompartmentNumber).ToList();
        }

        protected override void SelectCompartmentOperation()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolLoadProcessVM_SelectCompartmentOperation, mInfo, delegate
            {
                // mOldInventory is the item already in the chosen compartment, and if present the
                // user must confirm replacing it or go back. With an empty compartment, a tool
                // homed at another device location is first transferred here, while one already
                // homed here goes straight to the assignment change.
                if (mOldInventory != null)
                {
                    List< ScreenObjectSelectorDisplay > selectorButtons = new List<ScreenObjectSelectorDisplay>
                    {
                        new ScreenObjectSelectorDisplay( GUIStrings.Confirm, ExecuteToolHomeTransfer, mInfo), 
                        new ScreenObjectSelectorDisplay( GUIStrings.SelectNewValue, delegate
                        {
                            // Select New Value rebuilds the full task list, including the tool
                            // selection task at index 0, and starts it over.
                            AlterTaskList(MakeTaskList());
                            NextTask();
                        }, mInfo)
                    };

                    // Example: a compartment chosen by tool swap whose occupant is issued shows
                    // the lose-compartment warning followed by the cannot-be-returned line.
                    string opportunityToChangeSelectedText = mWasSelectedByTool 
                                                           ? GUIStrings.SelectedItemWillLoseCompartmentWarning 
                                                           : GUIStrings.ItemAlreadyAssignedToCompartment;
                    opportunityToChangeSelectedText +=  "\n" + (mOldInventory.IsIssued
                                                               ? GUIStrings.ItemCurrentlyIssuedAndCannotBeReturnedWarning
                                                               : GUIStrings.ItemWillBeIssuedToYou);
                    new ToolDisplayWithOptionsVM(opportunityToChangeSelectedText,
                                                 GUIStrings.ReplaceExistingItemPrompt, mInfo, mOldInventory, selectorButtons).Launch();
                }
                else if (mNewInventory.ToolInfo.DeviceLocationID != mInfo.DeviceLocation.Id)
                    ExecuteToolHomeTransfer();
                else
                    ExecuteChangeAssignedInventoryChoice();
            },
            GeneralTaskLaunchErrorHandler);
        }

        void ExecuteToolHomeTransfer()
        {
            new PleaseWaitVM(delegate
            {
                // The current employee is logged in to the service by badge before the transfer
                // request is sent, and the log-in result is not stored.
                mInfo.ServiceWrapper.TryServiceOp_Exception<WcfDropOffDeviceLogInInfo>(ConditionLocations.ToolLoadProcessVM_ExecuteHomeTransfer,
                    () => mInfo.ServiceInterface.LogIn(AuthenticationCredentialTypes.Badge, mInfo.CurrentEmployee.Badge, null), false, true);

                // Transfers only the new tool's id from its current device location to this
                // device's location under the current employee, and the outcome goes to
                // OnTransferComplete.
                new ToolResponsibilityTransferVM(
                    mInfo,
                    new List<int> {mNewInventory.Id},
                    mNewInventory.ToolInfo.DeviceLocationID,
                    mInfo.DeviceLocation.Id,
                    mInfo.CurrentEmployee.Id,
                    mInfo.UserDefinedFieldCache,
                    s => Log.Write(s),
                    OnTransferComplete).Launch();
            }, GUIStrings.SendingDataToService, mInfo, null,
            delegate(ConditionCodes ec)
            {
                // A failure inside the wait overlay ends the process with the reported condition
                // code.
                NextTask(new ConditionInfo(ec, ConditionLocations.ValidatingDoorAssignments));                    
            }).Launch();
        }
        
        void OnTransferComplete(ToolControlException result)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolLoadProcessVM_OnTransferComplete, mInfo, delegate
            {
                // A null result means the transfer succeeded, so the compartment assignment change
                // follows.
                if (result == null)
                {
                    ExecuteChangeAssignedInventoryChoice();
                }
                else
                {
                    ConditionInfo taskReport = new ConditionInfo(ConditionCodes.ModuleDoorLoad, ConditionLocations.ToolLoadProcessVM_LaunchProcess);

                    // The validation case passes the exception with its narrower static type, so
                    // constructor overload resolution sees ToolControlValidationException. Both
                    // paths end the process with the same ModuleDoorLoad report once the overlay
                    // closes.
                    if (result is ToolControlValidationException exception)
                        new ErrorMessageOverlayVM(exception,
                            mInfo,
                            () => NextTask(taskReport)).Launch();
                    else
                        new ErrorMessageOverlayVM(result,
                            mInfo,
                            () => NextTask(taskReport)).Launch();
                }
            },
            GeneralTaskLaunchErrorHandler);
        }

        protected override void SelectNewInventoryContents()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolLoadProcessVM_SelectNewInventoryContents, mInfo,
                delegate
                {
                    using (DbConnection cn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        cn.Open();
                        // Replaces mNewInventory with a fresh copy fetched by its Id, so
                        // mNewInventory must already be set. Unlike the base picker that
                        // MakeTargetToolSelection calls directly, this override asks the user
                        // nothing.
                        ToolDisplay displayTool = new ToolDisplayGetter(cn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(mNewInventory.Id);
                        mNewInventory = displayTool;
                    }
                    NextTask();
                },
                GeneralTaskLaunchErrorHandler);
        }

    }
}
