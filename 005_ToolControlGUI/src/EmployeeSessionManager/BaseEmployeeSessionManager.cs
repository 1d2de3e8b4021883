/*
 * Runs one employee's tool crib session: it builds a tool list view model for the employee and
 * device location, listens for user scans, and commits the session's tool transactions. Each
 * non-blank scan is offered in turn to the single-letter mode commands, the employee badge lookup,
 * the tool list's tag check and the tracking bag lookup, and stops at the first one that handles
 * it. A commit runs through ToolCribTransactionCommitProcess. A flag guarded by a lock lets only
 * one commit run at a time. On success the session plays the logoff sound and passes the signature
 * string to the exit callback. Tools confirmed from tracking bag scans build up in a list that is
 * handed to each commit, and Dispose must be called to drop the scan event subscriptions.
 */
using System.Linq;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ToolControl.Database.DisplayClasses;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Events;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.PersonalTools;
using System.Data.Common;

using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.InProcess;

namespace ToolControlGUI.ToolCrib
{
    /// <summary>
    /// Subclasses can change its behaviour by overriding HardwareLayer, Dispose, ExitCallbackInvoke
    /// and NonSessionEmployeeScanHandler.
    /// </summary>
    public class BaseEmployeeSessionManager
    {
        #region Data Members

        protected IDisplayManagerInfo mInfo;            // Display manager info object
        /// <summary>
        /// Read once in the constructor from the current device's record. It is null when no record
        /// exists, and it is separate from the deviceLocationId passed to the tool list.
        /// </summary>
        private readonly int? mLocalLocationId;         // LocationId of the current device

        private readonly WcfConfig mConfig;             // Configuration data from service
        /// <summary>
        /// Holds a lambda that routes through ExitCallbackInvoke rather than the raw caller action,
        /// so an override can intercept the exit.
        /// </summary>
        private readonly Action<string> mExitCallback;  // Action to call when this session is completed to return to employee manager screen
        /// <summary>
        /// Read and written only inside mCommitLock. Set by ExecuteCommit and cleared in
        /// OnProcessorFinished.
        /// </summary>
        protected bool mIsCommitting = false;           // Flag indicating check out process in running

        /// <summary>
        /// Set by OnScanIgnoreEvent. While it is true, OnScanEvent returns at once and the scan
        /// subscription is also removed.
        /// </summary>
        private bool mScanIgnore;                       // Flag indicating employee user scan should be ignored

        #endregion

        /// <summary>
        /// Returns the session itself here; being virtual, a subclass can expose another object.
        /// </summary>
        public virtual BaseEmployeeSessionManager HardwareLayer => this;

        public WcfEmployee Employee { get; }

        public bool IsEmployeeLoggedIn => true;

        public ToolCribToolListVM ToolListManager { get; }

        #region Command Functions

        public ICommand CommitCommand { get; }

        /// <summary>
        /// Guards only the check-and-set of mIsCommitting. The processor is created and started
        /// outside the lock.
        /// </summary>
        readonly object mCommitLock = new object();
        /// <summary>
        /// Filled by the tracking bag confirmation overlay and handed to every commit processor
        /// alongside the tool list.
        /// </summary>
        readonly List<IToolDisplay> mConfirmedTools = new List<IToolDisplay>();

        /// <summary>
        /// A second request while a commit is in progress, such as a badge scan during a
        /// button-started commit, is logged and dropped. hardCancel only chooses Cancelled instead
        /// of Success as the finish type given to the processor.
        /// </summary>
        protected void ExecuteCommit(bool hardCancel = false)
        {
            lock (mCommitLock)
            {
                if (mIsCommitting)
                {
                    Log.Write("Ignoring commit request while already committing");
                    return;
                }
                mIsCommitting = true;
            }

                // ToList hands the processor a snapshot of the current tools. The two callbacks
                // pause tool list updates before committing and resume them on failure.
                ToolCribTransactionCommitProcess processor = new ToolCribTransactionCommitProcess(ToolListManager.Tools.ToList(), mConfirmedTools, mInfo,mLocalLocationId, Employee, mConfig, PreCommitIsValidAction, CommitFailedAction);
            processor.Start(OnProcessorFinished, hardCancel ? OverlayFinishTypes.Cancelled : OverlayFinishTypes.Success);
        }


        /// <summary>
        /// Pauses tool list updates for the commit and always returns null as its condition.
        /// </summary>
        private ConditionInfo PreCommitIsValidAction()
        {
            ToolListManager.UpdateToolUpdatePause(true);
            return null;
        }
        /// <summary>
        /// Resumes tool list updates. Nothing here resumes them after a successful commit, because
        /// the session then exits.
        /// </summary>
        private void CommitFailedAction()
        {
            ToolListManager.UpdateToolUpdatePause(false);
        }

        /// <summary>
        /// Clears the committing flag whatever the result, so a failed commit can be tried again.
        /// Only a Success condition launches the please-wait overlay that plays the logoff sound
        /// and exits with the signature string.
        /// </summary>
        private void OnProcessorFinished(CommitProcessResults results)
        {
            lock (mCommitLock)
            {
                mIsCommitting = false;
            }

            if (results.Result.Condition == ConditionCodes.Success)
            {
                new PleaseWaitVM(delegate
                {
                    mInfo.EventManager?.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.LOGOFF));
                    mExitCallback?.Invoke(results.SignatureString);
                }, GUIStrings.PleaseWait, mInfo, ConditionLocations.EmployeeSessionManagerExit).Launch();
            }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Opens a database connection only to look up the device's inventory location. It then
        /// creates a commit command that can always execute, the tool list for this employee and
        /// location, and the two scan subscriptions that Dispose later removes.
        /// </summary>
        public BaseEmployeeSessionManager(IDisplayManagerInfo info, Action<string> exitCallback, WcfEmployee responsibleEmployee, int deviceLocationId, WcfConfig config)
        {
            mInfo = info;
            // Wrapping here means a subclass override of ExitCallbackInvoke applies even though
            // the field is set in the base constructor.
            mExitCallback = (sigString) => ExitCallbackInvoke(exitCallback, sigString);

            Employee = responsibleEmployee;

            mConfig = config;

            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();

  
                mLocalLocationId = new WcfDeviceGetter(connection).GetForCurrentDevice()?.InventoryLocationId;
            }

            CommitCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeSessionManager, HandlerType.Standard, true)
                {
                     ExecuteDelegate = (x) => ExecuteCommit(), CanExecuteDelegate = (x) => true
                };

            ToolListManager = new ToolCribToolListVM(mInfo,responsibleEmployee, deviceLocationId);
            


            // Scan handlers run on the UI thread, which the overlays launched from them rely on.
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnScanEvent, ThreadOption.UIThread, true);
            mInfo.EventManager.GetEvent<UserScanIgnoreEvent>().Subscribe(OnScanIgnoreEvent, true);

        }

        /// <summary>
        /// Removes both subscriptions added in the constructor and disposes the tool list;
        /// overrides should call this.
        /// </summary>
        public virtual void Dispose()
        {
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnScanEvent);
            mInfo.EventManager.GetEvent<UserScanIgnoreEvent>().Unsubscribe(OnScanIgnoreEvent);

            ToolListManager?.Dispose();
        }

        protected virtual void ExitCallbackInvoke(Action<string> callback, string sigString)
        {
            callback?.Invoke(sigString);
        }

        #endregion

        #region Scan Handling
        /// <summary>
        /// Order matters. For example, a scan of "R" switches to return mode and never reaches the
        /// badge lookup, and the service call for tracking bags is made only when no command, badge
        /// or tool tag matched.
        /// </summary>
        private void OnScanEvent(UserScanData scan)
        {
            if (mScanIgnore)
                return;

            if (string.IsNullOrWhiteSpace(scan.ScanValue))
                return;

            if (CheckForCommandScan(scan.ScanValue))
                return;
            if (CheckForEmployeeBadgeScan(scan))
                return;
            if (ToolListManager.CheckForTagScan(scan.ScanValue))
                return;
            if (CheckForTrackingTagScan(scan.ScanValue))
                return;

        }

        /// <summary>
        /// Returns true when the service finds a bag for the tag. It stays false if
        /// ServiceInterface is null or the lookup throws, since both wrappers handle the exception.
        /// An empty bag only shows a message. Otherwise the personal tools and tools linked to the
        /// bag are shown in a confirmation overlay.
        /// </summary>
        private bool CheckForTrackingTagScan(string trackingTag)
        {
            bool isTrackingTag = false;
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.TrackingBagScan,
                mInfo, () =>
                {
                    if (mInfo.ServiceInterface != null)
                    {
                        mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.TrackingBagScan,
                            // Get tracking bag ... see if exists
                            () =>
                            {
                                WcfTrackingBag bag = mInfo.ServiceInterface.TrackingBagGet(trackingTag);
                                isTrackingTag = bag != null;

                                // Found it and no tools in process... let the user know
                                if (bag?.NumberOfToolsInProcess == 0)
                                {
                                    Log.Write($"Service says tracking bag {trackingTag} ({bag.Id}) is empty");
                                    new MessageOverlayVM(GUIStrings.TrackingBag + ": " + GUIStrings.Empty + " (" + trackingTag + ")", mInfo, null).Launch();
                                }
                                // Found it and there are items associated with it... Compare those with what the user has selected...
                                else if(isTrackingTag)
                                {
                                    Log.Write($"Service says tag {trackingTag} has trackingId {bag.Id}");
                                    // The cache is built while the connection is open and used
                                    // after it has closed.
                                    ToolDisplayCache toolDisplayCache;
                                    using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                                    {
                                        conn.Open();
                                        toolDisplayCache = new ToolDisplayCache(conn, mInfo.UserDefinedFieldCache);


                                    }

                                    // Personal tools in the bag are wrapped as drop-off entries so
                                    // they can be listed with the regular tools.
                                    List<IToolDisplay> tools = mInfo.ServiceInterface.PersonalToolsGetByTrackingId(bag.Id).Select(pt => (IToolDisplay)new DropOffPersonalTool(pt, toolDisplayCache)).ToList();
                                    WcfToolDisplay[] currentTools = mInfo.ServiceInterface.GetToolsByTrackingId(bag.Id);
                                    if (currentTools.Length > 0)
                                    {
                                        // Regular tools are added only when the service returns
                                        // any, and are created with NoKiosk device support.
                                        tools.AddRange(currentTools.Select(tt => ToolDisplayFactory.CreateToolDisplay(tt, toolDisplayCache, StatusTypeSupportedDevices.NoKiosk)));
                                    }

                                    new TrackingBagConfirmContentsVM(tools, new ToolDisplayBag(bag), mInfo,
                                            (confirmedTools) =>
                                            {
                                                // Confirmed tools are appended, not replaced, so
                                                // contents confirmed from several bags add up for
                                                // the next commit.
                                                mConfirmedTools.AddRange(confirmedTools);
                                            }).Launch();

                                }
                            }
                        );
                    }
                });
            return isTrackingTag;
        }

        /// <summary>
        /// Touches the subscription only on a change of state. For example, ignore=true while not
        /// ignoring unsubscribes, a second true does nothing, and a later false subscribes again.
        /// </summary>
        private void OnScanIgnoreEvent(bool ignore)
        {
            if (mScanIgnore)
            {
                if (!ignore)
                    mInfo.EventManager.GetEvent<UserScanReceivedEvent>()
                                    .Subscribe(OnScanEvent, ThreadOption.UIThread, true);
            }
            else if (ignore)
                mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnScanEvent);

            mScanIgnore = ignore;
        }


        #region Command Scans
        /// <summary>
        /// Matching is exact and case-sensitive: "I" turns return mode off, "R" turns it on, and
        /// anything else is passed on.
        /// </summary>
        private bool CheckForCommandScan(string scannedString)
        {
            bool status;

            switch (scannedString)
            {
                case "I":
                    ToolListManager.SessionToolChange.ReturnMode = false;
                    status = true;
                    break;
                case "R":
                    ToolListManager.SessionToolChange.ReturnMode = true;
                    status = true;
                    break;
                default:
                    status = false;
                    break;
            }

            return status;
        }

        #endregion

        #region Employee Badge Scan

        /// <returns>true if handled</returns>
        private bool CheckForEmployeeBadgeScan(UserScanData scanData)
        {

            // Looks the scan value up as a badge, opening a connection for every scan that reaches
            // this step.
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                EmployeeDb employeeDb = new EmployeeDb(connection, false);
                WcfEmployee employee = employeeDb.GetByBadge(scanData.ScanValue);
                if (employee != null)
                {
                    // Session Employee Badge Scanned
                    if (Employee?.Id == employee.Id)
                    {
                        // Held or repeated scans of the session badge do not start a second
                        // commit.
                        if (!scanData.RepeatedScan)
                        {
                            Log.Write("Session Employee badge scan detected ... starting commit: " + scanData.LogInfo());
                            ExecuteCommit();
                        }
                    }
                    else
                    {
                        Log.Write("Non-Session Employee badge scan detected ... starting handler: " + scanData.LogInfo());

                        // Use hook to give specialized implementation to scanned
                        // employees that do not match the logged in employee
                        NonSessionEmployeeScanHandler(connection, scanData, employee);
                    }
                    // Any known badge counts as handled, whether or not it belongs to the session
                    // employee.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Default noop
        /// </summary>
        protected virtual void NonSessionEmployeeScanHandler(DbConnection dbConnection, UserScanData scanData, WcfEmployee employee) { }

        #endregion

        #endregion


    }
}
