/*
 * Audits a locker hub by building a queue of compartments that hold the tools the requested audit
 * types cover, then auditing those compartments one at a time. BeginDeviceSpecificAudit builds the
 * queue only on its first entry. ProcessAuditQueue dequeues a compartment and gives itself to a
 * SingleCompartmentAuditVM as the callback, so each compartment audit either starts the next one
 * or closes the audit. When the queue is empty, the collected event logs are saved and cleared and
 * single-door selection is switched on. A selected door is then added to the queue and the audit
 * is restarted through the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common;
using GuiShared;
using ToolControlDevice.Audit;
using ToolControlDevice.Hardware;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Audit
{
    internal class LockerHubAuditManager : AbstractAuditManager
    {
        #region Properties

        /// <summary>
        /// Starts false and becomes true only after a full queue completes. A door selection sets
        /// it back to false, so only one selected compartment can be queued at a time. The setter
        /// raises a property change so bindings update.
        /// </summary>
        private bool mIndividualCompartmentSelectsEnabled;
        public bool IndividualCompartmentSelectsEnabled
        {
            get { return mIndividualCompartmentSelectsEnabled; }
            set { mIndividualCompartmentSelectsEnabled = value; OnPropertyChanged("IndividualCompartmentSelectsEnabled"); }
        }

        /// <summary>
        /// Guards the queue build in BeginDeviceSpecificAudit, so later entries reuse the existing
        /// queue and do not rebuild it from every audit.
        /// </summary>
        private bool mIsFirstEntryForAudit = true;

        public FxLockerVM FxLocContentVM { get; }

        private readonly ToolAuditMatchChecker mToolAuditMatchChecker;

        #endregion

        public LockerHubAuditManager(IDeviceInfo deviceInfo, Action onAuditComplete)
            : base(deviceInfo, onAuditComplete)
        {
            // The cast requires the device's hardware layer to be a LockerHubStateManager; any
            // other type makes the constructor throw.
            FxLocContentVM = ((LockerHubStateManager)mDeviceInfo.HardwareLayer).FxLocContentVM;
            // Dispose removes this subscription; without that step the view model would keep a
            // reference to this manager and go on calling it.
            FxLocContentVM.DoorSelectedEvent += OnIndividualCompartmentSelected;
            mToolAuditMatchChecker = new ToolAuditMatchChecker(mDeviceInfo);
        }

        public override void Dispose()
        {
            FxLocContentVM.DoorSelectedEvent -= OnIndividualCompartmentSelected;
            base.Dispose();
        }

        /// <summary>
        /// Holds the audits as passed in on first entry; their event logs are gathered and saved
        /// when the queue completes.
        /// </summary>
        private List<AuditScreenObject> mAuditsInExecutionOrder;

        private Queue<CompartmentDisplay> mCompartmentAuditQueue;

        protected override void BeginDeviceSpecificAudit(List<AuditScreenObject> auditsInExecutionOrder)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.LockerHubAuditBeginDeviceSpecificAudit, mDeviceInfo, () =>
            {
                if (mIsFirstEntryForAudit)
                {
                    mIsFirstEntryForAudit = false;
                    mAuditsInExecutionOrder = auditsInExecutionOrder;
                    List<CompartmentDisplay> compartments = ((ILockerHubMainHw)mDeviceInfo.HardwareLayer.HardwareInterface).FxSetup?.CompartmentDisplays;
                    List<AuditScreenObject> userConfirmationAudits = mAuditsInExecutionOrder.Where(a => a.AuditType.ConfirmationType.HasFlag(AuditConfirmationTypes.UserConfirmation)).ToList();

                    List<AuditScreenObject> toolsAndKitsAudits = mAuditsInExecutionOrder.Where(a => !a.AuditType.ConfirmationType.HasFlag(AuditConfirmationTypes.UserConfirmation)).ToList();

                    List<CompartmentDisplay> compartmentsWithTools;

                    // Sets the precedence: any audit covering all tool types wins over a kit-only
                    // audit, and that wins over per-tool matching. The first case takes every
                    // compartment with a compartment record; the kit case takes only compartments
                    // of type Kit.
                    if (toolsAndKitsAudits.Any(a => a.AuditType.ToolType == AuditToolTypes.AllToolTypesAuditsOnly))
                    {
                        compartmentsWithTools = compartments.Where(cd => cd.Compartment != null).ToList();
                    }

                    else if (toolsAndKitsAudits.Any(a => a.AuditType.ToolType == AuditToolTypes.KitToolsAuditsOnly))
                    {
                        compartmentsWithTools = compartments.Where(cd => cd.Compartment != null && cd.Compartment.Type == CompartmentTypes.Kit).ToList();
                    }

                    else
                    {
                        // For any other audit types, only compartments that hold at least one tool
                        // matched by some audit type are queued.
                        List<ToolDisplay> foundTargetTools = new List<ToolDisplay>();
                        List <int> targetCompartmentAddresses = new List<int>();
                        compartmentsWithTools = new List<CompartmentDisplay>();
                        LockerHubStateManager lockerHubState = (LockerHubStateManager)this.mDeviceInfo.HardwareLayer;
                        // ToList makes a separate list, so removing matched tools from it in
                        // AddTargetToolsToList leaves the inventory itself unchanged.
                        List <ToolDisplay> fullToolList = lockerHubState.ToolListManager.ToolInventory.ToList();
                        foreach (AuditScreenObject auditInfo in toolsAndKitsAudits)
                        {
                            AddTargetToolsToList(auditInfo.AuditType, foundTargetTools, fullToolList);
                        }

                        foreach (ToolDisplay targetTool in foundTargetTools)
                        {
                            //start cycling up the tool tree until reaching the primary comp
                            ToolDisplay currentLevelTool = targetTool;
                            // Walks up through parent kits to the top-level item. For example, a
                            // tool in kit A, where A sits in kit B stored in compartment 5,
                            // resolves to B and adds 5.
                            while (currentLevelTool.IsInKit)
                            {
                                currentLevelTool = lockerHubState.ToolListManager.ToolInventory.First(t => t.Id == currentLevelTool.ToolInfo.ParentToolID.Value);
                            }

                            if (currentLevelTool.CompartmentInfo != null)
                            {
                                targetCompartmentAddresses.Add(currentLevelTool.CompartmentInfo.CompartmentNumber);
                            }
                        }

                        // Several tools in one compartment add its number several times; Distinct
                        // keeps one entry for each compartment.
                        targetCompartmentAddresses = targetCompartmentAddresses.Distinct().ToList();
                        compartmentsWithTools = compartments.Where(cd => cd.Compartment != null && targetCompartmentAddresses.Contains(cd.Compartment.CompartmentNumber)).ToList();
                    }

                    //create a queue of compartments needing audit confirmation
                    mCompartmentAuditQueue = new Queue<CompartmentDisplay>(compartmentsWithTools.OrderBy(cd => cd.Compartment.CompartmentNumber));
                }

                // Runs on every entry, so a later entry processes whatever has been queued since
                // then, such as a compartment added by a door selection.
                ProcessAuditQueue(true);

            }, () => Close());
        }

        /// <summary>
        /// Each matched tool is removed from toolList, so a later audit type neither tests it nor
        /// adds it again. Each tool therefore appears in targetTools at most once.
        /// </summary>
        private void AddTargetToolsToList(WcfAuditType auditType, List<ToolDisplay> targetTools, List<ToolDisplay> toolList)
        {
            //check using type info without checking scanned criteria
            mToolAuditMatchChecker.SetAuditTypeForCheck(auditType);
            List<ToolDisplay> matchingTools = toolList.Where(t => mToolAuditMatchChecker.DoesToolMatchCurrentAuditType(t)).ToList();
            targetTools.AddRange(matchingTools);
            foreach (ToolDisplay matchingTool in matchingTools)
            {
                toolList.Remove(matchingTool);
            }
        }

        /// <summary>
        /// Acts as the callback for each single-compartment audit. Passing true moves on to the
        /// next compartment, passing false closes the audit, and an empty queue counts as a
        /// successful finish.
        /// </summary>
        private void ProcessAuditQueue(bool continueProcessing)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.LockerHubAuditProcessQueue, mDeviceInfo, () =>
            {
                if (continueProcessing)
                {
                    if (mCompartmentAuditQueue.Count == 0)
                    {
                        OnAuditQueueSuccessfullyCompleted();
                    }
                    else
                    {
                        // Every compartment audit gets the same audit list and match checker, and
                        // the next one starts only when this one calls back. Compartments are
                        // therefore audited strictly in queue order, lowest compartment number
                        // first for the initial queue.
                        new SingleCompartmentAuditVM(mDeviceInfo, mCompartmentAuditQueue.Dequeue(), mAuditsInExecutionOrder, mToolAuditMatchChecker, ProcessAuditQueue).Launch();
                    }
                }

                else
                {
                    Close();
                }

            }, () => Close());
        }

        //save logs, clear temp logs, close audit
        private void OnAuditQueueSuccessfullyCompleted()
        {
            // Saves the logs of all audits in one flattened call. Clearing them afterwards keeps a
            // later pass through the queue, started by a door selection, from saving them again.
            mDeviceInfo.SaveEventLogsToDatabase(mAuditsInExecutionOrder.SelectMany(x => x.Eventlogs).ToList());

            mAuditsInExecutionOrder.ForEach(a => a.Eventlogs.Clear());

            // Selection is enabled both on the view model and in this manager, so door selections
            // start reaching OnIndividualCompartmentSelected's queueing logic.
            FxLocContentVM.SelectionEnabled = true;
            IndividualCompartmentSelectsEnabled = true;
            ((LockerHubStateManager) mDeviceInfo.HardwareLayer).UpdateDoorLeds(false);
            OnDeviceSpecificAuditSuccess();
        }

        /// <summary>
        /// Selections are ignored while disabled, and so are door addresses that match no
        /// compartment with a record.
        /// </summary>
        private void OnIndividualCompartmentSelected(int selectedDoorAddress)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.LockerHubAuditOnIndividualCompartmentSelected, mDeviceInfo, () =>
            {
                if (IndividualCompartmentSelectsEnabled)
                {
                    CompartmentDisplay targetCompartment =
                        ((ILockerHubMainHw)mDeviceInfo.HardwareLayer.HardwareInterface).FxSetup?.CompartmentDisplays?.FirstOrDefault(cd =>
                            cd.Compartment != null && cd.Compartment.CompartmentNumber == selectedDoorAddress);

                    if (targetCompartment != null)
                    {
                        // Disabled before queueing, so a second door pressed before this
                        // compartment's audit finishes is not added as well.
                        IndividualCompartmentSelectsEnabled = false;
                        mCompartmentAuditQueue.Enqueue(targetCompartment);
                        CallBeginDeviceAudit();
                    }
                }
            });
        }
    }
}
