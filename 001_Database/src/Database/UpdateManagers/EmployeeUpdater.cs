/*
 * Applies one employee update (the employee row plus optional access, PIN, location profiles,
 * groups and certifications) and builds the change-log entries for it. ManageUpdate must run
 * before LogChanges, because ManageUpdate fills mPreviousItem, mTokenUpdater and
 * mPreviousCertifications, and LogChanges compares the update against them. Moving an active
 * employee to deactivated takes a separate path. That path reloads the stored employee and empties
 * its relation lists so the later relation blocks remove every link. Events written straight to
 * the event log during ManageUpdate, mostly on the service database, are also collected in
 * RecordedEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControl.Database;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    public class EmployeeUpdater : IDbUpdateManager
    {
        /// <summary>
        /// Identifies this updater in ConditionInfo values, the condition/error type used across
        /// these updaters.
        /// </summary>
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.EmployeeUpdater;

        private readonly WcfEmployeeUpdate mUpdate;
        /// <summary>
        /// Stored employee as read inside ManageUpdate; it stays null until then and also for a
        /// newly added employee.
        /// </summary>
        private WcfEmployee mPreviousItem;
        private readonly bool mIsServiceDb;
        /// <summary>
        /// Set only when a service-database deactivation finds a token, so LogChanges can merge
        /// that token's change entries.
        /// </summary>
        private EmployeeTokenUpdater mTokenUpdater;
        /// <summary>
        /// Certification ids held before the update; loaded only on the service database, otherwise
        /// left null.
        /// </summary>
        private List<int> mPreviousCertifications;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public EmployeeUpdater(WcfEmployeeUpdate update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
        }

        public string GetUpdateType()
        {
            return nameof(EmployeeUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // mUpdate.Employee may have been replaced by the stored copy during deactivation, so
            // the logger compares that copy, not the data as sent.
            var logs = EmployeeChangeLogger.LogChanges(mUpdate.Employee, mPreviousItem, logInfo);

            if (mTokenUpdater != null)
            {
                logs.AddRange(mTokenUpdater.LogChanges(logInfo));
            }

            // A null certification list means certifications were not part of this update, so
            // nothing is logged for them.
            if (mUpdate.Certifications != null)
            {
                List<int> certificationsAdded;
                List<int> certificationsDeleted;
                // Without a previous list every listed id counts as added; this is always the case
                // off the service database.
                if (mPreviousCertifications == null)
                {
                    certificationsAdded = mUpdate.Certifications;
                    certificationsDeleted = new List<int>(0);
                }
                else
                {
                    // Set difference in both directions: previous {1,2,3} and update {2,4} give
                    // added {4} and deleted {1,3}.
                    certificationsAdded = mUpdate.Certifications.Except(mPreviousCertifications).ToList();
                    certificationsDeleted = mPreviousCertifications.Except(mUpdate.Certifications).ToList();
                }
                // Each certification id is looked up once per log entry to get a display name; an
                // id that no longer resolves logs a null name.
                var certGetter = new WcfCertificationGetter(logInfo.DbConnection, null);
                logs.AddRange(certificationsAdded.Select(c => EmployeeCertificationLogBuilder.Added(logInfo.LogTime, logInfo.EmployeeId, mUpdate.Employee.Id, mUpdate.Employee.HomeLocationId, c, certGetter.GetByPrimaryKey(c)?.DisplayName)));
                logs.AddRange(certificationsDeleted.Select(c => EmployeeCertificationLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, mUpdate.Employee.Id, mUpdate.Employee.HomeLocationId, c, certGetter.GetByPrimaryKey(c)?.DisplayName)));
            }

            return logs;
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfEmployeeUpdateValidator.Validate(mUpdate, logInfo, mIsServiceDb);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var employeeDb = new EmployeeDb(logInfo.DbConnection, mIsServiceDb);
            var accessDb = new EmployeeAccessDb(logInfo.DbConnection);
            var pinsDb = new EmployeePinsDb(logInfo.DbConnection);

            // Refreshed before any write so the Add or Update below stores the recomputed display
            // name.
            mUpdate.Employee.DisplayNameRefresh();
            // These clears run only on the non-service database, only when a badge or unique field
            // is supplied, and before the previous row is read, so mPreviousItem reflects their
            // effect.
            if (!mIsServiceDb)
            {
                if (mUpdate.Employee.Badge != null || mUpdate.Employee.TemporaryBadge != null)
                {
                    employeeDb.ClearBadgesNotAssignedToUser(mUpdate.Employee.Id, mUpdate.Employee.Badge, mUpdate.Employee.TemporaryBadge?.Badge);
                }
                if (mUpdate.Employee.UserName != null || mUpdate.Employee.CustomerId != null)
                {
                    employeeDb.ClearUniqueFieldsNotAssignedToUser(mUpdate.Employee.Id, mUpdate.Employee.CustomerId, mUpdate.Employee.UserName);
                }
            }

            // A null result here means the employee is new and is inserted rather than updated.
            mPreviousItem = employeeDb.GetById(mUpdate.Employee.Id);

            if (mPreviousItem == null)
            {
                employeeDb.Add(mUpdate.Employee);
            }
            else if (!mPreviousItem.Deactivated && mUpdate.Employee.Deactivated)
            {
                // Replaces the incoming employee with the stored one, so any other field changes
                // sent with the deactivation are dropped and only the flag is applied.
                mUpdate.Employee = employeeDb.GetById(mUpdate.Employee.Id);
                mUpdate.Employee.Deactivated = true;
                employeeDb.Deactivate(mUpdate.Employee);
                // Badges are cleared on the in-memory copy after Deactivate, so they affect what
                // LogChanges reports, not what Deactivate received.
                mUpdate.Employee.Badge = null;
                mUpdate.Employee.TemporaryBadge = null;
                // Empty lists, not null, make the profile, group and certification blocks below
                // run and remove every existing link.
                mUpdate.LocationProfiles = new List<WcfProfileRelation>(0);
                mUpdate.Groups = new List<int>(0);
                mUpdate.Certifications = new List<int>(0);

                var notificationsDb = new NotificationsDb(logInfo.DbConnection, mIsServiceDb);
                var recipients = notificationsDb.DeleteForEmployee(mUpdate.Employee.Id, mIsServiceDb);
                // Deleted notification recipients are logged and written to the event log only on
                // the service database.
                if (recipients.Count > 0 && mIsServiceDb)
                {
                    var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                    foreach (var deletedRecipient in recipients)
                    {
                        var logs = NotificationChangeLogger.LogChanges(deletedRecipient, null, logInfo);
                        foreach (var log in logs)
                        {
                            eventLogDb.AddEventLog(log);
                        }
                        RecordedEvents.AddRange(logs);
                    }
                }

                var scheduledReportDb = new ScheduledReportDb(logInfo.DbConnection, mIsServiceDb);
                scheduledReportDb.DeleteForEmployeeId(mUpdate.Employee.Id);

                var reportDb = new ReportDb(logInfo.DbConnection, mIsServiceDb);
                reportDb.DeleteForEmployeeID(mUpdate.Employee.Id);

                // Nulling the PIN skips the PIN block below, since the stored PIN is deleted on
                // the next line.
                mUpdate.EmployeePin = null;
                pinsDb.Delete(mUpdate.Employee.Id);
                if (mIsServiceDb)
                {
                    // Nulling access likewise skips the access block below after its row is
                    // deleted.
                    mUpdate.EmployeeAccess = null;
                    accessDb.Delete(mUpdate.Employee.Id);

                    var token = new EmployeeTokensDb(logInfo.DbConnection).GetByEmployeeId(mUpdate.Employee.Id);
                    if (token != null)
                    {
                        // The token is marked deleted and then applied through its own updater,
                        // whose events are kept here and whose change entries LogChanges adds
                        // later.
                        token.Delete();
                        mTokenUpdater = new EmployeeTokenUpdater(token, null);
                        mTokenUpdater.ManageUpdate(logInfo);
                        RecordedEvents.AddRange(mTokenUpdater.RecordedEvents);
                    }
                }
            }
            else
            {
                // Plain update for an existing employee when no deactivation transition occurs.
                employeeDb.Update(mUpdate.Employee);
            }

            // Access rows are managed only on the service database; their change entries are
            // written to the event log at once and kept in RecordedEvents.
            if (mIsServiceDb && mUpdate.EmployeeAccess != null)
            {
                var logs = UpdateEmployeeAccess(mUpdate.Employee.Id, mUpdate.Employee.HomeLocationId, accessDb, mUpdate.EmployeeAccess, logInfo);
                var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                foreach (var log in logs)
                {
                    eventLogDb.AddEventLog(log);
                }
                RecordedEvents.AddRange(logs);
            }

            if (mUpdate.EmployeePin != null)
            {
                var id = mUpdate.Employee.Id;
                var pinGetter = new WcfEmployeePinGetter(logInfo.DbConnection, null);
                // Read before any change so the change logger can compare old and new PIN.
                var previousEmployeePin = pinGetter.GetByPrimaryKey(id);
                if (mUpdate.EmployeePin.Delete)
                {
                    pinsDb.Delete(id);
                }
                else
                {
                    // On the service database a supplied plain PIN gets a fresh salt and hash;
                    // otherwise the salt and hash already carried by the update are kept and bound
                    // to this employee id.
                    if (mIsServiceDb && mUpdate.EmployeePin.Pin != null)
                    {
                        var newSalt = SaltedHasher.GetSalt();
                        var newPinHash = SaltedHasher.GetHash(mUpdate.EmployeePin.Pin, newSalt);
                        mUpdate.EmployeePin.UpdateSaltAndHash(newSalt, SaltedHasher.GetHash(mUpdate.EmployeePin.Pin, newSalt), id);
                    }
                    else
                    {
                        mUpdate.EmployeePin.UpdateSaltAndHash(mUpdate.EmployeePin.Salt, mUpdate.EmployeePin.Hash, id);
                    }
                    // Whether a PIN row existed decides between insert and update.
                    if (previousEmployeePin == null)
                    {
                        pinsDb.Add(mUpdate.EmployeePin);
                    }
                    else
                    {
                        pinsDb.Update(mUpdate.EmployeePin);
                    }
                }
                if (mIsServiceDb)
                {
                    var logs = EmployeePinChangeLogger.LogChanges(mUpdate.EmployeePin, previousEmployeePin, mUpdate.Employee.HomeLocationId, logInfo);
                    var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                    foreach (var log in logs)
                    {
                        eventLogDb.AddEventLog(log);
                    }
                    RecordedEvents.AddRange(logs);
                }
            }

            // A null list leaves location profiles untouched; any list, even an empty one, is
            // handed to the store and the events it returns are recorded.
            if (mUpdate.LocationProfiles != null)
            {
                var profilesDb = mIsServiceDb ? new EmployeeLocationProfilesDb(logInfo) : new EmployeeLocationProfilesDb(logInfo.DbConnection);
                RecordedEvents.AddRange(profilesDb.UpdateLocationProfilesForEmployee(mUpdate.Employee.Id, mUpdate.LocationProfiles));
            }

            if (mUpdate.Groups != null)
            {
                var groupsDb = mIsServiceDb ? new EmployeesGroupsDb(logInfo) : new EmployeesGroupsDb(logInfo.DbConnection);
                RecordedEvents.AddRange(groupsDb.UpdateGroupsForEmployee(mUpdate.Employee.Id, mUpdate.Groups));
            }

            if (mUpdate.Certifications != null)
            {
                if (mIsServiceDb)
                {
                    // Captured before the certification store is changed, so LogChanges can diff
                    // against the prior set.
                    mPreviousCertifications = new EmployeeCertificationsGetter(logInfo.DbConnection, null).FilterByEmployeeId(mUpdate.Employee.Id).Select(c => c.Id2).ToList();
                }
                var certsDb = new EmployeeCertificationsDb(logInfo.DbConnection);
                certsDb.UpdateCertificationsForEmployee(mUpdate.Employee.Id, mUpdate.Certifications);
            }
        }

        /// <summary>
        /// Writes one employee's access record and returns its change entries; it is public and
        /// static so it works with any EmployeeAccessDb and access data.
        /// </summary>
        public static IEnumerable<WcfEventLog> UpdateEmployeeAccess(int employeeId, int employeeHomeLocationId, EmployeeAccessDb accessDb, WcfEmployeeAccess employeeAccess, LogInfo logInfo)
        {
            var previousAccess = accessDb.GetById(employeeId);
            employeeAccess.EmployeeId = employeeId;
            // Change entries are built before the password fields are rewritten below, so the
            // logger is called with the access as received.
            var logs = EmployeeAccessChangeLogger.LogChanges(employeeAccess, previousAccess, employeeHomeLocationId, logInfo);
            // A delete request removes the row and returns without any hashing.
            if (employeeAccess.Delete)
            {
                accessDb.Delete(employeeId);
                return logs;
            }
            var newSalt = SaltedHasher.GetSalt();
            // The incoming PwHash value is itself hashed again with a newly generated salt before
            // storage.
            var newPwHash = SaltedHasher.GetHash(employeeAccess.PwHash, newSalt);
            employeeAccess.PwSalt = newSalt;
            employeeAccess.PwHash = newPwHash;
            employeeAccess.LastPwChange = DateTime.UtcNow;
            // Every saved password change restarts the failed-login count at zero and stamps the
            // change time in UTC.
            employeeAccess.NumFailedLogins = 0;

            if (previousAccess == null)
            {
                accessDb.Add(employeeAccess);
                return logs;
            }

            //It is not set on the access info before sending to service to send both high resolution and rounded to
            // seconds last login to the service because we are comparing rounded in the validator and high resolution to the client.
            employeeAccess.LastLogin = previousAccess.LastLogin;

            accessDb.Update(employeeAccess);
            return logs;
        }
    }
}
