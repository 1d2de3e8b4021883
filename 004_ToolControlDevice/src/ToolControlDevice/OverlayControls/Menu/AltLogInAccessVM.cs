/*
 * Runs a caller-supplied action inside a special hardware diagnostics mode, but only for an
 * employee who holds every required permission. Access comes from one of two places. One is an
 * employee already logged in at the device who presses Diagnostics. The other is a badge scan
 * routed here while the overlay is active and looked up in the database. Both paths store the
 * employee and a permission array, then ask the hardware layer to start the mode. On success that
 * employee is logged in and the action runs; its completion callback logs out, ends the mode and
 * finishes the overlay. A shared lock and the mLaunched flag stop scans, button presses and the
 * start result from launching twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared;
using GuiShared.ViewModels;
using Common;
using Common.EventAggregator.Events;
using GuiShared.Device.Login;
using GuiShared.Events;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.OverlayControls.Menu
{
    public class AltLogInAccessVM : AbstractStandardDeviceOverlayVM
    {
        private readonly IDeviceInfo mInfo;

        /// <summary>
        /// Every listed permission must be granted. Each value is cast to int to index the
        /// employee's bool permission array, and an empty list demands nothing.
        /// </summary>
        private readonly List<Permissions> mRequiredPermissions;

        /// <summary>
        /// callback passed to the system to execute my alternate diagnostics mode
        /// will be called in the event that a valid user logs in and gains access
        /// because this is attached to a special LogInScanRouteRequest, it's already busy
        /// I don't want to mess up another request that's potentially in progress, so I'll do my own special thing
        /// </summary>
        private readonly Action<Action<object>> mAccessActionWithCallback;

        /// <summary>
        /// Invoked last in OnFinished, after the scan route is released and the base overlay has
        /// finished.
        /// </summary>
        private readonly Action mChainCallback;

        /// <summary>
        /// Run by Activate. A non-null result whose Condition is not Unknown blocks the overlay,
        /// and its text is shown instead.
        /// </summary>
        private readonly Func<ConditionInfo> mPreCheckCall;

        private readonly object mLockObject = new object();

        /// <summary>
        /// Set when a diagnostics start is requested and cleared only when that start fails. It is
        /// volatile because DiagnosticsCommandCanExecute reads it without taking the lock.
        /// </summary>
        private volatile bool mLaunched = false;

        /// <summary>
        /// Snapshot of the employee and permissions that is logged in once diagnostics mode starts.
        /// It is filled by a badge scan or from the logged-in employee, and nulled again after a
        /// failed start.
        /// </summary>
        private WcfEmployee mDiagnosticsEmployee = null;
        private bool[] mPermissions = null;

        #region Properties

        /// <summary>
        /// instructions for the user
        /// </summary>
        private string mMessageText;
        public string MessageText
        {
            get { return mMessageText; }
            set
            {
                mMessageText = value;
                OnPropertyChanged("MessageText");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Wraps the single required permission into a one-item list and forwards to the list
        /// constructor.
        /// </summary>
        public AltLogInAccessVM(string title, IDeviceInfo info, Permissions requiredPermission, Action<Action<object>> accessActionWithCallback, Func<ConditionInfo> preCheckCall, Action chainCallback)
            : this(title, info, new List<Permissions> { requiredPermission }, accessActionWithCallback, preCheckCall, chainCallback)
        {
        }

        public AltLogInAccessVM(string title, IDeviceInfo info, List<Permissions> requiredPermissions, Action<Action<object>> accessActionWithCallback, Func<ConditionInfo> preCheckCall, Action chainCallback)
            : base(title, info, HelpMenuKey.Unknown, false, 0, false)
        {
            mInfo = info;
            mRequiredPermissions = requiredPermissions;
            mAccessActionWithCallback = accessActionWithCallback;
            mChainCallback = chainCallback;
            mPreCheckCall = preCheckCall;
        }

        #endregion

        #region ButtonCommands

        // my own special version, no need to get into state transition mess
        protected override void CancelCommandExecute()
        {
            // Ends the special diagnostics mode before the base cancel runs, whether or not a
            // start was ever requested.
            mInfo.HardwareLayer.EndSpecialDiagnosticsMode();
            base.CancelCommandExecute();
        }

        #endregion

        #region methods

        // my own version
        protected override bool DiagnosticsCommandCanExecute()
        {
            // True only for a logged-in employee holding all required permissions, and only until
            // a start is requested. With an empty mRequiredPermissions list, All returns true, so
            // only login and the flag matter.
            return mInfo.IsEmployeeLoggedIn && !mLaunched && mRequiredPermissions.All(p => mInfo.CurrentEmployeePermissionsAtDevice[(int)p]);
        }

        protected override void DiagnosticsCommandExecute()
        {
            // The check is repeated under the lock so two quick presses cannot both pass it. The
            // nested lock in RequestDiagnosticsStart is re-entered by the same thread.
            lock (mLockObject)
            {
                if (DiagnosticsCommandCanExecute())
                {
                    RequestDiagnosticsStart();
                }
            }
        }

        private void RequestDiagnosticsStart()
        {
            lock (mLockObject)
            {
                if (mLaunched)
                {
                    Log.Write("Diagnostics already requested, returning");
                    return;
                }

                // A logged-in employee takes priority over a stored scan. ToArray copies the
                // permission array so later changes at the device do not alter the snapshot.
                if (mInfo.IsEmployeeLoggedIn)
                {
                    mDiagnosticsEmployee = mInfo.CurrentEmployee;
                    mPermissions = mInfo.CurrentEmployeePermissionsAtDevice.ToArray();
                }
                else if (mDiagnosticsEmployee is null)
                {
                    // Nobody is logged in and no scanned employee is stored, so there is nothing
                    // to start and only the instructions are refreshed.
                    RefreshInstructions();
                    return;
                }

                // The flag is set before the start request, so any scan or press arriving while it
                // is pending is ignored.
                mLaunched = true;
                mInfo.HardwareLayer.StartSpecialDiagnosticsMode(OnDiagnosticsModeStartResult);
                RefreshInstructions();
            }
        }

        private void OnDiagnosticsModeStartResult(ConditionCodes result)
        {
            lock (mLockObject)
            {
                // Unknown is the code this method treats as a successful start. The stored
                // employee is logged in with the stored permissions, and the access action
                // receives CleanupAfterAccessAction, which is the only path here back out of
                // diagnostics mode.
                if (result == ConditionCodes.Unknown)
                {
                    mInfo.SetLoggedInEmployee(mDiagnosticsEmployee, mPermissions);
                    mAccessActionWithCallback?.Invoke(CleanupAfterAccessAction);
                }
                else
                {
                    // On any other code the error overlay is shown and the stored state is reset,
                    // so a new scan or press can try again.
                    new ErrorMessageOverlayVM(new ConditionInfo(result, ConditionLocations.AltLogInAccessVM_OnDiagnosticsModeStartResult), mInfo).Launch();
                    mLaunched = false;
                    mDiagnosticsEmployee = null;
                    mPermissions = null;
                    RefreshInstructions();
                }
            }
        }

        public override void Activate()
        {
            var check = mPreCheckCall?.Invoke();
            // A failed precheck leaves the overlay showing the reason and never claims scans or
            // subscribes to employee updates.
            if (!(check is null) && check.Condition != ConditionCodes.Unknown)
            {
                Log.Write(check.DevInfo());
                MessageText = check.ShortDisplay + "\n" + check.Details;
                return;
            }

            // Claims badge scans so they reach OnUserScanDataEvent. OnFinished publishes the same
            // request with false to release them.
            mInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(true, nameof(AltLogInAccessVM), "alt login access special function", OnUserScanDataEvent));
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdated, true);
            RefreshInstructions();
        }

        private void OnCurrentEmployeeUpdated(WcfEmployee newEmployee)
        {
            RefreshInstructions();
        }

        private void RefreshInstructions()
        {
            // Nobody logged in asks for a badge scan. Logged in and launched shows the log-out
            // instruction, whose text depends on SupportsLogout. Logged in but not launched shows
            // either insufficient permissions or the diagnostics-start instructions.
            if (mInfo.IsEmployeeLoggedIn)
            {
                if (mLaunched)
                {
                    if (mInfo.HardwareLayer.SupportsLogout)
                    {
                        MessageText = GUIStrings.CompleteLogOutToContinue;
                    }
                    else
                    {
                        MessageText = mInfo.HardwareLayer.LogOutMessage;
                    }
                }
                else
                {
                    if (!mRequiredPermissions.All(p => mInfo.CurrentEmployeePermissionsAtDevice[(int)p]))
                    {
                        MessageText = GUIStrings.InsufficientPermissions;
                    }
                    else
                    {
                        MessageText = GUIStrings.DiagnosticsStartRequiresEndSession + "\n" + GUIStrings.DiagnosticsStartInstructions;
                    }
                }
            }
            else
            {
                MessageText = GUIStrings.ScanBadgeForAccess;
            }
        }

        protected override void OnFinished()
        {
            // Releases the scan route and the employee-update subscription before the base finish,
            // so mChainCallback runs after this overlay is fully detached.
            mInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(false, nameof(AltLogInAccessVM), "alt login access special function", OnUserScanDataEvent));
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdated);
            base.OnFinished();
            mChainCallback?.Invoke();
        }

        private void OnUserScanDataEvent(UserScanData data)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.AltLogInAccessVM_OnUserScanDataEvent, mInfo, () => LaunchIfValidPermission(data));
        }

        private void LaunchIfValidPermission(UserScanData data)
        {
            lock (mLockObject)
            {
                // Scans are ignored once a start is requested or while someone is logged in; a
                // logged-in employee goes through the Diagnostics command instead.
                if (mLaunched || mInfo.IsEmployeeLoggedIn)
                {
                    return;
                }

                bool hasPermissions = false;
                WcfEmployee employee;
                bool[] permissions = null;

                using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    employee = new EmployeeDb(conn, false).GetByBadge(data.ScanValue);
                    if (employee is null)
                    {
                        Log.Write($"Badge {data.ScanValue} from {data.ScanSource} did not match any employee");
                    }
                    else
                    {
                        // Permissions are the employee's combined set for this device's location,
                        // and the same array becomes the snapshot if access is granted.
                        permissions = new ProfileDb(conn, false).GetEmployeeCombinedPermissions(employee.Id, mInfo.DeviceLocation.Id);
                        hasPermissions = mRequiredPermissions.All(p => permissions[(int)p]);

                        if (!hasPermissions)
                        {
                            Log.Write($"Employee {employee.Id} ({employee.DisplayName}) did not have required permissions {string.Join(",", mRequiredPermissions.Where(p => !permissions[(int)p]))}");
                        }
                        else
                        {
                            Log.Write($"Employee {employee.Id} ({employee.DisplayName}) has permissions {string.Join(",", mRequiredPermissions)}, launching alt log in access");
                        }
                    }
                }

                // The employee must be stored before RequestDiagnosticsStart. Nobody is logged in
                // here, so that method proceeds only because mDiagnosticsEmployee is set.
                if (hasPermissions)
                {
                    mDiagnosticsEmployee = employee;
                    mPermissions = permissions;
                    RequestDiagnosticsStart();
                }
                else
                {
                    // An unknown badge and missing permissions both end here with the
                    // access-denied sound.
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.AccessDenied));
                }
            }
        }

        private void CleanupAfterAccessAction(object a)
        {
            Log.Write("Cleanup alt log in access, restoring logged out state");

            // Undoes the temporary login made in OnDiagnosticsModeStartResult, leaves diagnostics
            // mode and announces the logout. OnFinished then releases the scan route and runs
            // mChainCallback.
            mInfo.SetLoggedOutEmployee();
            mInfo.HardwareLayer.EndSpecialDiagnosticsMode();
            mInfo.EventManager.GetEvent<LogOutCompleteEvent>().Publish(new object());
            OnFinished();
        }

        #endregion
    }
}
