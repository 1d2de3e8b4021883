using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the EventLog table
    /// </summary>
    public class EventLogDb
    {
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
    }
}
