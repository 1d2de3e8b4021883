using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the EventLog table
    /// </summary>
    public class EventLogDb
    {
        private const int EVENT_LOG_BATCH_SIZE = 100;
        private readonly DbConnection mDbConnection;

        public EventLogDb(DbConnection dbConnection, bool isServiceDb = false)
        {
            mDbConnection = dbConnection;
        }

        public void AddEventLog(WcfEventLog log)
        {
            log.ID = InsertIdentity(mDbConnection, "EventLog", "ID", new List<(string, DbParameter)>
            {
                ("EventTime", P("@eventTime", SqlDbType.DateTime, log.EventTime)),
                ("ActionID", P("@actionId", SqlDbType.Int, (int)log.ActionID)),
                ("ToolID", P("@toolId", SqlDbType.Int, log.ToolID)),
                ("Drawer", P("@drawer", SqlDbType.Int, log.Drawer)),
                ("RoiID", P("@roiId", SqlDbType.Int, log.RoiID)),
                ("LocationSourceID", P("@locationSourceId", SqlDbType.Int, log.LocationSourceID)),
                ("LocationDestID", P("@locationDestId", SqlDbType.Int, log.LocationDestID)),
                ("LocationGenericID", P("@locationGenericId", SqlDbType.Int, log.LocationGenericID)),
                ("ParentAffEmpID", P("@parentAffEmpId", SqlDbType.Int, log.ParentAffEmpID)),
                ("ParentSourceID", P("@parentSourceId", SqlDbType.Int, log.ParentSourceID)),
                ("ParentDestID", P("@parentDestId", SqlDbType.Int, log.ParentDestID)),
                ("ParentGroupID", P("@parentGroupId", SqlDbType.Int, log.ParentGroupID)),
                ("WorkOrder", P("@workOrder", SqlDbType.NVarChar, log.WorkOrder)),
                ("EmployeeID", P("@employeeId", SqlDbType.Int, log.EmployeeID)),
                ("AffectedEmployeeID", P("@affectedEmployeeId", SqlDbType.Int, log.AffectedEmployeeID)),
                ("GroupID", P("@groupId", SqlDbType.Int, log.GroupID)),
                ("Quantity", P("@quantity", SqlDbType.Decimal, log.Quantity)),
                ("DataType", P("@dataType", SqlDbType.Int, (int)log.DataType)),
                ("DataIdWas", P("@dataIdWas", SqlDbType.Int, log.DataIdWas)),
                ("DataIdIs", P("@dataIdIs", SqlDbType.Int, log.DataIdIs)),
                ("Data", P("@data", SqlDbType.NVarChar, log.Data)),
                ("SessionID", P("@sessionId", SqlDbType.Int, log.SessionID)),
                ("ProcessID", P("@processId", SqlDbType.Int, log.ProcessID)),
                ("DeviceID", P("@deviceId", SqlDbType.Int, log.DeviceID)),
            });
        }

        public void AddEventLogs(List<WcfEventLog> logs)
        {
            logs?.ForEach(AddEventLog);
        }

        /// <summary>
        /// What a device still has to send the service: file transfers, and pending updates or event logs
        /// </summary>
        public DeviceDataToServicePendingValues IsAnyServiceUpdates()
        {
            var pending = DeviceDataToServicePendingValues.NONE;
            if (Scalar(mDbConnection, DalFactory.SelectTop("1 FROM FileTransferRequests", "1")) != null)
            {
                pending |= DeviceDataToServicePendingValues.FILE_TRANSFER;
            }
            if (Scalar(mDbConnection, DalFactory.SelectTop("1 FROM PendingUpdates", "1")) != null || Scalar(mDbConnection, DalFactory.SelectTop("1 FROM EventLog", "1")) != null)
            {
                pending |= DeviceDataToServicePendingValues.PENDING_UPDATES_OR_EVENT_LOGS;
            }
            return pending;
        }

        /// <summary>
        /// The oldest event logs, at most EVENT_LOG_BATCH_SIZE of them
        /// </summary>
        public List<WcfEventLog> GetNextBatch()
        {
            return Read(mDbConnection, DalFactory.SelectTop("* FROM EventLog ORDER BY ID", EVENT_LOG_BATCH_SIZE.ToString()), ReadEventLogFromSqlDataReader);
        }

        public void DeleteIdAndBelow(int id)
        {
            NonQuery(mDbConnection, "DELETE FROM EventLog WHERE ID <= @id", P("@id", SqlDbType.Int, id));
        }

        /// <summary>
        /// One EventLog row, read by column name
        /// </summary>
        public static WcfEventLog ReadEventLogFromSqlDataReader(DbDataReader dr)
        {
            int? Int(string column) => NullableInt(dr[column]);
            return new WcfEventLog
            {
                ID = Convert.ToInt32(dr["ID"]),
                EventTime = Convert.ToDateTime(dr["EventTime"]),
                ActionID = (LogActions)Convert.ToInt32(dr["ActionID"]),
                ToolID = Int("ToolID"),
                Drawer = Int("Drawer"),
                RoiID = Int("RoiID"),
                LocationSourceID = Int("LocationSourceID"),
                LocationDestID = Int("LocationDestID"),
                LocationGenericID = Int("LocationGenericID"),
                ParentAffEmpID = Int("ParentAffEmpID"),
                ParentSourceID = Int("ParentSourceID"),
                ParentDestID = Int("ParentDestID"),
                ParentGroupID = Int("ParentGroupID"),
                WorkOrder = dr["WorkOrder"] as string,
                EmployeeID = Int("EmployeeID"),
                AffectedEmployeeID = Int("AffectedEmployeeID"),
                GroupID = Int("GroupID"),
                Quantity = dr["Quantity"] == DBNull.Value ? (decimal?)null : Convert.ToDecimal(dr["Quantity"]),
                DataType = (EventLogDataTypes)Convert.ToInt32(dr["DataType"]),
                DataIdWas = Int("DataIdWas"),
                DataIdIs = Int("DataIdIs"),
                Data = dr["Data"] as string,
                SessionID = Int("SessionID"),
                ProcessID = Int("ProcessID"),
                DeviceID = Int("DeviceID"),
            };
        }
    }
}
