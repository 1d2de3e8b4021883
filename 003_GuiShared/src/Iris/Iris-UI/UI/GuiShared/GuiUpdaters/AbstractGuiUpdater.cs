/*
 * Base for GUI updaters that push one kind of change to the service and then apply it to the local
 * database. Execute runs the fixed sequence: validate against the local database, send through the
 * service wrapper, then apply it. The apply step runs in a transaction on a fresh connection and
 * can record event logs. Subclasses supply the database update manager, the service call and the
 * UI events to fire once the commit is done.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Transactions;
using Common.EventAggregator;
using GuiShared.Events;
using ToolControl.Database;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    /// <summary>
    /// Non-generic form that fixes the display manager type to IDisplayManagerBase.
    /// </summary>
    public abstract class AbstractGuiUpdater : AbstractGuiUpdater<IDisplayManagerBase>, IGuiUpdaterManager { }

    public abstract class AbstractGuiUpdater<T> : IGuiUpdaterManager<T> where T : IDisplayManagerBase
    {
        public abstract ConditionLocations ConditionLocation { get; }

        /// <summary>
        /// Cached manager, built lazily by Updater and cleared after each service send so the next
        /// access rebuilds it from the subclass's current data.
        /// </summary>
        private IDbUpdateManager mUpdater;

        protected abstract void FireEvents(IEventAggregator eventAggregator);

        protected abstract IDbUpdateManager GetUpdater();

        protected abstract void InternalUpdateToService(T info);

        public string GetUpdateInfo()
        {
            return Updater.GetUpdateInfo();
        }

        public string GetUpdateType()
        {
            return Updater.GetUpdateType();
        }

        public string GetPreviousInfo()
        {
            return Updater.GetPreviousInfo();
        }

        private IDbUpdateManager Updater
        {
            get
            {
                if (mUpdater == null)
                {
                    mUpdater = GetUpdater();
                }
                return mUpdater;
            }
        }

        /// <summary>
        /// Static, so one lock is shared by every updater with the same T, serializing all local
        /// applies of that kind.
        /// </summary>
        private static readonly object mLockObject = new object();
        public virtual void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs)
        {
            lock (mLockObject)
            {
                List<WcfEventLog> eventLogs = null;
                // The connection is opened inside the scope so it enlists; an exception before
                // Complete rolls everything back and skips both event publishing and FireEvents.
                using (var scope = new TransactionScope())
                {
                    using (var con = DalFactory.GetDbConnection(logInfo.DbConnectionString))
                    {
                        con.Open();
                        // The manager and the event log writer read this open connection from
                        // logInfo.
                        logInfo.DbConnection = con;
                        eventLogs = ManageUpdate(logInfo, saveEventLogs);
                    }
                    scope.Complete();
                }

                // When saveEventLogs is false, eventLogs is null and nothing is published.
                if (saveEventLogs)
                {
                    eventAggregator.GetEvent<EventUpdateEvent>().Publish(eventLogs.ToArray());
                }
            }

            // Do UI Events after commit / dispose so that connection is closed
            FireEvents(eventAggregator);
        }

        /// <summary>
        /// Applies the change, then, if asked, records the change logs on the same connection,
        /// inside the caller's transaction; it returns null when logs are not saved.
        /// </summary>
        protected List<WcfEventLog> ManageUpdate(LogInfo logInfo, bool saveEventLogs)
        {
            List<WcfEventLog> logs = null;
            Updater.ManageUpdate(logInfo);
            if (saveEventLogs)
            {
                logs = Updater.LogChanges(logInfo);
                new EventLogDb(logInfo.DbConnection, false).AddEventLogs(logs);
            }

            return logs;
        }

        public virtual LogInfo Execute(T info)
        {
            // Validation runs against the pre-send data; the service call then resets mUpdater, so
            // ManageUpdate builds a fresh manager from the data the service returned.
            ValidateUpdate(info);
            SendUpdateToService(info);

            // uses mUpdater, do not dispose
            var logInfo = new LogInfo(info.DbConnectionString, -1, DateTime.UtcNow);
            // Employee id -1 is passed and no event logs are saved.
            ManageUpdate(logInfo, info.EventManager, false);
            return logInfo;
        }

        public void SendUpdateToService(T info)
        {
            // Goes through the wrapper with default flags, so service failures surface as
            // ToolControlException.
            info.ServiceWrapper.TryServiceOp_Exception(ConditionLocation, () =>
            {
                InternalUpdateToService(info);
            });

            // Do this to allow for adding updates to same updater in different views without dispose being needed.
            mUpdater = null;
        }

        public virtual List<ValidationError> Validate(LogInfo logInfo)
        {
            return Updater.Validate(logInfo);
        }

        public void ValidateUpdate(DbConnectionStringBuilder dbConnectionString)
        {
            using (var conn = DalFactory.GetDbConnection(dbConnectionString))
            {
                conn.Open();
                // Validation uses its own connection with no transaction scope, with employee id
                // -1.
                var logInfo = new LogInfo(conn, -1, DateTime.UtcNow);
                var validationErrors = Validate(logInfo);
                if (validationErrors.Count > 0)
                {
                    // The location comes from the database manager, not from this updater's
                    // ConditionLocation.
                    throw new ToolControlValidationException(Updater.ConditionLocation, validationErrors);
                }
            }
        }

        public void ValidateUpdate(IDisplayManagerBase info)
        {
            ValidateUpdate(info.DbConnectionString);
        }

        /// <summary>
        /// Non-PC GUI types return the current employee's id; PersonalComputer returns null.
        /// </summary>
        protected int? GetDeviceLoggedInEmployeeIdOverride(IDisplayManagerBase info)
        {
            return info.GuiType != GuiTypes.PersonalComputer ? (int?)info.CurrentEmployee.Id : null;
        }
    }
}
