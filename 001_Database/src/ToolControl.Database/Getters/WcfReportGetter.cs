/*
 * Maps saved report definitions and their delivery schedules into WCF objects. WcfReportGetter
 * only reads rows. WcfScheduledReportGetter also filters schedules by the employee or group they
 * go to. Both getters cast stored integers straight to the enums ReportTypes,
 * ReportAttachmentTypes and Languages.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the Reports table
    /// </summary>
    public class WcfReportGetter : AbstractGetter<WcfReport>
    {
        public WcfReportGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Reports";

        protected override string LocalAlias => "rpt";

        protected override List<string> ColumnNames { get; } = new List<string> { "ID", "Name", "Description", "ReportType", "Owner", "Data" };

        public override WcfReport ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            // ReportType is cast to ReportTypes without a range check, so a number the enum does
            // not list becomes an unnamed enum value. Owner may be NULL and stays null.
            return new WcfReport(id.Value, ReadString(dr, "Name"), ReadString(dr, "Description"), (ReportTypes)ReadInt(dr, "ReportType"),
                ReadNullableInt(dr, "Owner"), ReadString(dr, "Data"), false);
        }
    }

    /// <summary>
    /// Reads the ScheduledReports table
    /// </summary>
    public class WcfScheduledReportGetter : AbstractGetter<WcfScheduledReport>
    {
        public WcfScheduledReportGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "ScheduledReports";

        protected override string LocalAlias => "srpt";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "LocationID", "Description", "ReportStandardID", "ReportCustomID", "AttachmentType", "DestEmployeeID", "DestGroupID",
            "Language", "DateTimeFormat", "TimeZoneID", "TimeOfDayMinutes", "DayOfWeek", "DayOfMonth"
        };

        /// <summary>
        /// This matches DestEmployeeID only. Schedules sent to a group that contains the employee
        /// are not returned, because no group lookup is made.
        /// </summary>
        public List<WcfScheduledReport> FilterByDestinationEmployeeId(int employeeId)
        {
            return Get(GetDbQuery(new List<string> { Alias + ".DestEmployeeID = @employeeId" }),
                new List<DbParameter> { DalFactory.GetDbParameter("@employeeId", System.Data.SqlDbType.Int, employeeId) });
        }

        /// <summary>
        /// This matches DestGroupID only, so schedules sent directly to employees are left out.
        /// </summary>
        public List<WcfScheduledReport> FilterByDestinationGroupId(int groupId)
        {
            return Get(GetDbQuery(new List<string> { Alias + ".DestGroupID = @groupId" }),
                new List<DbParameter> { DalFactory.GetDbParameter("@groupId", System.Data.SqlDbType.Int, groupId) });
        }

        public override WcfScheduledReport ExtractFromDataReader(DbDataReader dr)
        {
            // A NULL ID gives null instead of a schedule.
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            return new WcfScheduledReport
            {
                Id = id.Value,
                LocationId = ReadInt(dr, "LocationID"),
                Description = ReadString(dr, "Description"),
                ReportStandardId = (ReportTypes?)ReadNullableInt(dr, "ReportStandardID"),
                ReportCustomId = ReadNullableInt(dr, "ReportCustomID"),
                AttachmentType = (ReportAttachmentTypes)ReadInt(dr, "AttachmentType"),
                DestEmployeeId = ReadNullableInt(dr, "DestEmployeeID"),
                DestGroupId = ReadNullableInt(dr, "DestGroupID"),
                Language = (Languages)ReadInt(dr, "Language"),
                DateTimeFormat = ReadString(dr, "DateTimeFormat"),
                TimeZoneId = ReadString(dr, "TimeZoneID"),
                TimeOfDayMinutes = ReadInt(dr, "TimeOfDayMinutes"),
                DayOfWeek = ReadNullableInt(dr, "DayOfWeek"),
                DayOfMonth = ReadNullableInt(dr, "DayOfMonth"),
            };
        }
    }
}
