using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using GuiShared;
using GuiShared.ViewModels;
using GuiShared.GuiUpdaters;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;

namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit
{
	public class CompartmentEditProcessVM:AbstractToolReturnWorkFlow
	{
		protected int mCompartmentAddress;
		protected bool mNewInventoryBeingLoaded;
		protected bool mOldInventoryWasIssued;
		protected bool mNewInventoryWasIssued;

		protected CompartmentTypes mNewCompartmentType;
		protected ToolDisplay mNewInventory;

		protected bool mValidToChangeToDropOff;
		protected ToolDisplay mOldInventory;
		protected WcfCompartment mExistingCompartment;
		private readonly Action<object> mCallback;

		public CompartmentEditProcessVM(IDeviceInfo info, Action<object> callback):base(info)
		{
			mCallback = callback;
		}

		protected override void OnWorkFlowCompleted()
		{
			base.OnWorkFlowCompleted();
			mCallback?.Invoke(null);
		}

		protected override List<Action> MakeTaskList()
		{
			List<Action> taskList = new List<Action>
			{
				SelectTargetCompartment,
				LoadInfoForExistingCompartment,
				SelectCompartmentOperation,
				IssueExistingInventoryIfRequired,
				SelectNewInventoryContents,
				LoadNewInventoryIfRequired,
				UpdateCompartment,
				ResetUserSelections,
				FinalUserFeedback
			};
			return taskList;
		}

		/// <summary>
		/// Returns a list of compartment addresses that cannot be selected for editing.  Generally list all
		/// non-FlexHub doors.  However, this method can be overriden to get some value for performance.
		/// </summary>
		protected virtual List<int> GetNotSelectableCompartmentAddresses(List<FxModuleItem> modules)
		{
			return (from item in modules where (!item.ItemType.SupportsModeToggle()) && (item.Address > 0) select item.Address).ToList();
		}

		protected virtual void ResetUserSelections()
		{
			// These are set after the first iteration.
			mOldInventory = null;
			mNewInventory = null;
			NextTask(null, true);
		}

		protected virtual void SelectTargetCompartment()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(
				ConditionLocations.CompartmentEditProcessVM_StartSelectTargetCompartment,
				mInfo,
				() =>
				{
					var fxSetups = (mInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw)?.FxSetup?.SetupInfo.GetListOfModuleItems().ToList();
					if ((fxSetups == null) || (fxSetups.Count == 0))
					{
						throw new ToolControlException(new ConditionInfo(ConditionCodes.CompartmentEditProcessVM_FxSetups_not_populated_on_MainHardware, ConditionLocations.CompartmentEditProcessVM_SelectTargetCompartment_FxSetups_cannot_be_null), null);
					}
					mValidToChangeToDropOff = fxSetups.Any(m => m.ItemType == FxModuleItemTypes.FlexhubFX);

					var notSelectableAddresses = GetNotSelectableCompartmentAddresses(fxSetups);
					// First tell them what doors are available for editing
					FxLocker.DoorOperations.LedIndicateAvailableDoors(
						mInfo,
						notSelectableAddresses,
						() =>
						{
							// Show the selector.
							new FxDoorPickerVM(
								mInfo,
								selectedDoorAddress =>
								{
									Log.Write($"selected door address: {selectedDoorAddress}");
									mCompartmentAddress = selectedDoorAddress ?? -1;
									NextTask(mCompartmentAddress != -1 ? null : new ConditionInfo(ConditionCodes.USER_CANCELED, ConditionLocations.CompartmentEditProcessVM_StartSelectTargetCompartment), true);
								},
								$"{GUIStrings.Select}: {GUIStrings.Compartment}",
								true,
								notSelectableAddresses
							).Launch();
						});
				},
				GeneralTaskLaunchErrorHandler
			);
		}

		private void LoadInfoForExistingCompartment()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(
				ConditionLocations.CompartmentEditProcessVM_StartGetExistingCompartment,
				mInfo,
				() =>
				{
					mOldInventoryWasIssued = false;
					mNewInventoryWasIssued = false;
					if (mCompartmentAddress == -1)
					{
						// Don't bother - this shouldn't happen, but a safe-guard.
						mExistingCompartment = null;
						mOldInventory = null;
						NextTask(null, true);
						return;
					}
					// First get the compartment.
					using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
					{
						conn.Open();
						mExistingCompartment = new WcfCompartmentGetter(conn).GetByDeviceLocationAndCompartmentNumber(mInfo.DeviceLocation.Id, mCompartmentAddress);
						if (mExistingCompartment == null)
						{
							throw new ToolControlException(
								new ConditionInfo(ConditionCodes.FRONTEND_READ_NOT_FOUND,
									ConditionLocations.CompartmentEditProcessVM_StartGetExistingCompartment,
									$"No compartment found for door {mCompartmentAddress}"), null);
						}

						if (mExistingCompartment.ToolID != null) // Yes there is a tool ID. We need to download it if we can.
						{
							mOldInventory = new ToolDisplayGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(mExistingCompartment.ToolID.Value);
						}
						else // No tool Id so nothing to check.
						{
							mOldInventory = null;
						}
					}
					// Yes, right now simply checking if the compartment type is of a type
					// that is allowed to have its inventory in process. However, this could be expanded
					// to any compartment.
					if (!mExistingCompartment.Type.SupportsToolsInProcess())
					{
						// Just move on, not an inventory for which we need to check in process.
						NextTask(null, true);
						return;
					}
					new PleaseWaitVM(
						() =>
						{
							// If it IS a compartment we need to make sure it is not running a tool.
							var compartmentHasDropOffTool = false;
							LockerHubServiceOperationWrapper.TryServiceOp_Exception(
								mInfo,
								ConditionLocations.CompartmentEditProcessVM_OnLoadInfoForExistingCompartmentCheckForRunningTool,
								() =>
								{
									if (mInfo.ServiceInterface.ToolsInProcessFilterByLocationIdOrDestLocationId(mInfo.DeviceLocation.Id).Any(tip => tip.Compartment == mCompartmentAddress))
									{
										compartmentHasDropOffTool = true;
									}
								});
							if (compartmentHasDropOffTool)
							{
								new DialogOverlayVM(
									GUIStrings.SelectedCompartmentContainsInProcessTool,
									mInfo,
									(r) =>
									{
										if (r)
										{
											// Redo the task list, this will get a different list.
											AlterTaskList(MakeTaskList());
											NextTask(null, true);
										}
										else // No we don't want to do that - go to next item to end the process.
										{
											NextTask(new ConditionInfo(ConditionCodes.USER_CANCELED, ConditionLocations.CompartmentEditProcessVM_OnLoadInfoForExistingCompartmentCheckForRunningToolNoOverride), true);
										}
									},
									GUIStrings.SelectNewValue,
									GUIStrings.Cancel,
									0
								).Launch();
							}
							else
							{
								NextTask(null, true);
							}
						},
						GUIStrings.Downloading,
						mInfo,
						ConditionLocations.CompartmentEditProcessVM_OnLoadInfoForExistingCompartmentCheckForRunningTool,
						null,
						false,
						() =>
						{
							NextTask(new ConditionInfo(ConditionCodes.FRONTEND_LOCKERHUBSERVICEERROR, ConditionLocations.CompartmentEditProcessVM_OnLoadInfoForExistingCompartmentCheckForRunningTool), true);
						}
					).Launch();
				},
				GeneralTaskLaunchErrorHandler);
		}


		protected virtual void SelectCompartmentOperation()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_StartSelectCompartmentOperation, mInfo, () =>
			{
				if (mExistingCompartment == null) // This should not happen, just a safeguard.
				{
					mNewInventoryBeingLoaded = false;
					NextTask(null, true);
					return;
				}
				// We have the compartment and tool ID (if any).  Offer selection of what to do next.
				var selections = new List<ScreenObjectSelectorDisplay>();
				switch (mExistingCompartment.Type)
				{
					case CompartmentTypes.Inventory:
						if (mValidToChangeToDropOff)
						{
							selections.Add(new ScreenObjectSelectorDisplay(new NameId(2, GUIStrings.Change + " " + GUIStrings.Inventory + " => " + GUIStrings.DropOff), (x) =>
							{
								mNewCompartmentType = CompartmentTypes.DropOff;
								mNewInventoryBeingLoaded = false;
								// We must issue the inventory since we are converting to a drop off.
								NextTask(null, true);
							}, mInfo));
						}
						selections.Add(new ScreenObjectSelectorDisplay(new NameId(3, GUIStrings.ChangeAssignedInventory), x => ExecuteChangeAssignedInventoryChoice(), mInfo));
						if (mOldInventory != null)
						{
							selections.Add(new ScreenObjectSelectorDisplay(new NameId(4, GUIStrings.RemoveAssignedInventory), (x) =>
							{
								mNewCompartmentType = CompartmentTypes.Inventory;
								mNewInventoryBeingLoaded = false;
								NextTask(null, true);
							}, mInfo));
						}
						break;
					case CompartmentTypes.DropOff:
						selections.Add(new ScreenObjectSelectorDisplay(new NameId(1, GUIStrings.Change + " " + GUIStrings.DropOff + " => " + GUIStrings.Inventory), (x) =>
						{
							mNewCompartmentType = CompartmentTypes.Inventory;
							mNewInventoryBeingLoaded = true;
							NextTask(null, true);
						}, mInfo));
						// There could not have been an inventory in a drop off so is nothing to unload.
						break;
				}
				selections.Add(new ScreenObjectSelectorDisplay(new NameId(5, GUIStrings.Cancel), (x) =>
				{
					Log.Write("User selected cancel for operation, resetting task list to start over.");
					AlterTaskList(MakeTaskList());
					NextTask(null, true);
				}, mInfo));
				string message = $"{GUIStrings.Compartment} {mCompartmentAddress}: {GUIStrings.SelectOptionPrompt}";
				if (mOldInventory != null)
				{
					message = $"{message}\n{GUIStrings.CurrentlyContains}:\n{mOldInventory.PrimaryGridData}\n{mOldInventory.ToolDescriptionString}";
				}
				new DialogMultiButtonVM(mInfo, message, selections, false, () =>
				{
					NextTask(new ConditionInfo(ConditionCodes.USER_CANCELED, ConditionLocations.CompartmentEditProcessVM_StartSelectCompartmentOperation), true);
				}).Launch();
			},
			GeneralTaskLaunchErrorHandler);
		}

		protected void ExecuteChangeAssignedInventoryChoice()
		{
			if (WcfCompartment.IsCompartmentNumberFlexHub(mCompartmentAddress))
			{
				mNewCompartmentType = CompartmentTypes.Inventory;
			}
			else
			{
				mNewCompartmentType = CompartmentTypes.RemoteVending;
			}
			mNewInventoryBeingLoaded = true;
			NextTask(null, true);
		}

		/// <summary>
		/// Will instruct user to remove existing inventory and will issue it if required.
		/// </summary>
		private void IssueExistingInventoryIfRequired()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_OnIssueExistingInventoryIfRequired,
				mInfo,
				() =>
				{
					if ((mOldInventory == null) || mOldInventory.IsIssued)
					{
						mOldInventoryWasIssued = false;
						NextTask(null, true);
						return;
					}
					IssueExistingInventory();
				},
				GeneralTaskLaunchErrorHandler);
		}

		/// <summary>
		/// Just issues the existing tools
		/// </summary>
		protected virtual void IssueExistingInventory()
		{
			DoorOperations.LedIndicateOpenDoor(mInfo, mCompartmentAddress,
				() =>
				{
					DoorOperations.OpenDoorAndMonitor(mInfo, mCompartmentAddress, GUIStrings.RemoveTool + ". " + GUIStrings.CloseDoor, // Reason codes
						new List<FxDoorOperationCancelReasons>() {
							FxDoorOperationCancelReasons.DoorClosed,
							FxDoorOperationCancelReasons.DoorClosedWithTool,
							FxDoorOperationCancelReasons.DoorClosedWithoutTool
						},
						(r) =>
						{
							if (r == ConditionCodes.USER_CANCELED)
							{
								// Last changed to out of hand close door and ignore user input complex problem here
								// done as the simple way to make them stop doing what they were doing that they were told
								// since the message would end otherwise.
								MakeUserCloseDoorThenProceed(
									mCompartmentAddress,
									GUIStrings.CloseDoor,
									ConditionCodes.USER_CANCELED,
									ConditionLocations.CompartmentEditProcessVM_On_Issue_Exisitng_Inventory_Close_Door);
							}
							else
							{
								CompleteIssueTransaction(r);
							}
						},
						null,
						mOldInventory);
				});
		}

		/// <summary>
		/// This will conclude the issue transaction if successful. All errors it returns will be localieed before returning
		/// since it is hard over time and in the future to trace back where a given condition came from. NOTE:
		/// for remote vending this leaves the existing inventory still assigned to the compartment but hardware wise there
		/// is nothing there.
		/// </summary>
		protected void CompleteIssueTransaction(ConditionCodes result)
		{
			try
			{
				mOldInventory.IssueOne(mInfo.CurrentEmployee, mInfo.EventInfo, true);
				var update = mOldInventory.WcfUpdate(DateTime.UtcNow, mInfo.CurrentEmployee);
				new ToolChangeLocalUpdater(new List<WcfToolChangeUpdate>() { update }, mInfo.EventInfo, mInfo.UserDefinedFieldCache).Execute(mInfo.CurrentEmployee.Id, mInfo.EventManager, mInfo.DbConnectionString);
				mOldInventoryWasIssued = true;
				NextTask(new ConditionInfo(result, ConditionLocations.CompartmentEditProcessVM_OnIssueExistingInventoryIfRequired), true);
			}
			catch (Exception e)
			{
				Log.Write(e);
				new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.UNKNOWN_ERROR, ConditionLocations.CompartmentEditProcessVM_OnIssueExistingInventoryIfRequired,
					GUIStrings.FailedToIssueRemovedTool),
				mInfo,
				() => { NextTask(new ConditionInfo(result, ConditionLocations.CompartmentEditProcessVM_OnIssueExistingInventoryIfRequired), true); }).Launch();// Whatever the user picks here we let it go since the summary screen will give them another chance to tell them what isn't right.
			}
		}

		protected virtual void SelectNewInventoryContents()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_StartSelectHubInventoryContentsTask, mInfo, () =>
			{
				// If the new compartment type is a drop off then the new inventory is null to indicate as such.
				if (mNewCompartmentType == CompartmentTypes.DropOff ||
					!mNewInventoryBeingLoaded)
				{
					mNewInventoryBeingLoaded = false;
					mNewInventory = null;
					NextTask(null, true);
					return;
				}
				List<ToolDisplay> candidates;
				using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
				{
					conn.Open();
					candidates = GetNewInventoryCandidates(conn);
				}
				// If we are here we need to ask the user what should go there.
				new ToolSingleSelectVM(
					mCompartmentAddress == 0 ? GUIStrings.SelectItemToAssign : string.Format(GUIStrings.SelectCompartmentInventoryPrompt, mCompartmentAddress),
					mInfo,
					candidates,
					t =>
					{
						mNewInventory = t;
						if (t == null) // Then no inventory contents will be assigned.
						{
							HandleNoInventorySelection();
							return;
						}
						NextTask(null, true);
					}).Launch();
			},
			GeneralTaskLaunchErrorHandler);
		}

		/// <summary>
		/// Gets a list of tools that are eligible to be new inventory for a locker hub compartment.  This can be used by derived classes to present a different
		/// list for a current compartment.
		/// </summary>
		protected virtual List<ToolDisplay> GetNewInventoryCandidates(DbConnection dbConnection)
		{
			return new ToolDisplayGetter(dbConnection, mInfo.UserDefinedFieldCache).FilterByActiveNotAssignedToCompartment()
				.Where(tc => tc.MasterTool.IssueBehavior.ValidInLockerHubCompartment() && !tc.IsInKit)
				.ToList();
		}

		/// <summary>
		/// Handles the situation where no new inventory contents was selected.  This can be used by derived classes to cancel this task (which would typically be
		/// done where the compartment process allowed the compartment to be empty) or to alter the normal behavior of leaving the compartment empty.
		/// </summary>
		protected virtual void HandleNoInventorySelection()
		{
			new DialogOverlayVM(GUIStrings.LeaveEmptyCompartment, mInfo, x =>
			{
				if (x)
				{
					mNewInventoryBeingLoaded = false;
					mNewInventory = null;
					NextTask(null, true);
				}
				else // Simply restart the process.
				{
					NextTask(new ConditionInfo(ConditionCodes.USER_CANCELED, ConditionLocations.CompartmentEditProcessVM_OnHandleNoInventorySelection), true);
				}
			}, GUIStrings.LeaveEmpty, GUIStrings.Cancel, 15).Launch();
		}

		private void LoadNewInventoryIfRequired()
		{
			ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_StartLoadNewInventoryIfRequired,
				mInfo,
				() =>
				{
					if (!mNewInventoryBeingLoaded || (mNewInventory == null))
					{
						Log.Write("Skipping load of new inventory");
						NextTask(null, true);
						return;
					}
					LoadNewInventory();
				},
				GeneralTaskLaunchErrorHandler);
		}

		/// <summary>
		/// Loads the new inventory.  NOTE: It should not assign the tool to the compartment - this is done as the last step
		/// after the update is successful - just as issuing/returning is done at that point, that way if there is a failure
		/// the user isn't left thinking something was done when it was not.
		/// </summary>
		protected virtual void LoadNewInventory()
		{
			DoorOperations.LedIndicateOpenDoor(mInfo, mCompartmentAddress, () =>
			{
				DoorOperations.OpenDoorAndMonitor(mInfo, mCompartmentAddress, GUIStrings.LoadCompartmentInventoryInstructions, // Reason codes
					new List<FxDoorOperationCancelReasons>() {
						FxDoorOperationCancelReasons.DoorClosed,
						FxDoorOperationCancelReasons.DoorEmpty,
						FxDoorOperationCancelReasons.DoorClosedWithTool,
						FxDoorOperationCancelReasons.DoorClosedWithoutTool
					},
					(r) =>
					{
						if (r == ConditionCodes.USER_CANCELED)
						{
							MakeUserCloseDoorThenProceed(
								mCompartmentAddress,
								GUIStrings.CloseDoor,
								ConditionCodes.USER_CANCELED,
								ConditionLocations.CompartmentEditProcessVM_On_Load_New_Inventory_Close_Door);

						}
						else if (r == ConditionCodes.FRONTEND_LOCKERHUBDOOREMPTY)
						{
							mNewInventoryBeingLoaded = false;
							MakeUserCloseDoorThenProceed(
								mCompartmentAddress,
								GUIStrings.CloseDoor,
								ConditionCodes.CENTRAL_OPERATION_SUCCESSFUL,
								ConditionLocations.CompartmentEditProcessVM_On_Load_New_Inventory_Compartment_Left_Empty);
						}
						else
						{
							NextTask(new ConditionInfo(r, ConditionLocations.CompartmentEditProcessVM_StartLoadNewInventoryIfRequired), true);
						}
					},
					null,
					mNewInventory);
			});
		}

		private void UpdateCompartment()
		{
			// If no sort of compartment we can proceed do nothing.
			if (mExistingCompartment == null)
			{
				NextTask(null, true);
				return;
			}

			var update = GetCompartmentUpdate();

			var success = false;
			ExceptionHelper.ExceptionDisplayHandler(
				ConditionLocations.CompartmentEditProcessVM_UpdateCompartment_Update_Failed,
				mInfo,
				() =>
				{
					new CompartmentGuiUpdater(new List<WcfCompartmentUpdate>() { update }, mInfo.EventInfo).Execute(mInfo.CurrentEmployee.Id, mInfo.EventManager, mInfo.DbConnectionString);
					success = true;
				},
				() =>
				{
					if (!mNewInventoryBeingLoaded || (mNewInventory == null))
					{
						Log.Write("Tool was not loaded so no need to reopen door");
						NextTask(null, true);
						return;
					}
					DoorOperations.LedIndicateOpenDoor(mInfo, mCompartmentAddress, () =>
					{
						DoorOperations.OpenDoorAndMonitor(mInfo, mCompartmentAddress, GUIStrings.RemoveTool,
							// Reason codes
							new List<FxDoorOperationCancelReasons>() {
								FxDoorOperationCancelReasons.DoorClosedWithTool,
								FxDoorOperationCancelReasons.DoorClosedWithoutTool
							},
							(r) =>
							{
								// So simple way to make user start over if what they were doing failed.
								ConditionCodes result = r == ConditionCodes.USER_CANCELED ? ConditionCodes.UNKNOWN_ERROR : r;
								NextTask(new ConditionInfo(result, ConditionLocations.CompartmentEditProcessVM_Update_Compartment), true);
							},
							null,
							mNewInventory
						);
					});
				});

			// Now in the event of a successful update of the compartment we also want to update the status of the tool to be consistent.
			if (success)
			{
				if (mNewInventory != null)
				{
					ExceptionHelper.ExceptionDisplayHandler(
						ConditionLocations.CompartmentEditProcessVM_UpdateCompartment_Local_Update_of_TOol_Failed,
						mInfo,
						() =>
						{
							// First make sure this is not done unless successful. This is a larger catch that just
							// allows us to make sure the backend updates of the compartment and the tool match so
							// the resiil that is seen on the users screen is better matching. EVen if this fails there
							// is still an update issue though.
							try
							{
								if (mNewInventoryBeingLoaded && mNewInventory.IsIssued)
								{
									// Do not do an update if a throw does not happen.
									try
									{
										mNewInventory.Return();
										UpdateInternalNewInventoryStatus();
										return;
									}
									catch
									{
										mNewInventoryBeingLoaded = false; // Clear the new inventory loaded bool because it is removed in exception handling below.
										throw;
									}
								}

								if ((!mNewInventoryBeingLoaded) && (!mNewInventory.IsIssued))
								{
									mNewInventory.IssueOne(mInfo.CurrentEmployee, mInfo.EventInfo, true);
									UpdateInternalNewInventoryStatus();
									mNewInventoryWasIssued = true;
								}
							}
							catch (ToolControlException et)
							{
								// Keep  the underlying causes. If this happens it isn't horrible. Letting them know as best we can.
								et.Condition.Details = "Failed to update the tool's issued status. It may need to be manually corrected. " + et.Condition.Details;
								throw;
							}
							catch (Exception e)
							{
								throw new ToolControlException(new ConditionInfo(ConditionCodes.UNKNOWN_ERROR, ConditionLocations.CompartmentEditProcessVM_UpdateCompartment_Local_Update_of_TOol_Failed, "Failed to update the tool's issued status. It may need to be manually corrected."), e);
							}
						});
				}
				NextTask(null, true);
			}
		}

		private void UpdateInternalNewInventoryStatus()
		{
			var toolUpdate = mNewInventory.WcfUpdate(DateTime.UtcNow, mInfo.CurrentEmployee);
			new ToolChangeLocalUpdater(new List<WcfToolChangeUpdate>() { toolUpdate }, mInfo.EventInfo, mInfo.UserDefinedFieldCache).Execute(mInfo.CurrentEmployee.Id, mInfo.EventManager, mInfo.DbConnectionString);
		}

		/// <summary>
		/// Gets the update for the selected compartment. NOTE: for the base implementation only the general compartment info. Subclasses MUST
		/// provide the data to extend the object graph in question if those additional aspects are to be updated.
		/// </summary>
		/// <returns>A read-write mode (transfer) version of the compartment and its extensions updated according to the selections made.</returns>
		protected virtual WcfCompartmentUpdate GetCompartmentUpdate()
		{
			mExistingCompartment.Type = mNewCompartmentType;
			mExistingCompartment.ToolID = mNewInventory?.Id;
			return new WcfCompartmentUpdate(mExistingCompartment, false);
		}

		protected virtual void FinalUserFeedback()
		{
			LaunchSummaryScreenAndWait(x =>
			{
				var summaryBlocks = new List<SessionSummaryOverlayVM.SummaryBlockInfo>
				{
					new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.Changed, SoundFiles.success, SoundFiles.NOT_CHANGED,1,null,null,null,"Changed {0}")
				};
				if (mNewInventoryBeingLoaded)
				{
					summaryBlocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.Returned, SoundFiles.returnItems, SoundFiles.NOT_RETURNED));
				}
				if (mOldInventoryWasIssued || mNewInventoryWasIssued)
				{
					int issuedCount = 0;
					if (mOldInventoryWasIssued)
					{
						++issuedCount;
					}
					if (mNewInventoryWasIssued)
					{
						++issuedCount;
					}
					summaryBlocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.Issued, SoundFiles.issueItems, SoundFiles.NOT_ISSUED, issuedCount));
				}
				return new SessionSummaryOverlayVM(summaryBlocks, mInfo, 0, 0, 10, x.Item2, null, GUIStrings.CONTINUE_ALL_CAPS, AllowProcessRestartAtSummary ? (Func<bool>)(() => { AlterTaskList(MakeTaskList()); return x.Item1(); }) : x.Item1, GUIStrings.LOGOUT_ALL_CAPS);
			});
			NextTask(null, true);
		}

		/// <summary>
		/// Indicates if at the summary screen that another can be started immediately instead of logging out.  This can be overridden by
		/// subclasses to limit it if desired.
		/// </summary>
		protected virtual bool AllowProcessRestartAtSummary => true;
	}
}
