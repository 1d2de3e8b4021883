/*
 * Four small writers, each over its own DbConnection, read and write one table each through the
 * DbAccess helpers. The shift writer stores what InsertWithId returns as the shift's id and, when
 * built from a LogInfo, returns one change log per employee it takes off a shift. The session
 * writer looks up and inserts sessions by location and session number. The work order writer
 * clears or appends names, and the file transfer writer queues requests under identity ids and
 * gives back the lowest id first. Apart from its own connection, no writer keeps state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.ChangeLogging;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the Shifts table; made with a LogInfo, it logs the employees it takes off a shift
    /// </summary>
    public class ShiftsDb : IDbUpdaterBulk<WcfShift>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Passed to InsertWithId on every Add.
        /// </summary>
        private readonly bool mUseDbIdentity;
        /// <summary>
        /// Null unless the LogInfo constructor was used; then SwapShiftForAllEmployees returns no
        /// logs.
        /// </summary>
        private readonly LogInfo mLogInfo;

        public ShiftsDb(DbConnection dbConnection, bool useDbIdentity)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        /// <summary>
        /// The LogInfo form always passes true for useDbIdentity and takes the connection from the
        /// LogInfo.
        /// </summary>
        public ShiftsDb(LogInfo logInfo)
            : this(logInfo.DbConnection, true)
        {
            mLogInfo = logInfo;
        }

        public void Add(WcfShift shift)
        {
            // Whatever InsertWithId returns is written back to the shift, so the caller holds the
            // stored id.
            shift.Id = InsertWithId(mDbConnection, mUseDbIdentity, "Shifts", Values(shift), shift.Id);
        }

        public void Add(List<WcfShift> shifts)
        {
            // One insert per shift, in list order; a failure part way leaves the earlier shifts
            // inserted unless the caller's transaction undoes them.
            shifts.ForEach(Add);
        }

        public void Update(WcfShift shift)
        {
            // Writes the same four columns as Add to the row with the shift's id; if no row has
            // that id, nothing changes.
            DbAccess.Update(mDbConnection, "Shifts", Values(shift), "ID = @id", P("@id", SqlDbType.Int, shift.Id));
        }

        public void Delete(WcfShift shift)
        {
            // Only the Shifts row goes; employees whose ShiftID still holds this id are left as
            // they are, and SwapShiftForAllEmployees is what clears them.
            NonQuery(mDbConnection, "DELETE FROM Shifts WHERE ID = @id", P("@id", SqlDbType.Int, shift.Id));
        }

        /// <summary>
        /// Another shift holding the name (a copy the service has since deleted) gets a stand-in name, "#" and its id, until its own update comes
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int shiftId, string name)
        {
            // Rows other than shiftId lose the name, so the shift with shiftId can hold it next;
            // if no other row has the name, nothing changes.
            NonQuery(mDbConnection, $"UPDATE Shifts SET Name = {DalFactory.CONCAT("'#'", "ID")} WHERE Name = @name AND ID <> @id",
                P("@name", SqlDbType.NVarChar, name), P("@id", SqlDbType.Int, shiftId));
        }

        /// <summary>
        /// Takes every employee off the shift
        /// </summary>
        public List<WcfEventLog> SwapShiftForAllEmployees(int shiftId)
        {
            // Read before the update, because afterwards no employee would match ShiftID = @id and
            // there would be nothing left to log.
            var employees = Read(mDbConnection, "SELECT ID, HomeLocationID FROM Employees WHERE ShiftID = @id",
                dr => (Id: Convert.ToInt32(dr[0]), HomeLocationId: Convert.ToInt32(dr[1])), P("@id", SqlDbType.Int, shiftId));
            // Every matching employee loses the shift at once, whether or not logs are made.
            NonQuery(mDbConnection, "UPDATE Employees SET ShiftID = NULL WHERE ShiftID = @id", P("@id", SqlDbType.Int, shiftId));
            // Without LogInfo the list is empty even though employees were changed; with it, each
            // employee read above gets one log recording ShiftId going from shiftId to null.
            return mLogInfo == null
                ? new List<WcfEventLog>()
                : employees.Select(e => EmployeeLogBuilder.Changed(mLogInfo.LogTime, mLogInfo.EmployeeId, e.Id, e.HomeLocationId,
                    PropertyChanges.Describe(nameof(WcfEmployee.ShiftId), shiftId, null))).ToList();
        }

        /// <summary>
        /// ID is not among the values: Add passes it to InsertWithId and Update matches on it.
        /// </summary>
        private static List<(string, DbParameter)> Values(WcfShift s)
        {
            return new List<(string, DbParameter)>
            {
                ("Name", P("@name", SqlDbType.NVarChar, s.Name)),
                ("StartTime", P("@startTime", SqlDbType.Int, s.StartTime)),
                ("EndTime", P("@endTime", SqlDbType.Int, s.EndTime)),
                ("DayCode", P("@dayCode", SqlDbType.Int, s.DayCode)),
            };
        }
    }

    /// <summary>
    /// Writes the Sessions table: the sessions devices report, one per location and session number
    /// </summary>
    public class SessionDb
    {
        private readonly DbConnection mDbConnection;

        public SessionDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public WcfSession GetFromIndex(int locationId, int sessionId)
        {
            // Returns null when no row matches; a NULL serial number or end time becomes a null
            // string through "as string".
            return Read(mDbConnection, "SELECT LocationID, SessionID, SerialNumber, EndTimeString FROM Sessions WHERE LocationID = @locationId AND SessionID = @sessionId",
                dr => new WcfSession(Convert.ToInt32(dr[0]), Convert.ToInt32(dr[1]), dr[2] as string, dr[3] as string),
                P("@locationId", SqlDbType.Int, locationId), P("@sessionId", SqlDbType.Int, sessionId)).FirstOrDefault();
        }

        public void Add(WcfSession session)
        {
            // Serial number and end time go in as Char parameters.
            NonQuery(mDbConnection, "INSERT INTO Sessions (LocationID, SessionID, SerialNumber, EndTimeString) VALUES (@locationId, @sessionId, @serialNumber, @endTimeString)",
                P("@locationId", SqlDbType.Int, session.LocationID), P("@sessionId", SqlDbType.Int, session.SessionID),
                P("@serialNumber", SqlDbType.Char, session.SerialNumber), P("@endTimeString", SqlDbType.Char, session.EndTimeString));
        }
    }

    /// <summary>
    /// Writes the WorkOrderWhiteList table: the work orders employees may enter
    /// </summary>
    public class WorkOrderWhiteListDb : IDbUpdaterBulk<string>
    {
        private readonly DbConnection mDbConnection;

        public WorkOrderWhiteListDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// To replace the whole list, call this first; Add alone only appends.
        /// </summary>
        public void DeleteAll()
        {
            NonQuery(mDbConnection, "DELETE FROM WorkOrderWhiteList");
        }

        public void Add(List<string> workOrders)
        {
            foreach (var workOrder in workOrders)
            {
                // One insert per name in list order; names repeated in the list are inserted as
                // many times.
                NonQuery(mDbConnection, "INSERT INTO WorkOrderWhiteList (Name) VALUES (@name)", P("@name", SqlDbType.NVarChar, workOrder));
            }
        }
    }

    /// <summary>
    /// Writes the FileTransferRequests table: the files a device still has to move, oldest first
    /// </summary>
    public class FileTransferRequestDb
    {
        private readonly DbConnection mDbConnection;

        public FileTransferRequestDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfFileTransferRequest request)
        {
            // The identity id the insert returns is written back to the request;
            // DownloadFromService is stored as 1 or 0.
            request.ID = InsertIdentity(mDbConnection, "FileTransferRequests", "ID", new List<(string, DbParameter)>
            {
                ("Type", P("@type", SqlDbType.Int, (int)request.Type)),
                ("TypeIndex", P("@typeIndex", SqlDbType.Int, request.TypeIndex)),
                ("DownloadFromService", P("@downloadFromService", SqlDbType.Int, request.DownloadFromService ? 1 : 0)),
                ("FileName", P("@fileName", SqlDbType.NVarChar, request.FileName)),
                ("StartTime", P("@startTime", SqlDbType.DateTime, request.StartTime)),
                ("EndTime", P("@endTime", SqlDbType.DateTime, request.EndTime)),
            });
        }

        /// <summary>
        /// The oldest request, for the device with that serial number
        /// </summary>
        public WcfFileTransferRequest GetTopPriority(string serialNumber)
        {
            // SelectTop with "1" over ORDER BY ID yields the row with the lowest id, or null when
            // the table is empty. The serial number is not used in the query; it is only copied
            // onto the result. NULL start or end times become default(DateTime).
            return Read(mDbConnection, DalFactory.SelectTop("ID, Type, TypeIndex, DownloadFromService, FileName, StartTime, EndTime FROM FileTransferRequests ORDER BY ID", "1"),
                dr => new WcfFileTransferRequest
                {
                    ID = Convert.ToInt32(dr[0]), Type = (ToolControlSystem.Enums.FileTypes)Convert.ToInt32(dr[1]), TypeIndex = Convert.ToInt32(dr[2]),
                    DownloadFromService = Convert.ToInt32(dr[3]) != 0, FileName = dr[4] as string, SerialNumber = serialNumber,
                    StartTime = dr[5] == DBNull.Value ? default(DateTime) : Convert.ToDateTime(dr[5]),
                    EndTime = dr[6] == DBNull.Value ? default(DateTime) : Convert.ToDateTime(dr[6]),
                }).FirstOrDefault();
        }

        public void Delete(int id)
        {
            // Once this row is gone, GetTopPriority returns the request with the next lowest id.
            NonQuery(mDbConnection, "DELETE FROM FileTransferRequests WHERE ID = @id", P("@id", SqlDbType.Int, id));
        }
    }
}
