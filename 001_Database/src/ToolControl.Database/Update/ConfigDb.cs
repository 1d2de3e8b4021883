/*
 * Writes Configs rows, each holding the settings of one location and keyed by its LocationID
 * instead of a generated ID. Add and Update share the column list built by Values. Add appends
 * LocationID as an inserted column, while Update uses it only in its WHERE clause. A setting added
 * to Values is therefore written by both Add and Update.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the Configs table: the settings a location sets for itself and what is below it
    /// </summary>
    public class ConfigDb : IDbUpdaterBulk<WcfConfig>
    {
        private readonly DbConnection mDbConnection;

        public ConfigDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfConfig config)
        {
            var values = Values(config);
            // LocationID is appended only here, because Update matches on it and must not put it
            // into SET.
            values.Add(("LocationID", P("@locationId", SqlDbType.Int, config.LocationId)));
            // This is a plain Insert, not InsertWithId, so no ID is generated or written back and
            // the WcfConfig stays unchanged.
            Insert(mDbConnection, "Configs", values);
        }

        public void Add(List<WcfConfig> items)
        {
            // Each config is inserted as its own statement, in list order.
            items.ForEach(Add);
        }

        public void Update(WcfConfig config)
        {
            // Only the row with the matching LocationID is updated. @locationId is passed apart
            // from Values, so Values must never hold a parameter of that name.
            DbAccess.Update(mDbConnection, "Configs", Values(config), "LocationID = @locationId", P("@locationId", SqlDbType.Int, config.LocationId));
        }

        public void Delete(int locationId)
        {
            // Removes the settings row of this location only.
            NonQuery(mDbConnection, "DELETE FROM Configs WHERE LocationID = @locationId", P("@locationId", SqlDbType.Int, locationId));
        }

        /// <summary>
        /// A new list is built on each call, so Add can append LocationID without touching any
        /// other call's list. Enum settings such as Language, IssuedToolLockOut, ToolScanActions,
        /// ToolConfirms, WorkOrderUiOption and TambourImage are stored as their int values, and
        /// booleans as Bit.
        /// </summary>
        private static List<(string, DbParameter)> Values(WcfConfig c)
        {
            // Each entry pairs a column with a parameter of the same name in camel case; for
            // example, the column Language gets @language holding (int)c.Language.
            return new List<(string, DbParameter)>
            {
                ("LocalFileServerId", P("@localFileServerId", SqlDbType.Int, c.LocalFileServerId)),
                ("ArchiveImageOpenSaved", P("@archiveImageOpenSaved", SqlDbType.Bit, c.ArchiveImageOpenSaved)),
                ("ArchiveImageCloseSaved", P("@archiveImageCloseSaved", SqlDbType.Bit, c.ArchiveImageCloseSaved)),
                ("DualAuditForce", P("@dualAuditForce", SqlDbType.Bit, c.DualAuditForce)),
                ("ReturnOthersToolPrompt", P("@returnOthersToolPrompt", SqlDbType.Bit, c.ReturnOthersToolPrompt)),
                ("InactivityTimeoutSeconds", P("@inactivityTimeoutSeconds", SqlDbType.Int, c.InactivityTimeoutSeconds)),
                ("DrawerOpenTimeoutSeconds", P("@drawerOpenTimeoutSeconds", SqlDbType.Int, c.DrawerOpenTimeoutSeconds)),
                ("LockAtDrawerOpenTimeout", P("@lockAtDrawerOpenTimeout", SqlDbType.Bit, c.LockAtDrawerOpenTimeout)),
                ("CompleteDrawerOpenForce", P("@completeDrawerOpenForce", SqlDbType.Bit, c.CompleteDrawerOpenForce)),
                ("Language", P("@language", SqlDbType.Int, (int)c.Language)),
                ("WorkOrderEntryEnabled", P("@workOrderEntryEnabled", SqlDbType.Bit, c.WorkOrderEntryEnabled)),
                ("VerifyRequires2ndBadge", P("@verifyRequires2ndBadge", SqlDbType.Bit, c.VerifyRequires2ndBadge)),
                ("AuditDrawerConfirm", P("@auditDrawerConfirm", SqlDbType.Bit, c.AuditDrawerConfirm)),
                ("AuditToolConfirm", P("@auditToolConfirm", SqlDbType.Bit, c.AuditToolConfirm)),
                ("ArchiveImageQuality", P("@archiveImageQuality", SqlDbType.Int, c.ArchiveImageQuality)),
                ("LogOutAlertWarning", P("@logOutAlertWarning", SqlDbType.Int, c.LogOutAlertWarning)),
                ("AudioAlertLevel", P("@audioAlertLevel", SqlDbType.Int, c.AudioAlertLevel)),
                ("RequireEmployeeSignature", P("@requireEmployeeSignature", SqlDbType.Bit, c.RequireEmployeeSignature)),
                ("IssuedToolLockOut", P("@issuedToolLockOut", SqlDbType.Int, (int)c.IssuedToolLockOut)),
                ("CribSessionTimeoutSeconds", P("@cribSessionTimeoutSeconds", SqlDbType.Int, c.CribSessionTimeoutSeconds)),
                ("CompleteCribSessionOnBadgeScan", P("@completeCribSessionOnBadgeScan", SqlDbType.Bit, c.CompleteCribSessionOnBadgeScan)),
                ("RequireKitLocationInspection", P("@requireKitLocationInspection", SqlDbType.Bit, c.RequireKitLocationInspection)),
                ("AdminSessionTimeoutSeconds", P("@adminSessionTimeoutSeconds", SqlDbType.Int, c.AdminSessionTimeoutSeconds)),
                ("PortalSessionTimeoutSeconds", P("@portalSessionTimeoutSeconds", SqlDbType.Int, c.PortalSessionTimeoutSeconds)),
                ("SuppressWorkLocationsPrompt", P("@suppressWorkLocationsPrompt", SqlDbType.Bit, c.SuppressWorkLocationsPrompt)),
                ("ToolCribNoAttendantSessions", P("@toolCribNoAttendantSessions", SqlDbType.Bit, c.ToolCribNoAttendantSessions)),
                ("LockerHubAllowMultiSelectReturn", P("@lockerHubAllowMultiSelectReturn", SqlDbType.Bit, c.LockerHubAllowMultiSelectReturn)),
                ("ToolScanActions", P("@toolScanActions", SqlDbType.Int, (int)c.ToolScanActions)),
                ("ToolConfirms", P("@toolConfirms", SqlDbType.Int, (int)c.ToolConfirms)),
                ("RebootDayTimeMinutes", P("@rebootDayTimeMinutes", SqlDbType.Int, c.RebootDayTimeMinutes)),
                ("WorkOrderUiOption", P("@workOrderUiOption", SqlDbType.Int, (int)c.WorkOrderUiOption)),
                ("ZoomIdEnabled", P("@zoomIdEnabled", SqlDbType.Bit, c.ZoomIdEnabled)),
                ("TambourImage", P("@tambourImage", SqlDbType.Int, (int)c.TambourImage)),
            };
        }
    }
}
