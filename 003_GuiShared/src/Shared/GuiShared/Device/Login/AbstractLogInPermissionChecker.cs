using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Timers;
using Common;
using Common.EventAggregator.Events;
using ToolControl.Database;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static Common.Log;

namespace GuiShared.Device.Login
{
    /// <summary>
    /// Receives user scans. If a routing request is active, the scan goes to the most recent one.
    /// Otherwise it is passed to CheckLogInRequest, unless it matches the employee already logged
    /// in.
    /// </summary>
    public abstract class AbstractLogInPermissionChecker
    {
        // device info
        protected readonly IDeviceInfoBase mInfo;

        // begin checking a log in was attempted
        protected abstract void CheckLogInRequest(UserScanData request);

        // thread locking
        private readonly object mLockObject = new object();

        // list of log in scan routing objects to allow alerter pages to intercept log in scans instead of performing a normal log in
        private readonly List<LogInScanRouteRequest> mRerouteRequestList = new List<LogInScanRouteRequest>();

        /***************
         * Instantiation
         ***************/
        protected AbstractLogInPermissionChecker(IDeviceInfoBase info, LogInScanRouteRequest initialBlockingRequest = null)
        {
            this.mInfo = info;

            // start blocking log ins from any further log in attempts
            if (initialBlockingRequest != null)
            {
                // With an initial request, log ins are blocked from construction onward, before
                // any routing event arrives.
                mRerouteRequestList.Add(initialBlockingRequest);
            }

            // Scans are handled on a background thread, which is why access to mRerouteRequestList
            // is guarded by mLockObject.
            mInfo.EventManager.GetEvent<Events.UserScanReceivedEvent>().Subscribe(OnLogInScanEvent, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().Subscribe(OnLogInScanRouteRequestEvent, true);
            mInfo.EventManager.GetEvent<Events.UserScanIgnoreEvent>().Subscribe(OnUserScanIgnoreEvent, true);
        }

        /*************
         * Destruction
         *************/
        public void Dispose()
        {
            mInfo.EventManager.GetEvent<Events.UserScanReceivedEvent>().Unsubscribe(OnLogInScanEvent);
            mInfo.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().Unsubscribe(OnLogInScanRouteRequestEvent);
            mInfo.EventManager.GetEvent<Events.UserScanIgnoreEvent>().Unsubscribe(OnUserScanIgnoreEvent);
        }

        /*******************
         * Handle Log In Scan
         *******************/
        private void OnUserScanIgnoreEvent(bool ignoreScans)
        {
            // Always uses the id "ignore scans", so repeated ignore events replace one another and
            // passing false removes it. The empty callback means scans are swallowed while it is
            // active.
            OnLogInScanRouteRequestEvent(new LogInScanRouteRequest(ignoreScans, "ignore scans", "manual ignore", (request) => { }));
        }

        private void OnLogInScanRouteRequestEvent(LogInScanRouteRequest routingRequest)
        {
            lock (mLockObject)
            {
                // Removing first relies on Equals comparing SubscriberId only. Re-subscribing with
                // the same id moves the request to the end, where it becomes the active one.
                // Unsubscribing needs only a matching id.
                mRerouteRequestList.Remove(routingRequest);

                // we can either subscribe or unsubscribe
                if (routingRequest.IsSubscribing)
                {
                    mRerouteRequestList.Add(routingRequest);
                }
            }
        }

        private void OnLogInScanEvent(UserScanData request)
        {
            HandleLogInScanRequest(request);
        }

        protected virtual void BroadcastLogInEvent(UserScanData request, WcfEmployee employee)
        {
            // found an employee with a matching badge!
            // publish new log in start
            Log.Write($"Starting login for employee {employee.Id} ({employee.DisplayName})");
            mInfo.EventManager.GetEvent<Events.LogInStartEvent>().Publish(employee);
        }

        private void HandleLogInScanRequest(UserScanData request)
        {
            // if log-ins are blocked, don't allow further log in attempts
            // instead route scan data to their appropriate listeners
            if (HandleAlternateScanRouting(request)) return;

            // avoid logging in when already logged in
            if (BadgeMatchesEmployee(mInfo.CurrentEmployee, request.ScanValue))
            {
                Log.Write("Credentials match current employee, ignoring log in attempt");
                return;
            }

            CheckLogInRequest(request);
        }

        private bool HandleAlternateScanRouting(UserScanData request)
        {
            // determine if ascom transaction is in progress
            LogInScanRouteRequest alternateScanRoutingObject;
            lock (mLockObject)
            {
                // Only the most recently added request receives the scan. Earlier ones get nothing
                // until the later ones unsubscribe.
                alternateScanRoutingObject = mRerouteRequestList.LastOrDefault();
            }

            // transaction is in progress
            //   - divert badge scan to the callback, or ignore request if no callback is provided
            //   - alert peripheral device subscribers by publishing a badge scan event to the guis subscribed to the id they passed with the callback
            if (alternateScanRoutingObject != null)
            {
                // A request without a callback still blocks the log in, and the scan is dropped.
                alternateScanRoutingObject.Callback?.Invoke(request);

                // prevent log ins from happening
                return true;
            }

            // no alternate routing (ignore scans, reroute requests) are in place, continue with log in
            return false;
        }

        /// <summary>
        /// The comparison ignores case, so scanning "ab12" matches a stored badge "AB12". The
        /// temporary badge is checked only when one is assigned.
        /// </summary>
        public static bool BadgeMatchesEmployee(WcfEmployee employee, string badge)
        {
            return string.Equals(employee.Badge, badge, StringComparison.OrdinalIgnoreCase) ||
                   (employee.TemporaryBadge != null && string.Equals(employee.TemporaryBadge.Badge, badge, StringComparison.OrdinalIgnoreCase));
        }
    }
    /// <summary>
    /// Equality and hash code use SubscriberId only. IsSubscribing, Description and Callback are
    /// ignored, so a subscribe and an unsubscribe with the same id are equal.
    /// </summary>
    public class LogInScanRouteRequest
    {
        public string SubscriberId { get; }
        public bool IsSubscribing { get; }
        public Action<UserScanData> Callback { get; }
        public string Description { get; }

        public LogInScanRouteRequest(bool isSubscribing, string id, string description, Action<UserScanData> callback = null)
        {
            this.IsSubscribing = isSubscribing;
            this.SubscriberId = id;
            this.Description = description;
            this.Callback = callback;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is LogInScanRouteRequest objCasted)) return false;

            return objCasted.SubscriberId == this.SubscriberId;
        }

        public override int GetHashCode()
        {
            return SubscriberId.GetHashCode();
        }
    }
}
