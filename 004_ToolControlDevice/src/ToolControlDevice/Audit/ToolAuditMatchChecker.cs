/*
 * Decides whether a tool falls under an audit type. SetAuditTypeForCheck must run first: it stores
 * the type and loads, over one database connection, the status type IDs and master maintenance IDs
 * linked to it. DoesToolMatchCurrentAuditType then checks tools against those two sets without
 * further queries. Until an audit type is set, no tool matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ToolControl.Database;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Audit
{
    //  Whether an audit type covers a tool: every tool, the kits, or the tools with a status of one of its status types
    //  or a maintenance of one of its maintenance types
    public class ToolAuditMatchChecker
    {
        private readonly IDeviceInfo mInfo;
        private WcfAuditType mAuditType;
        private HashSet<int> mStatusTypeIds = new HashSet<int>();
        private HashSet<int> mMasterMaintenanceIds = new HashSet<int>();

        public ToolAuditMatchChecker(IDeviceInfo info)
        {
            mInfo = info;
        }

        public void SetAuditTypeForCheck(WcfAuditType auditType)
        {
            // Set before ReadIds, which reads mAuditType.Id for its @id parameter.
            mAuditType = auditType;
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                mStatusTypeIds = ReadIds(connection, "SELECT StatusTypeID FROM AuditTypes_StatusTypes WHERE AuditTypeID = @id");
                mMasterMaintenanceIds = ReadIds(connection, @"SELECT mm.ID FROM MasterMaintenance mm
                    INNER JOIN AuditTypes_MaintenanceTypes am ON am.MaintenanceTypeID = mm.MaintenanceTypeID WHERE am.AuditTypeID = @id");
            }
        }

        public bool DoesToolMatchCurrentAuditType(ToolDisplay tool)
        {
            if (tool == null || mAuditType == null)
            {
                return false;
            }
            // The tool-type flags are tried first; either one ends the check without looking at
            // statuses or maintenances.
            if (mAuditType.ToolType.HasFlag(AuditToolTypes.AllToolTypesAuditsOnly))
            {
                return true;
            }
            if (mAuditType.ToolType.HasFlag(AuditToolTypes.KitToolsAuditsOnly) && tool.MasterTool.IssueBehavior == IssueBehavior.Kit)
            {
                return true;
            }
            // A null collection gives null, and null == true is false, so a tool with no statuses
            // or maintenances list doesn't match on that side.
            return tool.ToolStatusesCollection?.Any(s => s.StatusType != null && mStatusTypeIds.Contains(s.StatusType.Id)) == true
                || tool.ToolMaintenances?.Any(m => mMasterMaintenanceIds.Contains(m.ToolMaintenance.MasterMaintenanceId)) == true;
        }

        private HashSet<int> ReadIds(System.Data.Common.DbConnection connection, string sql)
        {
            var ids = new HashSet<int>();
            var command = DalFactory.GetDbCommand(sql, connection);
            command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, mAuditType.Id));
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The set drops IDs repeated across query rows.
                    ids.Add(Convert.ToInt32(reader[0]));
                }
            }
            return ids;
        }
    }
}
