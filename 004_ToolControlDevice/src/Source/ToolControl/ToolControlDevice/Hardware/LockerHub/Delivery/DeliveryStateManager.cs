/*
 * Runs a locker-hub delivery session as an ordered list of steps. It loads in-process tools from
 * the service, lets the user pick a recipient employee, then that employee's tools, then a free
 * compartment, opens that door to secure the tools, reports the delivery to the service and shows
 * a summary. Each step stores its result in a field (candidates, blocked compartments, employee,
 * tools, compartment address) that later steps read, so the order in MakeTaskList matters. A step
 * ends by calling NextTask with null to continue or with a ConditionInfo such as UserCanceled.
 * SecureTool can re-insert the compartment and secure steps when the chosen compartment is not
 * empty.
 */
namespace ToolControlDevice.Hardware.LockerHub.Delivery
{
    using Common;
    using GuiShared;
    using GuiShared.Events;
    using GuiShared.ViewModels;
    using ToolControlGUI;
    using ToolControlGUI.PersonalTools;
    using ToolControlGUI.Printer;
    using ToolControlGUI.Shared;
    using ToolControlGUI.Shared.Devices;
    using ToolControlGUI.Shared.SelectorLists;
    using ToolControlGUI.Tools.DisplayClasses;
    using ToolControlSystem;
    using LocalizedText = ToolControlSystem.LocalizedText;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Interfaces;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using ToolControlDevice.Hardware.LockerHub.FxLocker;
    using ToolControlGUI.Tools.Selectors;
    using ToolControl.Database.DisplayClasses;

    /// <summary>
    /// Direct a workflow for delivery.
    /// </summary>
    public class DeliveryStateManager : AbstractToolReturnWorkFlow
    {
        #region Private Members

        /// <summary>
        /// holds a list of delivery candidates
        /// </summary>
        private List<ValueTuple<WcfToolInProcess, IDropOffToolDisplay>> mDeliveryCandidates;

        /// <summary>
        /// compartments that are not available for delivery as another employee
        /// is already inserted there
        /// </summary>
        private List<int> mCompartmentsNotAvailable;

        /// <summary>
        /// An instance of selected employee object
        /// </summary>
        private IScreenObject mSelectedEmployee;

        /// <summary>
        /// An instance of selected tool 
        /// </summary>
        private List<IDropOffToolDisplay> mSelectedTools;

        /// <summary>
        /// Holds compartment address
        /// </summary>
        private int mCompartmentAddress;

        /// <summary>
        /// Passed to the display factories when candidate tools are wrapped as IDropOffToolDisplay
        /// objects, so delivery displays share one cache.
        /// </summary>
        private readonly ToolDisplayCache mToolDisplayCache;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DeliveryStateManager"/> class.        
        /// </summary>
        /// <param name="info">instance of DeviceInfo</param>
        /// <param name="toolDisplayCache"></param>
        public DeliveryStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache) : base(info) 
        {
            mToolDisplayCache = toolDisplayCache;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Later steps depend on fields set by earlier ones: SelectDeliveryTools reads
        /// mSelectedEmployee, SecureTool reads mCompartmentAddress, and
        /// RequestWaitingToBeReceivedToolUpdates reads mSelectedTools, so the order here must be
        /// kept.
        /// </summary>
        protected override List<Action> MakeTaskList()
        {
            return new List<Action>
            {
                GetInfoFromService,
                SelectDeliverToEmployee,
                SelectDeliveryTools,
                SelectDeliveryCompartment,
                SecureTool,
                RequestWaitingToBeReceivedToolUpdates,
                FinalUserFeedback,
            };
        }        
        /// <summary>
        /// Fetches in-process tools behind a please-wait screen. It fills mCompartmentsNotAvailable
        /// and mDeliveryCandidates for the later selection steps. The wait screen's cancel delegate
        /// ends the session with UserCanceled.
        /// </summary>
        private void GetInfoFromService()
        {
            PleaseWaitVM wait = new PleaseWaitVM(
                delegate
                {
                    LockerHubServiceOperationWrapper.TryServiceOp_Exception(mInfo,
                        ConditionLocations.GetInfoFromService,
                        delegate
                    {
                        IDropOffDeviceService interfaceToServer = mInfo.ServiceInterface;
                        // This query matches the location or the destination location, so every
                        // compartment used by any in-process tool at this device ends up in
                        // mCompartmentsNotAvailable.
                        List<WcfToolInProcess> toolsInProcess = interfaceToServer.ToolsInProcessFilterByLocationIdOrDestLocationId(mInfo.DeviceLocation.Id);
                        // tools that are in process and are destined to this location
                        mCompartmentsNotAvailable = toolsInProcess.Where(tip => tip.Compartment.HasValue).Select(tip => tip.Compartment.Value).Distinct().ToList();
                        // The second query runs only when at least one in-process tool has both a
                        // destination employee and a destination location. Candidates are then
                        // limited to tools with a destination employee, no compartment yet, and
                        // the current user as responsible employee. When Item2 is null, the tool
                        // is wrapped as a personal tool built from Item3.
                        if (toolsInProcess.Any(tip => tip.DestEmpId.HasValue && tip.DestLocationId.HasValue))
                        {
                            mDeliveryCandidates = interfaceToServer.ToolsInProcessFilterByDestLocationId(mInfo.DeviceLocation.Id)
                                .Where(tip => tip.Item1.DestEmpId.HasValue && !tip.Item1.Compartment.HasValue && tip.Item1.RespEmpId == mInfo.CurrentEmployee.Id)
                                .Select(x => new ValueTuple<WcfToolInProcess, IDropOffToolDisplay>(x.Item1, x.Item2 != null ? ToolControlGUI.Tools.DisplayClasses.ToolDisplayFactory.CreateDropOffToolDisplay(x.Item2, mToolDisplayCache) : new DropOffPersonalTool(x.Item3, mToolDisplayCache))).ToList();
                        }
                        else
                        {
                            // An empty list instead of null lets the employee selector build zero
                            // groups and show its no-tools warning.
                            mDeliveryCandidates = new List<ValueTuple<WcfToolInProcess, IDropOffToolDisplay>>();
                        }
                    },
                        true,
                        true);

                    // Reached once the wrapped service operation returns, and moves on to
                    // recipient selection.
                    NextTask(null);    
                },
                LocalizedText.GUIStrings.Downloading,
                mInfo,
                ConditionLocations.GetInfoFromService,
                null,
                false,
                delegate
                {
                    NextTask(new ConditionInfo(ConditionCodes.UserCanceled, ConditionLocations.GetInfoFromService));
                });

            wait.Launch();
        }
        /// <summary>
        /// Create a select employee VM and display to the user.
        /// </summary>
        private void SelectDeliverToEmployee()
        {
            // Builds one selectable entry per destination employee by grouping candidates on
            // DestEmpId. Each label comes from GetEmployeeStringWithTools, and the Id is the
            // employee id that SelectDeliveryTools later filters on.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.SelectEmployee, mInfo, delegate
            {
                string title = GUIStrings.SelectEmployeeForToolDelivery;

                MultiItemSelectVM vm = new MultiItemSelectVM(mInfo,
                    title,
                    mDeliveryCandidates.GroupBy(tip => tip.Item1.DestEmpId, (Key, grp) => 
                        new SelectableScreenObject(grp.First().Item1.DestEmpId.Value, GetEmployeeStringWithTools(grp), false)),
                    delegate(List<IScreenObject> items)
                    {
                        if (items != null && items.Count > 0)
                        {
                            // Only the first selected item is kept, even though up to three may be
                            // selected. A null or empty list is treated as a cancel.
                            mSelectedEmployee = items[0];
                            Log.Write(string.Format("User selected {0}/{1}", mSelectedEmployee.Id, mSelectedEmployee.DisplayName));
                            NextTask(null);
                        }
                        else
                        {
                            Log.Write("User canceled selection");
                            NextTask(new ConditionInfo(ConditionCodes.UserCanceled, ConditionLocations.SelectEmployee));
                        }
                    },
                    isCancelable: true,
                    showSelectionCount: false,
                    selectedItemTextWrapping: false,
                    maxSelectableItems: 3,
                    columnCount: 2,                    
                    noItemsWarning: GUIStrings.NoToolsAvaliableForDelivery,
                    warningHorizontalAlignment: HorizontalAlignment.Center,
                    warningVerticalAlignment: VerticalAlignment.Top);


                vm.Launch();

                // The spoken prompt text switches to "none available" when there are no
                // candidates, so it matches the warning the selector shows.
                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(
                    new SoundInfo(
                        SoundFiles.UserInputRequired,
                        (this.mDeliveryCandidates.Count == 0 ? 
                        GUIStrings.NoneAvailable : title)));

            }, null);
        }
        /// <summary>
        /// Get the employee string with a max of 5 tools
        /// </summary>
        /// <param name="grp">delivery candidate data</param>
        /// <returns>string with a max of 5 tools</returns>
        private string GetEmployeeStringWithTools(IEnumerable<ValueTuple<WcfToolInProcess, IDropOffToolDisplay>> grp)
        {
            // Builds the label as the recipient name, a blank line, then up to five
            // "PrimaryGridData / description" lines joined by ",\n". For example, seven tools give
            // five lines followed by "+2 Tools". grp.First() is safe here because GroupBy never
            // yields an empty group.
            const int TOOL_COUNT = 5;
            StringBuilder sb = new StringBuilder(grp.First().Item1.DestEmpDisplayName + "\n\n");

            List<string> tools = new List<string>();

            foreach (var item in grp)
            {
                var tool = item.Item2;

                tools.Add(tool.PrimaryGridData + " / " + tool.ToolDescriptionString);
            }

            sb.Append(string.Join(",\n", tools.Take(TOOL_COUNT)));

            if (tools.Count > TOOL_COUNT)
            {
                sb.Append(string.Format("\n+{0} {1}", tools.Count - TOOL_COUNT, GUIStrings.Tools));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Select tools available for delivery.
        /// </summary>
        private void SelectDeliveryTools()
        {
            // Filters the candidates to the chosen employee and sorts them by PrimaryGridData
            // before the background task. The same filter runs again below to get the employee's
            // display name from the first match.
            var deliveryCandidates = mDeliveryCandidates
                .Where(tip => tip.Item1.DestEmpId == mSelectedEmployee.Id)
                .Select(tip => tip.Item2)
                .OrderBy(dropTool => dropTool.PrimaryGridData).ToList();

            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.SelectDeliveryTools, mInfo, delegate
            {
                // With selectAll true, all of the employee's tools start selected, and the screen
                // times out after 15 seconds of inactivity. In the callback, a null list counts as
                // zero tools. mSelectedTools is assigned even when the result is a cancel.
                ToolDeliverySelectVM vm = new ToolDeliverySelectVM(mInfo,
                    deliveryCandidates,
                    true,
                    new SelectableScreenObject(mSelectedEmployee.Id, mDeliveryCandidates.Where(x => x.Item1.DestEmpId == mSelectedEmployee.Id).First().Item1.DestEmpDisplayName, false),
                    delegate(List<IDropOffToolDisplay> toolsSelected)
                    {
                        int numberOfSelectedTools = toolsSelected != null ? toolsSelected.Count() : 0;
                        Log.Write(string.Format("User selected {0} tools", numberOfSelectedTools));
                        this.mSelectedTools = toolsSelected;
                        if (numberOfSelectedTools > 0)
                        {                            
                            NextTask(null);
                        }
                        else
                        {                            
                            NextTask(new ConditionInfo(ConditionCodes.UserCanceled, ConditionLocations.SelectDeliveryTools));
                        }
                    },
                    15);

                vm.Launch();

            }, null);
        }

        /// <summary>
        /// Prompt employee for the door/compartment
        /// </summary>
        private void SelectDeliveryCompartment()
        {
            // Lists compartments the picker must block: those with an address above zero that are
            // either not delivery candidates or already hold an in-process tool. For example, with
            // doors 1–4, where 2 is occupied and 4 is not a delivery candidate, the result is [2,
            // 4]. If the hardware is not an ILockerHubMainHw, the ?. operator leaves the list
            // null.
            ILockerHubMainHw mainHw = mInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw;
            List<int> notSelectableAddresses = mainHw?.FxSetup.CompartmentDisplays
                .Where(cd => 
                    cd.Module.Address > 0 == true && (cd.IsDeliveryCandidate() == false || mCompartmentsNotAvailable.Contains(cd.Module.Address)) == true)
                .Select(cd => 
                    cd.Module.Address).ToList();

            // The LEDs show the free doors first, and the picker opens in the callback, so lights
            // and screen present the same choice.
            DoorOperations.LedIndicateAvailableDoors(mInfo, notSelectableAddresses, () =>
            {
                var vm = new FxDoorPickerVM(mInfo,
                    (selectedDoorAddress) =>
                    {
                        Log.Write(string.Format("selected door address: {0}", selectedDoorAddress));
                        // A null selection, from cancel or timeout, becomes -1. That -1 is what
                        // turns the result into UserCanceled instead of continuing.
                        this.mCompartmentAddress = selectedDoorAddress ?? -1;
                        NextTask(mCompartmentAddress == -1 ? 
                        new ConditionInfo(ConditionCodes.UserCanceled, ConditionLocations.SelectCompartment) : null);
                    },
                    $"{GUIStrings.Select}: {GUIStrings.DeliveryCompartment}",
                    true,
                    notSelectableAddresses,
                    timeoutSec: 15);

                vm.Launch();
            });
        }

        /// <summary>
        /// Lights the chosen door and opens it with the secure-tool prompt. The listed reasons are
        /// the ones the door operation may report as cancellations. The result then decides between
        /// retrying, a cancel after the door is closed, or passing the code on.
        /// </summary>
        private void SecureTool()
        {
            DoorOperations.LedIndicateOpenDoor(mInfo, this.mCompartmentAddress, delegate
            {
                DoorOperations.OpenDoorAndMonitor(mInfo,
                    mCompartmentAddress,
                    GUIStrings.SecureToolToDeliver,
                    new List<FxDoorOperationCancelReasons>
                    {
                        FxDoorOperationCancelReasons.UserCanceled,
                        FxDoorOperationCancelReasons.Timeout,
                        FxDoorOperationCancelReasons.Rejected,
                        FxDoorOperationCancelReasons.HardwareError,
                    },
                    delegate(ConditionCodes result)
                    {
                        if (result == ConditionCodes.CompartmentNotEmpty)
                        {
                            // For an occupied compartment, compartment selection and SecureTool
                            // are pushed to the front of the task list. Then, once the user closes
                            // the door, the step proceeds with Success, so the user is asked for
                            // another compartment and the secure step runs again.
                            List<Action> tasks = GetCurrentTaskList();
                            tasks.Insert(0, SelectDeliveryCompartment); // re-ask employee for the compartment number.
                            tasks.Insert(1, SecureTool); // repeat
                            AlterTaskList(tasks);
                            MakeUserCloseDoorThenProceed(
                                mCompartmentAddress, 
                                GUIStrings.CloseDoor, 
                                ConditionCodes.Success, 
                                ConditionLocations.SecureTool);
                        }
                        else if (result == ConditionCodes.UserCanceled)
                        {
                            // A cancel still waits for the user to close the opened door before
                            // the session reports UserCanceled.
                            MakeUserCloseDoorThenProceed(
                                mCompartmentAddress, 
                                GUIStrings.CloseDoor, 
                                ConditionCodes.UserCanceled, 
                                ConditionLocations.DeliveryStateManager);
                        }
                        else
                        {
                            // Any other result, including success, is passed to NextTask as the
                            // condition for this step.
                            NextTask(new ConditionInfo(result, ConditionLocations.DeliveryStateManager));
                        }
                    }
                );                
            });
        }

        /// <summary>
        /// Reports the delivery to the service behind a please-wait screen. Service errors go to
        /// ServiceExceptionHandler under RequestToolUpdates.
        /// </summary>
        private void RequestWaitingToBeReceivedToolUpdates()
        {
            PleaseWaitVM wait = new PleaseWaitVM(
                delegate
                {
                    LockerHubServiceOperationWrapper.TryServiceOp_Exception(
                        mInfo,
                        ConditionLocations.RequestToolUpdates,
                        delegate
                        {
                            foreach (var selected in mSelectedTools)
                            {
                                // Each selected display is mapped back to its in-process record by
                                // comparing both IsPersonalTool and ItemId, so a personal tool and
                                // a regular tool with equal ItemId are not confused. The record's
                                // Id then goes into InProcessId for the service call below.
                                var match = mDeliveryCandidates.First(c => c.Item2.IsPersonalTool == selected.IsPersonalTool && c.Item2.ItemId == selected.ItemId);
                                selected.InProcessId = match.Item1.Id;
                            }

                            IDropOffDeviceService interfaceToServer = mInfo.ServiceInterface;
                            // Registers the selected tools as waiting to be received in the chosen
                            // compartment for the selected employee. InProcessId.Value was set in
                            // the loop above for every tool sent.
                            interfaceToServer.ToolsWaitingToBeReceived(
                                mCompartmentAddress,
                                mSelectedEmployee.Id, 
                                mSelectedTools.Select(u => u.InProcessId.Value).ToList());
                            // The DeliveryCompleted transition is published only after the service
                            // call returns, before the workflow moves on.
                            mInfo.EventManager.GetEvent<ToolControlDevice.Events.TipProcessTransitionEvent>().Publish(TipProcessTransitions.DeliveryCompleted);
                            NextTask(null);
                        }, 
                        true,
                        true);
                },
                LocalizedText.GUIStrings.Downloading,
                mInfo,
                ConditionLocations.RequestToolUpdates,
                null,
                delegate(ConditionCodes condition)
                {
                    ServiceExceptionHandler(condition, ConditionLocations.RequestToolUpdates);
                });

            wait.Launch();
        }

        /// <summary>
        /// Shows the delivery summary with a print option only when the configured printers support
        /// receipts. NextTask(null) runs after the display handler returns.
        /// </summary>
        private void FinalUserFeedback()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.FinalUserFeedback, mInfo, delegate
            {
                Action printReceiptCallback = null;
                
                string unsupportedPrintOptionMessage;
                // The unsupported-print message is not used here. Its only effect is that
                // printReceiptCallback stays null, so the summary gets no print action.
                if (ReceiptMaker.IsPrintSupported(mInfo.Printers, out unsupportedPrintOptionMessage))
                {
                    printReceiptCallback = PrintDeliveryReceipt;
                }

                LaunchSummaryScreenAndWait(x => ToolControlGUI.Shared.Devices.SessionSummaryFactory.CreateToolDeliverySessionSummaryVM(mSelectedTools, mInfo, x.Item1, printReceiptCallback, 10, x.Item2));

            }, null);

            NextTask(null);
        }

        /// <summary>
        /// Prints a three-line heading before the tool details: the delivering user, the local
        /// date, time and location, and the item count with the recipient's name. The time is taken
        /// in UTC and converted to local time for both date and time.
        /// </summary>
        private void PrintDeliveryReceipt()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.PrintDelivery, mInfo, delegate
            {
                List<string> heading = new List<string>();
                DateTime now = DateTime.UtcNow;
                heading.Add($"Delivery receipt for {mInfo.CurrentEmployee.DisplayName}");
                heading.Add(now.ToLocalTime().ToShortDateString() + " " + now.ToLocalTime().ToShortTimeString() + " at " + mInfo.DeviceLocation.Name);
                heading.Add($"{mSelectedTools.Count} items delivered for {mSelectedEmployee.DisplayName}");
                ReceiptMaker.PrintToolDetailsReceipt(mInfo, heading, mSelectedTools);
            }, null);
        }
        #endregion

    }
}
