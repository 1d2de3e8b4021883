/*
 * Stores and reads the event log. AddEventLog inserts one row per WcfEventLog and writes the new
 * identity back into it. GetNextBatch and DeleteIdAndBelow let the lowest-ID rows be read and then
 * removed. ConvertWcfEventToDisplayEvent filters one event against a stream request through
 * IsRequested, then builds an EventDisplay, looking up tool, location, group and employee names
 * with one query per id. IsAnyServiceUpdates reports, as flags, whether file transfers, pending
 * updates or event logs are still waiting. Every query runs on the single connection given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.DisplayClasses;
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
        /// <summary>
        /// Upper bound on the rows GetNextBatch returns; the SELECT TOP count is built from it as
        /// text.
        /// </summary>
        private const int EVENT_LOG_BATCH_SIZE = 100;
        /// <summary>
        /// Shared by every query of the instance; the class neither opens nor disposes it.
        /// </summary>
        private readonly DbConnection mDbConnection;

        public EventLogDb(DbConnection dbConnection, bool isServiceDb = false)
        {
            mDbConnection = dbConnection;
        }

        public void AddEventLog(WcfEventLog log)
        {
            // Each column name is paired with its parameter, and the enums ActionID and DataType
            // go in as their int values. The id InsertIdentity returns replaces log.ID, so the
            // caller's object names the stored row.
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
            // A null list adds nothing; otherwise entries are inserted one at a time in list
            // order, each getting its own ID.
            logs?.ForEach(AddEventLog);
        }

        /// <summary>
        /// An event as the history screen shows it, with the names of what it touches; null when the request does not ask for it:
        /// outside its dates, or not at its location (or below it), or in forensics mode not about the object it follows
        /// </summary>
        public EventDisplay ConvertWcfEventToDisplayEvent(WcfEventLog e, WcfDbEventStreamRequest request, TypeConverter actionLocalizer)
        {
            // The time window includes StartTime and excludes EndTime, so with a window from 08:00
            // to 09:00 an event at exactly 09:00 is left out. IsRequested runs last, so its
            // database lookups happen only for events inside the window.
            if (e == null || request == null || e.EventTime < request.StartTime || e.EventTime >= request.EndTime || !IsRequested(e, request))
            {
                return null;
            }
            // Tool events are shown by their master tool's part number and name, so the tool's
            // MasterToolID is fetched first; an event without a ToolID skips this query.
            int? masterToolId = e.ToolID == null ? null : NullableInt(Scalar(mDbConnection, "SELECT MasterToolID FROM Tools WHERE ID = @id", P("@id", SqlDbType.Int, e.ToolID)));
            // When there is no master tool the query runs with -1. If no row comes back,
            // FirstOrDefault yields the default tuple, whose Number and Name are both null.
            var part = Read(mDbConnection, "SELECT PartNumber, Description FROM MasterTools WHERE ID = @id", dr => (Number: dr[0] as string, Name: dr[1] as string),
                P("@id", SqlDbType.Int, masterToolId ?? -1)).FirstOrDefault();
            // Names the data reference by its type and the current id, falling back to the
            // previous one: DataIdIs null and DataIdWas 12 give the type name followed by 12.
            string dataIdString = e.DataType == EventLogDataTypes.Empty ? null : $"{e.DataType} {e.DataIdIs ?? e.DataIdWas}";
            // Each name comes from its own single-row query, and a null id skips its query and
            // gives a null name. The action text falls back to the enum name when there is no
            // localizer or it returns null.
            return new EventDisplay(e.ID, e.EventTime, e.ActionID, actionLocalizer?.ConvertToString(e.ActionID) ?? e.ActionID.ToString(),
                e.Drawer, e.RoiID, e.ToolID, part.Number, part.Name,
                e.LocationSourceID, NameOf("Locations", e.LocationSourceID), e.LocationDestID, NameOf("Locations", e.LocationDestID), e.LocationGenericID, NameOf("LocationGenerics", e.LocationGenericID),
                e.WorkOrder, e.EmployeeID, EmployeeName(e.EmployeeID), e.AffectedEmployeeID, EmployeeName(e.AffectedEmployeeID),
                e.GroupID, NameOf("Groups", e.GroupID), e.Quantity, (int)e.DataType,
                e.DataIdWas, e.DataIdIs, e.Data, e.ParentAffEmpID, NameOf("Locations", e.ParentAffEmpID), e.ParentSourceID, NameOf("Locations", e.ParentSourceID),
                e.ParentDestID, NameOf("Locations", e.ParentDestID), e.ParentGroupID, NameOf("Locations", e.ParentGroupID), e.SessionID, e.ProcessID, e.DeviceID,
                dataIdString, masterToolId);
        }

        private bool IsRequested(WcfEventLog e, WcfDbEventStreamRequest request)
        {
            // ForensicsType picks what the request follows; ObjectID is the id of that object in
            // every case.
            switch (request.ForensicsType)
            {
                // No forensics type is handled exactly like a location request.
                case null:
                case EventLogDataTypes.Locations:
                    // An event counts when its source, destination or device id is recorded under
                    // ObjectID in LocationsClosure, so device ids are looked up as locations. Any
                    // stops at the first hit, and null ids cost no query.
                    return new[] { e.LocationSourceID, e.LocationDestID, e.DeviceID }.Any(id => id != null && Scalar(mDbConnection,
                        "SELECT 1 FROM LocationsClosure WHERE Ancestor = @ancestor AND Descendant = @descendant",
                        P("@ancestor", SqlDbType.Int, request.ObjectID), P("@descendant", SqlDbType.Int, id)) != null);
                case EventLogDataTypes.Tools:
                    return e.ToolID == request.ObjectID;
                case EventLogDataTypes.Employees:
                    // An employee matches either as the one acting or as the one affected.
                    return e.EmployeeID == request.ObjectID || e.AffectedEmployeeID == request.ObjectID;
                case EventLogDataTypes.Device:
                    // A null LogAction accepts every action of the device.
                    return e.DeviceID == request.ObjectID && (request.LogAction == null || e.ActionID == request.LogAction);
                default:
                    // Any other type matches on the data reference, old or new id, so an event
                    // that moved an object away from ObjectID still shows.
                    return e.DataType == request.ForensicsType && (e.DataIdIs == request.ObjectID || e.DataIdWas == request.ObjectID);
            }
        }

        private string NameOf(string table, int? id)
        {
            // The table name is placed in the SQL text rather than bound as a parameter; the
            // callers in this class pass fixed names only. A null id returns null without a query.
            return id == null ? null : Scalar(mDbConnection, $"SELECT Name FROM {table} WHERE ID = @id", P("@id", SqlDbType.Int, id)) as string;
        }

        private string EmployeeName(int? id)
        {
            // Employees are named by DisplayName rather than Name, hence this helper separate from
            // NameOf.
            return id == null ? null : Scalar(mDbConnection, "SELECT DisplayName FROM Employees WHERE ID = @id", P("@id", SqlDbType.Int, id)) as string;
        }

        /// <summary>
        /// What a device still has to send the service: file transfers, and pending updates or event logs
        /// </summary>
        public DeviceDataToServicePendingValues IsAnyServiceUpdates()
        {
            // Flags add up: with both a transfer and an event log waiting, the result is
            // FILE_TRANSFER combined with PENDING_UPDATES_OR_EVENT_LOGS.
            var pending = DeviceDataToServicePendingValues.NONE;
            // Each check asks for one row only; the code treats a non-null scalar as a non-empty
            // table.
            if (Scalar(mDbConnection, DalFactory.SelectTop("1 FROM FileTransferRequests", "1")) != null)
            {
                pending |= DeviceDataToServicePendingValues.FILE_TRANSFER;
            }
            // Pending updates and event logs share one flag, so either table being non-empty sets
            // it.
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
            // Ordered by ID, so the batch holds the lowest IDs and DeleteIdAndBelow can remove it
            // by passing the highest ID read.
            return Read(mDbConnection, DalFactory.SelectTop("* FROM EventLog ORDER BY ID", EVENT_LOG_BATCH_SIZE.ToString()), ReadEventLogFromSqlDataReader);
        }

        public void DeleteIdAndBelow(int id)
        {
            // Removes every row with ID up to and including id, including any lower row that was
            // not in the last batch: with id 250, rows 1 to 250 go.
            NonQuery(mDbConnection, "DELETE FROM EventLog WHERE ID <= @id", P("@id", SqlDbType.Int, id));
        }

        /// <summary>
        /// One EventLog row, read by column name
        /// </summary>
        public static WcfEventLog ReadEventLogFromSqlDataReader(DbDataReader dr)
        {
            // Local helper that reads a nullable int column by name through NullableInt.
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
