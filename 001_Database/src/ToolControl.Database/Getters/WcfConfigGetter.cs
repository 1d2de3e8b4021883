/*
 * Reads location settings from the Configs table, one row per location, each column selected as
 * cfg_Column and mapped onto a WcfConfig. GetAppliedConfigForLocationId walks the location's
 * ancestors from the LocationsClosure table and returns the settings of the first one that has a
 * Configs row, reusing GetByPrimaryKey for each probe. Integer columns become the number and enum
 * fields of WcfConfig, and a row with no LocationID produces no item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the Configs table, keyed by location
    /// </summary>
    public class WcfConfigGetter : AbstractGetter<WcfConfig>
    {
        public WcfConfigGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Configs";

        protected override string LocalAlias => "cfg";

        /// <summary>
        /// Each name here is selected as Alias_Name and must be read under the same name in
        /// ExtractFromDataReader, so a new setting needs an entry in both places.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "LocationID", "LocalFileServerId", "ArchiveImageOpenSaved", "ArchiveImageCloseSaved", "DualAuditForce", "ReturnOthersToolPrompt",
            "InactivityTimeoutSeconds", "DrawerOpenTimeoutSeconds", "LockAtDrawerOpenTimeout", "CompleteDrawerOpenForce", "Language",
            "WorkOrderEntryEnabled", "VerifyRequires2ndBadge", "AuditDrawerConfirm", "AuditToolConfirm", "ArchiveImageQuality",
            "LogOutAlertWarning", "AudioAlertLevel", "RequireEmployeeSignature", "IssuedToolLockOut", "CribSessionTimeoutSeconds",
            "CompleteCribSessionOnBadgeScan", "RequireKitLocationInspection", "AdminSessionTimeoutSeconds", "PortalSessionTimeoutSeconds",
            "SuppressWorkLocationsPrompt", "ToolCribNoAttendantSessions", "LockerHubAllowMultiSelectReturn", "ToolScanActions",
            "ToolConfirms", "RebootDayTimeMinutes", "WorkOrderUiOption", "ZoomIdEnabled", "TambourImage"
        };

        /// <summary>
        /// Given in Alias_Column form because the paging query groups and joins on it as a column
        /// of the wrapped query.
        /// </summary>
        internal override string PrimaryKey => Alias + "_LocationID";

        internal override List<System.Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            // Uses Alias rather than the bare table name, so the filter matches the alias the FROM
            // clause gives the table, inherited prefix included.
            return new List<System.Tuple<string, DbParameter>>
            {
                new System.Tuple<string, DbParameter>(Alias + ".LocationID = @locationId", DalFactory.GetDbParameter("@locationId", SqlDbType.Int, key))
            };
        }

        /// <summary>
        /// The settings that hold at the location: its own, or those of the nearest location above it that has some
        /// </summary>
        public WcfConfig GetAppliedConfigForLocationId(int locationId)
        {
            // Ancestors come back with the smallest Depth first, so the nearest locations are
            // probed first.
            var ancestors = Read(mDbConnection, "SELECT Ancestor FROM LocationsClosure WHERE Descendant = @id ORDER BY Depth",
                dr => Convert.ToInt32(dr[0]), P("@id", SqlDbType.Int, locationId));
            // Select is lazy, so probing stops at the first location with a row: with ancestors
            // 12, 5, 1 where only 5 and 1 have settings, 12 and 5 are read and 5's settings
            // returned. With no closure rows only locationId itself is tried, and null comes back
            // when no probed location has settings.
            return ancestors.DefaultIfEmpty(locationId).Select(GetByPrimaryKey).FirstOrDefault(c => c != null);
        }

        public override WcfConfig ExtractFromDataReader(DbDataReader dr)
        {
            int? locationId = ReadNullableInt(dr, "LocationID");
            // A NULL LocationID, as from a left join that found no settings, gives null, which the
            // base reader then leaves out of its list.
            if (!locationId.HasValue)
            {
                return null;
            }
            // Enum fields are plain casts of the stored integers, and NULL in a column read as int
            // or bool becomes 0 or false; only LocalFileServerId and RebootDayTimeMinutes keep
            // NULL.
            return new WcfConfig
            {
                LocationId = locationId.Value,
                LocalFileServerId = ReadNullableInt(dr, "LocalFileServerId"),
                ArchiveImageOpenSaved = ReadBoolean(dr, "ArchiveImageOpenSaved"),
                ArchiveImageCloseSaved = ReadBoolean(dr, "ArchiveImageCloseSaved"),
                DualAuditForce = ReadBoolean(dr, "DualAuditForce"),
                ReturnOthersToolPrompt = ReadBoolean(dr, "ReturnOthersToolPrompt"),
                InactivityTimeoutSeconds = ReadInt(dr, "InactivityTimeoutSeconds"),
                DrawerOpenTimeoutSeconds = ReadInt(dr, "DrawerOpenTimeoutSeconds"),
                LockAtDrawerOpenTimeout = ReadBoolean(dr, "LockAtDrawerOpenTimeout"),
                CompleteDrawerOpenForce = ReadBoolean(dr, "CompleteDrawerOpenForce"),
                Language = (Languages)ReadInt(dr, "Language"),
                WorkOrderEntryEnabled = ReadBoolean(dr, "WorkOrderEntryEnabled"),
                VerifyRequires2ndBadge = ReadBoolean(dr, "VerifyRequires2ndBadge"),
                AuditDrawerConfirm = ReadBoolean(dr, "AuditDrawerConfirm"),
                AuditToolConfirm = ReadBoolean(dr, "AuditToolConfirm"),
                ArchiveImageQuality = ReadInt(dr, "ArchiveImageQuality"),
                LogOutAlertWarning = ReadInt(dr, "LogOutAlertWarning"),
                AudioAlertLevel = ReadInt(dr, "AudioAlertLevel"),
                RequireEmployeeSignature = ReadBoolean(dr, "RequireEmployeeSignature"),
                IssuedToolLockOut = (IssuedToolLockOutMode)ReadInt(dr, "IssuedToolLockOut"),
                CribSessionTimeoutSeconds = ReadInt(dr, "CribSessionTimeoutSeconds"),
                CompleteCribSessionOnBadgeScan = ReadBoolean(dr, "CompleteCribSessionOnBadgeScan"),
                RequireKitLocationInspection = ReadBoolean(dr, "RequireKitLocationInspection"),
                AdminSessionTimeoutSeconds = ReadInt(dr, "AdminSessionTimeoutSeconds"),
                PortalSessionTimeoutSeconds = ReadInt(dr, "PortalSessionTimeoutSeconds"),
                SuppressWorkLocationsPrompt = ReadBoolean(dr, "SuppressWorkLocationsPrompt"),
                ToolCribNoAttendantSessions = ReadBoolean(dr, "ToolCribNoAttendantSessions"),
                LockerHubAllowMultiSelectReturn = ReadBoolean(dr, "LockerHubAllowMultiSelectReturn"),
                ToolScanActions = (ToolScanActionOptions)ReadInt(dr, "ToolScanActions"),
                ToolConfirms = (ToolConfirmOptions)ReadInt(dr, "ToolConfirms"),
                RebootDayTimeMinutes = ReadNullableInt(dr, "RebootDayTimeMinutes"),
                WorkOrderUiOption = (WorkOrderUiOptions)ReadInt(dr, "WorkOrderUiOption"),
                ZoomIdEnabled = ReadBoolean(dr, "ZoomIdEnabled"),
                TambourImage = (TambourImageModes)ReadInt(dr, "TambourImage"),
            };
        }
    }
}
