/*
 * Runs a locker hub process that takes chosen tools out of their compartments and can also move
 * their home location to another device. On the first SelectTargetCompartment call,
 * mRemoveToolQueue is null. That pass checks permission and connectivity to decide whether to
 * offer a transfer, then queries this device's tools and lets the user pick. Each later pass
 * dequeues one tool into the base class's mOldInventory and compartment address.
 * ResetUserSelections counts the result and loops back while tools remain queued. After the last
 * tool, any pending transfer runs before the base reset, and FinalUserFeedback shows the
 * transferred, removed and issued counts.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlSystem;
using LocalizedText = ToolControlSystem.LocalizedText;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit
{
    public class ToolRemoveProcessVM : CompartmentEditProcessVM
    {
        /// <summary>
        /// Tools still to be emptied from compartments. It stays null until the user has picked
        /// tools, which is how SelectTargetCompartment tells the first pass from later ones.
        /// </summary>
        private Queue<ToolDisplay> mRemoveToolQueue;
        /// <summary>
        /// The full selection to transfer, including tools with no compartment; it is set only when
        /// a transfer was chosen.
        /// </summary>
        private List<ToolDisplay> mTransferToolList;
        /// <summary>
        /// True once a transfer location other than this device's own was picked. It is cleared if
        /// the user cancels a failed transfer, which also drops the transfer block from the
        /// summary.
        /// </summary>
        private bool mWillTransferTools;
        private LocationTreeDisplay mTransferLocation;

        /// <summary>
        /// Counts for the summary screen, raised once per tool in ResetUserSelections.
        /// </summary>
        private int mRemovedCount;
        private int mIssuedCount;

        public ToolRemoveProcessVM(IDeviceInfo info, Action<object> callback)
            : base(info, callback)
        {

        }

        protected override bool AllowProcessRestartAtSummary => false;

        protected override void SelectTargetCompartment()
        {
            if(mRemoveToolQueue == null)
            {
                DetermineToolsAndOperation();
                return;
            }
            AdvanceNextToolToRemove();
        }

        private void DetermineToolsAndOperation()
        {
            // Three paths end in tool selection with false, so only tools in compartments are
            // listed: no permission, offline with confirmation, or online but declining transfer.
            // Only the online yes path leads to picking a transfer location.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolRemoveProcessVM1, mInfo, () =>
            {
                if(mInfo.CurrentEmployeePermissionsAtDevice[EmployeePermissions.CHANGE_TOOL_HOME_LOCATION_FROM_THIS_LOCATION])
                {
                    // A null service interface is treated as offline. Transfer needs the service,
                    // so only plain removal is offered.
                    if(mInfo.ServiceInterface == null)
                    {
                        Log.Write("Device is offline, asking user if they still want to just remove tools from compartments.");

                        var msg = "An active service connection is required to transfer tools to another device.  This device is currently offline.\nDo you still want to remove tools from their compartments?";
                        var text = LocalizedText.GUIStrings.Cancel;
                        new DialogOverlayVM(msg, mInfo, r =>
                        {
                            if(r)
                            {
                                StartTransferRemoveProcess(false);
                            }
                            else
                            {
                                NextTask(new ConditionInfo(ConditionCodes.Confirmation, ConditionLocations.ToolRemoveProcessVM2), true);
                            }
                        }, "Select tools to remove", text).Launch();
                    }
                    else
                    {
                        Log.Write("User has permission to change tool home location at this device and device is online, prompting if they want to change home location");
                        new DialogOverlayVM("Would you also like to transfer tools to another device?", mInfo, r =>
                        {
                            if(r)
                            {
                                // The drop-off login runs before the location picker. If this task
                                // fails, the process ends with a service warning condition.
                                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolRemoveProcessVM8, mInfo, () =>
                                {
                                    LogInAsDropOffDevice();
                                    PickTransferLocation();
                                }, () =>
                                {
                                    NextTask(new ConditionInfo(ConditionCodes.ServiceWarning, ConditionLocations.ToolRemoveProcessVM8), true);
                                });
                            }
                            else
                            {
                                StartTransferRemoveProcess(false);
                            }
                        }, "Transfer tools", "No").Launch();
                    }
                }
                else
                {
                    Log.Write("User does not have permission to change tool home location at this device.");
                    StartTransferRemoveProcess(false);
                }
            }, GeneralTaskLaunchErrorHandler);
        }

        private void AdvanceNextToolToRemove()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolRemoveProcessVM4, mInfo,
                () =>
                {
                    // An empty queue, for example when no selected tool had a compartment, leaves
                    // no inventory and compartment address -1. ResetUserSelections then counts no
                    // removal.
                    if(mRemoveToolQueue.Count > 0)
                    {
                        mOldInventory = mRemoveToolQueue.Dequeue();
                        mCompartmentAddress = mOldInventory.CompartmentInfo.CompartmentNumber;
                    }
                    else
                    {
                        mOldInventory = null;
                        mCompartmentAddress = -1;
                    }
                    NextTask();
                }, GeneralTaskLaunchErrorHandler);
        }

        protected override void SelectCompartmentOperation()
        {
            // Removal never loads new inventory into the compartment.
            mNewInventoryBeingLoaded = false;
            NextTask();
        }

        protected override void ResetUserSelections()
        {
            // mOldInventory is null when the queue was empty from the start, so no removal is
            // counted in that case.
            if(mOldInventoryWasIssued)
            {
                mIssuedCount++;
            }
            if(mOldInventory != null)
            {
                mRemovedCount++;
            }

            // While tools remain queued, rebuild the task list and continue so the per-compartment
            // steps repeat for the next tool.
            if(mRemoveToolQueue.Count > 0)
            {
                AlterTaskList(MakeTaskList());
                NextTask();
                return;
            }
            // The transfer runs only after every compartment has been emptied. Success or cancel
            // continues through NextTask instead of the base reset.
            if(mWillTransferTools)
            {
                ExecuteToolTransfer();
                return;
            }
            base.ResetUserSelections();
        }

        private void ExecuteToolTransfer()
        {
            LockerHubServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.ToolRemoveProcessVM5, () =>
            {
                // Moves every selected tool id from this device's location to the chosen location
                // in one request, under the current employee.
                new ToolResponsibilityTransferVM(mInfo, mTransferToolList.Select(t => t.Id).ToList(), mInfo.DeviceLocation.Id, mTransferLocation.Id, mInfo.CurrentEmployee.Id,
                    mInfo.UserDefinedFieldCache, null, error =>
                    {
                        if(error == null)
                        {
                            NextTask();
                            return;
                        }
                        var msg = "Would you like to try again?";
                        new DialogOverlayVM(msg, mInfo, r =>
                        {
                            // Retry calls this method again with the same list. Cancel clears the
                            // transfer flag so the summary leaves out transfers.
                            if(r)
                            {
                                ExecuteToolTransfer();
                            }
                            else
                            {
                                mWillTransferTools = false;
                                NextTask();
                            }
                        }, LocalizedText.GUIStrings.Retry, LocalizedText.GUIStrings.Cancel).Launch();
                    }, true).Launch();
            }, true, true);
        }

        protected override void FinalUserFeedback()
        {
            LaunchSummaryScreenAndWait(x=>
            {
                var summaryBlockList = new List<SessionSummaryOverlayVM.SummaryBlockInfo>();

                // Blocks are added only for non-zero counts; for example, 3 transferred, 2 removed
                // and 0 issued gives two blocks.
                if(mWillTransferTools)
                {
                    if(mTransferToolList?.Count > 0)
                    {
                        summaryBlockList.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(LocalizedText.GUIStrings.Transfer,SoundFiles.PartialOperationSuccess, SoundFiles.OperationSuccess, mTransferToolList.Count, null, null, null, "Transferred {0}"));
                    }
                }
                if(mRemovedCount > 0)
                {
                    summaryBlockList.Add(new SessionSummaryOverlayVM.SummaryBlockInfo("Removed", SoundFiles.PartialOperationSuccess, SoundFiles.OperationSuccess, mRemovedCount, null, null, null, "Removed {0}"));
                }
                if(mIssuedCount > 0)
                {
                    summaryBlockList.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(LocalizedText.GUIStrings.Issued, SoundFiles.IssueWindowOpen, SoundFiles.ToolsAreIssued, mIssuedCount, null, null, null));
                }
                return new SessionSummaryOverlayVM(summaryBlockList, mInfo, 0, 0, 10, x.Item2, null, LocalizedText.GUIStrings.CONTINUE_ALL_CAPS, x.Item1, LocalizedText.GUIStrings.LOGOUT_ALL_CAPS);
            });
            NextTask();
        }

        private void LogInAsDropOffDevice()
        {
            // Logs in to the service as a drop-off device with the current employee's badge,
            // casting the service interface to IDropOffDeviceService. The login result is not
            // kept.
            LockerHubServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.ToolRemoveProcessVM6,
              () => { mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.ServiceError_DeviceId4, (Func<WcfDropOffDeviceLogInInfo>)(() => ((IDropOffDeviceService)mInfo.ServiceInterface).LogIn(AuthenticationCredentialTypes.Badge, mInfo.CurrentEmployee.Badge, null)), false, true); },
              false, true);
        }

        private void PickTransferLocation()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolRemoveProcessVM7, mInfo, ShowLocationPicker,
                GeneralTaskLaunchErrorHandler);
        }

        private void ShowLocationPicker()
        {
            new ToolHomeLocationPickerOverlayVM(mInfo, mInfo.DeviceLocation.Id, SelectedTransferLocation).Launch();
        }

        //callback function for ShowLocationPicker
        private void SelectedTransferLocation(LocationTreeDisplay newLocation)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolRemoveProcessVM10, mInfo, () =>
            {
                if(newLocation != null)
                {
                    // Picking this device's own location, or cancelling (null), ends the process
                    // with a confirmation condition instead of transferring.
                    if(newLocation.Id == mInfo.DeviceLocation.Id)
                    {
                        NextTask(new ConditionInfo(ConditionCodes.Confirmation, ConditionLocations.ToolRemoveProcessVM10), true);
                        return;
                    }
                    mWillTransferTools = true;
                    mTransferLocation = newLocation;
                    StartTransferRemoveProcess(true);
                    return;
                }
                NextTask(new ConditionInfo(ConditionCodes.Confirmation, ConditionLocations.ToolRemoveProcessVM10), true);
            }, GeneralTaskLaunchErrorHandler);
        }

        private void StartTransferRemoveProcess(bool toolsWillBeTransferred)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolRemoveProcessVM9, mInfo, () => QueryToolsForTransfer(toolsWillBeTransferred), GeneralTaskLaunchErrorHandler);
        }

        private void QueryToolsForTransfer(bool toolsWillBeTransferred)
        {
            List<ToolDisplay> all;
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // Loads the tools whose location is this device's location. The connection is
                // closed before the selection screen opens.
                all = new ToolDisplayGetter(conn, mInfo.UserDefinedFieldCache).FilterByLocationId(mInfo.DeviceLocation.Id, false);
            }

            List<ToolDisplay> toShow;
            // For a transfer, tools with no compartment are listed too, keeping those outside kits
            // whose master tool's issue behaviour passes ValidToIssueOrReturnFromRfidCabinet. For
            // plain removal, only non-kit tools that sit in a compartment are listed.
            if(toolsWillBeTransferred)
            {
                toShow = all.Where(di => di.IsInKit == false && IssueBehaviorHelper.ValidToIssueOrReturnFromRfidCabinet(((AbstractToolDisplay)di).MasterTool.IssueBehavior)).ToList();
            }
            else
            {
                toShow = all.Where(di => di.CompartmentInfo != null && di.IsInKit == false).ToList();
            }
            new RemoveToolsFromCompartmentSelectVM(mInfo, toShow, SetToolsToRemove, true).Launch();
        }

        private void SetToolsToRemove(List<ToolDisplay> selectedTools)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolRemoveProcessVM11, mInfo, () =>
            {
                if(selectedTools != null)
                {
                    // Only tools with a compartment need physical removal, while the transfer list
                    // keeps the whole selection. For example, picking 3 tools where one has no
                    // compartment queues 2 and transfers 3.
                    mRemoveToolQueue = new Queue<ToolDisplay>(selectedTools.Where(t => t.CompartmentInfo != null));
                    if(mWillTransferTools)
                    {
                        mTransferToolList = selectedTools;
                    }

                    AdvanceNextToolToRemove();
                    return;
                }
                // A null selection means the picker was cancelled.
                NextTask(new ConditionInfo(ConditionCodes.Confirmation, ConditionLocations.ToolRemoveProcessVM11), true);
            }, GeneralTaskLaunchErrorHandler);
        }
    }
}
