/*
 * Writes rows whose names and captions live in custom text rows handled by CustomTextDb. For
 * status types, verifications and maintenance types, Add first adds the text through CustomTextDb
 * and then stores the text's Id in the owning row, so the text must be written before the row's
 * values are built. Status types are always inserted under the caller's id, while the other two go
 * through InsertWithId and get the stored id back. The verification writer also points master
 * tools' issue or return verification at a verification and, when built from a LogInfo, returns a
 * log per tool it changes.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the StatusTypes table with the status's name and abbreviation texts
    /// </summary>
    public class StatusTypeDb : IDbUpdaterBulk<WcfStatusType>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Here it is only handed to CustomTextDb; the StatusTypes insert itself always writes the
        /// caller's Id.
        /// </summary>
        private readonly bool mUseDbIdentity;

        public StatusTypeDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfStatusType statusType)
        {
            // Both texts are added before Values runs, since Values reads NameText.Id and
            // AbbrevText.Id; whatever Id textDb.Add leaves on each text is what the row stores.
            var textDb = new CustomTextDb(mDbConnection, mUseDbIdentity);
            textDb.Add(statusType.NameText);
            textDb.Add(statusType.AbbrevText);
            var values = Values(statusType);
            // The caller's Id is written explicitly, so a status type keeps the id it arrives
            // with.
            values.Add(("ID", P("@id", SqlDbType.Int, statusType.Id)));
            Insert(mDbConnection, "StatusTypes", values);
        }

        public void Add(List<WcfStatusType> items)
        {
            items.ForEach(Add);
        }

        /// <summary>
        /// Writes a status over the one it was (previous); a name or abbreviation that differs is written into previous's text
        /// </summary>
        public void UpdateSpecial(WcfStatusType statusType, WcfStatusType previous)
        {
            var textDb = new CustomTextDb(mDbConnection, mUseDbIdentity);
            // Name and abbreviation are paired with their counterparts in previous and handled
            // alike.
            foreach (var (text, previousText) in new[] { (statusType.NameText, previous.NameText), (statusType.AbbrevText, previous.AbbrevText) })
            {
                // The new text takes the previous text's Id before Values is built below, so the
                // text update overwrites the existing text row and the StatusTypes row keeps
                // pointing at it.
                text.Id = previousText.Id;
                // A text that TextEqual reports as unchanged is not written; the id reuse above
                // still applies.
                if (!text.TextEqual(previousText))
                {
                    textDb.Update(text);
                }
            }
            // All status columns are rewritten, including the text ids now copied from previous.
            DbAccess.Update(mDbConnection, "StatusTypes", Values(statusType), "ID = @id", P("@id", SqlDbType.Int, statusType.Id));
        }

        private static List<(string, DbParameter)> Values(WcfStatusType s)
        {
            // ID is left out so Add can append it and Update can match on it. AndonCustomBehavior
            // packs two values into one int: the light behavior enum, OR'ed with the getter's
            // SUPPRESS_CUSTOM_BEHAVIOR_FLAG when SuppressCustomBehavior is set; using the getter's
            // own constant keeps both sides on the same bit.
            return new List<(string, DbParameter)>
            {
                ("NameTextID", P("@nameTextId", SqlDbType.Int, s.NameText.Id)),
                ("AbbrevTextID", P("@abbrevTextId", SqlDbType.Int, s.AbbrevText.Id)),
                ("Background", P("@background", SqlDbType.Char, s.Background)),
                ("SupportedDevices", P("@supportedDevices", SqlDbType.Int, (int)s.SupportedDevices)),
                ("Protected", P("@protected", SqlDbType.Bit, s.Protected)),
                ("GenerateWarning", P("@generateWarning", SqlDbType.Bit, s.GenerateWarning)),
                ("GenerateAlert", P("@generateAlert", SqlDbType.Bit, s.GenerateAlert)),
                ("HideIssuedTool", P("@hideIssuedTool", SqlDbType.Bit, s.HideIssuedTool)),
                ("ReturnClearPrompt", P("@returnClearPrompt", SqlDbType.Bit, s.ReturnClearPrompt)),
                ("BlockSetPresent", P("@blockSetPresent", SqlDbType.Bit, s.BlockSetPresent)),
                ("AndonCustomBehavior", P("@andonCustomBehavior", SqlDbType.Int,
                    (int)s.AndonLightBehavior | (s.SuppressCustomBehavior ? WcfStatusTypeGetter.SUPPRESS_CUSTOM_BEHAVIOR_FLAG : 0))),
                ("UndefinedState", P("@undefinedState", SqlDbType.Bit, s.UndefinedState)),
                ("IssueLockOut", P("@issueLockOut", SqlDbType.Int, (int)s.IssueLockOut)),
            };
        }
    }

    /// <summary>
    /// Writes the Verifications table with the verification's text
    /// </summary>
    public class VerificationDb : IDbUpdaterBulk<WcfVerification>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Decides whether InsertWithId takes an id from the database or the caller's, and is
        /// handed on to CustomTextDb.
        /// </summary>
        private readonly bool mUseDbIdentity;

        /// <summary>
        /// Null unless the LogInfo constructor was used; AssignToMasterTools then makes its changes
        /// but returns no logs.
        /// </summary>
        private readonly ChangeLogging.LogInfo mLogInfo;

        public VerificationDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        /// <summary>
        /// The service's: ids from the database, and event logs for the master tools assigned
        /// </summary>
        public VerificationDb(ChangeLogging.LogInfo logInfo)
            : this(logInfo.DbConnection, true)
        {
            mLogInfo = logInfo;
        }

        public void Update(WcfVerification verification)
        {
            // The text goes through CustomTextDb with this table, column and row id; CustomTextID
            // is not in Values, so the row update below never changes which text the row points
            // at.
            new CustomTextDb(mDbConnection, mUseDbIdentity).UpdateForRow("Verifications", "CustomTextID", verification.Id, verification.CustomText);
            DbAccess.Update(mDbConnection, "Verifications", Values(verification), "ID = @id", P("@id", SqlDbType.Int, verification.Id));
        }

        public void Delete(WcfVerification verification)
        {
            // Deletion is left wholly to CustomTextDb.DeleteWithRow, given this table, its text
            // column and the row id.
            new CustomTextDb(mDbConnection, mUseDbIdentity).DeleteWithRow("Verifications", "CustomTextID", verification.Id);
        }

        /// <summary>
        /// Moves the name off any other verification (on a device, the service has already renamed or deleted it)
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int verificationId, string name)
        {
            // Handed to UniqueName.Release with this table, the id that keeps the name and the
            // name.
            UniqueName.Release(mDbConnection, "Verifications", verificationId, name);
        }

        /// <summary>
        /// Makes the verification the issue (or return) verification of exactly the master tools given
        /// </summary>
        public List<WcfEventLog> AssignToMasterTools(WcfVerification verification, int[] masterToolIds, bool isIssue)
        {
            // isIssue picks which MasterTools column is rewritten and is passed into each log.
            var column = isIssue ? "IssueVerify" : "ReturnVerify";
            // Tools that already point at this verification are read first, so only the difference
            // is written.
            var current = Read(mDbConnection, $"SELECT ID FROM MasterTools WHERE {column} = @id", dr => System.Convert.ToInt32(dr[0]), P("@id", SqlDbType.Int, verification.Id));
            var logs = new List<WcfEventLog>();
            // Example: current {1,2} and given {2,3}: tool 1 is cleared here, tool 3 is set below,
            // tool 2 is not touched, and two logs result. Except also drops repeated ids, so each
            // tool is written once.
            foreach (var masterToolId in current.Except(masterToolIds))
            {
                NonQuery(mDbConnection, $"UPDATE MasterTools SET {column} = NULL WHERE ID = @masterToolId", P("@masterToolId", SqlDbType.Int, masterToolId));
                // The tool is updated whether or not logs are kept.
                if (mLogInfo != null)
                {
                    logs.Add(VerificationLogBuilder.MasterToolRemoved(mLogInfo.LogTime, mLogInfo.EmployeeId, verification.Id, masterToolId, isIssue));
                }
            }
            // Setting the column replaces any other verification the tool had there, and that
            // earlier verification gets no log.
            foreach (var masterToolId in masterToolIds.Except(current))
            {
                NonQuery(mDbConnection, $"UPDATE MasterTools SET {column} = @id WHERE ID = @masterToolId", P("@id", SqlDbType.Int, verification.Id), P("@masterToolId", SqlDbType.Int, masterToolId));
                if (mLogInfo != null)
                {
                    logs.Add(VerificationLogBuilder.MasterToolAdded(mLogInfo.LogTime, mLogInfo.EmployeeId, verification.Id, masterToolId, isIssue));
                }
            }
            return logs;
        }

        public void Add(WcfVerification verification)
        {
            // The text is added first so its Id can go into CustomTextID.
            new CustomTextDb(mDbConnection, mUseDbIdentity).Add(verification.CustomText);
            var values = Values(verification);
            values.Add(("CustomTextID", P("@customTextId", SqlDbType.Int, verification.CustomText.Id)));
            // The caller's Id goes to InsertWithId, and the returned id replaces it on the
            // verification.
            verification.Id = InsertWithId(mDbConnection, mUseDbIdentity, "Verifications", values, verification.Id);
        }

        public void Add(List<WcfVerification> items)
        {
            items.ForEach(Add);
        }

        private static List<(string, DbParameter)> Values(WcfVerification verification)
        {
            // CustomTextID is absent, so only Add sets it and Update keeps the existing link.
            return new List<(string, DbParameter)>
            {
                ("Name", P("@name", SqlDbType.NVarChar, verification.Name)),
                ("Description", P("@description", SqlDbType.NVarChar, verification.Description)),
                ("ImageUpdated", P("@imageUpdated", SqlDbType.DateTime, verification.ImageUpdated)),
                ("SoundUpdated", P("@soundUpdated", SqlDbType.DateTime, verification.SoundUpdated)),
                ("DualUserVerify", P("@dualUserVerify", SqlDbType.Bit, verification.DualUserVerify)),
                ("Options", P("@options", SqlDbType.Int, verification.Options)),
            };
        }
    }

    /// <summary>
    /// Writes the MaintenanceTypes table with the type's text
    /// </summary>
    public class MaintenanceTypeDb : IDbUpdaterBulk<WcfMaintenanceType>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Decides whether InsertWithId takes an id from the database or the caller's, and is
        /// handed on to CustomTextDb.
        /// </summary>
        private readonly bool mUseDbIdentity;

        public MaintenanceTypeDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfMaintenanceType maintenanceType)
        {
            // Same order as the other writers: the text first, so its Id is set before the row is
            // inserted.
            new CustomTextDb(mDbConnection, mUseDbIdentity).Add(maintenanceType.CustomText);
            // The text link is the only column written besides the id.
            var values = new List<(string, DbParameter)> { ("CustomTextID", P("@customTextId", SqlDbType.Int, maintenanceType.CustomText.Id)) };
            maintenanceType.Id = InsertWithId(mDbConnection, mUseDbIdentity, "MaintenanceTypes", values, maintenanceType.Id);
        }

        public void Add(List<WcfMaintenanceType> maintenanceTypes)
        {
            maintenanceTypes.ForEach(Add);
        }

        /// <summary>
        /// A maintenance type is its text: that is all there is to change
        /// </summary>
        public void Update(WcfMaintenanceType maintenanceType)
        {
            // No MaintenanceTypes columns are updated, only the linked text row.
            new CustomTextDb(mDbConnection, mUseDbIdentity).UpdateForRow("MaintenanceTypes", "CustomTextID", maintenanceType.Id, maintenanceType.CustomText);
        }

        public void Delete(WcfMaintenanceType maintenanceType)
        {
            // Like Update, this goes only through CustomTextDb, which is given the table and text
            // column to work on.
            new CustomTextDb(mDbConnection, mUseDbIdentity).DeleteWithRow("MaintenanceTypes", "CustomTextID", maintenanceType.Id);
        }
    }
}
