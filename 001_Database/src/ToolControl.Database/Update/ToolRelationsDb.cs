using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the ToolMaintenance table: the maintenance state of a tool per master maintenance
    /// </summary>
    public class ToolMaintenanceDb
    {
        private readonly DbConnection mDbConnection;

        public ToolMaintenanceDb(DbConnection dbConnection, bool isServiceDb)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfToolMaintenance maintenance)
        {
            NonQuery(mDbConnection, @"INSERT INTO ToolMaintenance (ToolID, MasterMaintenanceID, DateLastMaintenance, Cycles, Uses, Issues, DueDate, WarningDate)
                VALUES (@toolId, @masterMaintenanceId, @dateLastMaintenance, @cycles, @uses, @issues, @dueDate, @warningDate)", Parameters(maintenance));
        }

        public void Update(WcfToolMaintenance maintenance)
        {
            NonQuery(mDbConnection, @"UPDATE ToolMaintenance SET DateLastMaintenance = @dateLastMaintenance, Cycles = @cycles, Uses = @uses, Issues = @issues,
                DueDate = @dueDate, WarningDate = @warningDate WHERE ToolID = @toolId AND MasterMaintenanceID = @masterMaintenanceId", Parameters(maintenance));
        }

        public void DeleteAllForToolId(int toolId)
        {
            NonQuery(mDbConnection, "DELETE FROM ToolMaintenance WHERE ToolID = @toolId", P("@toolId", SqlDbType.Int, toolId));
        }

        private static DbParameter[] Parameters(WcfToolMaintenance m)
        {
            return new[]
            {
                P("@toolId", SqlDbType.Int, m.ToolId), P("@masterMaintenanceId", SqlDbType.Int, m.MasterMaintenanceId),
                P("@dateLastMaintenance", SqlDbType.DateTime, m.DateLastMaintenance), P("@cycles", SqlDbType.Int, m.Cycles),
                P("@uses", SqlDbType.Int, m.Uses), P("@issues", SqlDbType.Int, m.Issues),
                P("@dueDate", SqlDbType.DateTime, m.DueDate), P("@warningDate", SqlDbType.DateTime, m.WarningDate),
            };
        }
    }

    /// <summary>
    /// Reads the MasterMaintenance table
    /// </summary>
    public class MasterMaintenanceDb
    {
        private readonly DbConnection mDbConnection;

        public MasterMaintenanceDb(DbConnection dbConnection, bool isServiceDb)
        {
            mDbConnection = dbConnection;
        }

        public List<WcfMasterMaintenance> GetListForMasterToolId(int masterToolId)
        {
            return Read(mDbConnection, "SELECT * FROM MasterMaintenance WHERE MasterToolID = @masterToolId ORDER BY ID", dr => new WcfMasterMaintenance
            {
                Id = Convert.ToInt32(dr["ID"]),
                MasterToolId = Convert.ToInt32(dr["MasterToolID"]),
                MaintenanceTypeId = Convert.ToInt32(dr["MaintenanceTypeID"]),
                OverdueDays = NullableInt(dr["OverdueDays"]),
                OverdueMaintCycles = NullableInt(dr["OverdueMaintCycles"]),
                OverdueUses = NullableInt(dr["OverdueUses"]),
                OverdueIssues = NullableInt(dr["OverdueIssues"]),
                WarningDays = NullableInt(dr["WarningDays"]),
                WarningMaintCycles = NullableInt(dr["WarningMaintCycles"]),
                WarningUses = NullableInt(dr["WarningUses"]),
                WarningIssues = NullableInt(dr["WarningIssues"]),
                InitialOverdueDays = NullableInt(dr["InitialOverdueDays"]),
            }, P("@masterToolId", SqlDbType.Int, masterToolId));
        }
    }

    /// <summary>
    /// Writes the ToolStatus table
    /// </summary>
    public class ToolStatusDb
    {
        private readonly DbConnection mDbConnection;

        public ToolStatusDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfToolStatus status)
        {
            NonQuery(mDbConnection, "INSERT INTO ToolStatus (ToolID, StatusID, Info, EmployeeID, DateApplied) VALUES (@toolId, @statusId, @info, @employeeId, @dateApplied)",
                P("@toolId", SqlDbType.Int, status.ToolID), P("@statusId", SqlDbType.Int, status.StatusID), P("@info", SqlDbType.Int, status.Info),
                P("@employeeId", SqlDbType.Int, status.EmployeeID), P("@dateApplied", SqlDbType.DateTime, status.DateApplied));
        }

        public void DeleteAllForToolId(int toolId)
        {
            NonQuery(mDbConnection, "DELETE FROM ToolStatus WHERE ToolID = @toolId", P("@toolId", SqlDbType.Int, toolId));
        }

        public void Delete(WcfToolStatus status)
        {
            NonQuery(mDbConnection, "DELETE FROM ToolStatus WHERE ToolID = @toolId AND StatusID = @statusId",
                P("@toolId", SqlDbType.Int, status.ToolID), P("@statusId", SqlDbType.Int, status.StatusID));
        }
    }

    /// <summary>
    /// Writes the IssuedTools table: who has a tool
    /// </summary>
    public class IssuedToolDb
    {
        private readonly DbConnection mDbConnection;

        public IssuedToolDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public WcfIssuedTool GetById(int toolId)
        {
            return Read(mDbConnection, "SELECT * FROM IssuedTools WHERE ToolID = @toolId", dr => new WcfIssuedTool
            {
                ToolId = Convert.ToInt32(dr["ToolID"]),
                LoggingToolId = Convert.ToInt32(dr["LoggingToolID"]),
                EmployeeId = Convert.ToInt32(dr["EmployeeID"]),
                LocationId = NullableInt(dr["LocationID"]),
                GenericId = NullableInt(dr["GenericID"]),
                WorkOrder = dr["WorkOrder"] as string,
                IssuedTime = DateTime.SpecifyKind(Convert.ToDateTime(dr["IssuedTime"]), DateTimeKind.Utc),
                InTransit = Convert.ToBoolean(dr["InTransit"]),
                Quantity = Convert.ToDecimal(dr["Quantity"]),
                IssueBehavior = (IssueBehavior)Convert.ToInt32(dr["IssueBehavior"]),
            }, P("@toolId", SqlDbType.Int, toolId)).FirstOrDefault();
        }

        public void Add(WcfIssuedTool issuedTool)
        {
            NonQuery(mDbConnection, @"INSERT INTO IssuedTools (ToolID, LoggingToolID, EmployeeID, LocationID, GenericID, WorkOrder, IssuedTime, InTransit, Quantity, IssueBehavior)
                VALUES (@toolId, @loggingToolId, @employeeId, @locationId, @genericId, @workOrder, @issuedTime, @inTransit, @quantity, @issueBehavior)", Parameters(issuedTool));
        }

        public void Update(WcfIssuedTool issuedTool)
        {
            NonQuery(mDbConnection, @"UPDATE IssuedTools SET LoggingToolID = @loggingToolId, EmployeeID = @employeeId, LocationID = @locationId, GenericID = @genericId,
                WorkOrder = @workOrder, IssuedTime = @issuedTime, InTransit = @inTransit, Quantity = @quantity, IssueBehavior = @issueBehavior WHERE ToolID = @toolId", Parameters(issuedTool));
        }

        public void Delete(int toolId)
        {
            NonQuery(mDbConnection, "DELETE FROM IssuedTools WHERE ToolID = @toolId", P("@toolId", SqlDbType.Int, toolId));
        }

        private static DbParameter[] Parameters(WcfIssuedTool i)
        {
            return new[]
            {
                P("@toolId", SqlDbType.Int, i.ToolId), P("@loggingToolId", SqlDbType.Int, i.LoggingToolId), P("@employeeId", SqlDbType.Int, i.EmployeeId),
                P("@locationId", SqlDbType.Int, i.LocationId), P("@genericId", SqlDbType.Int, i.GenericId), P("@workOrder", SqlDbType.NVarChar, i.WorkOrder),
                P("@issuedTime", SqlDbType.DateTime, i.IssuedTime), P("@inTransit", SqlDbType.Bit, i.InTransit), P("@quantity", SqlDbType.Decimal, i.Quantity),
                P("@issueBehavior", SqlDbType.Int, (int)i.IssueBehavior),
            };
        }
    }

    /// <summary>
    /// Writes the Compartments table
    /// </summary>
    public class CompartmentDb
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public CompartmentDb(DbConnection dbConnection, bool useDbIdentity, bool isDevice)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfCompartment compartment)
        {
            var values = Values(compartment);
            if (mUseDbIdentity)
            {
                compartment.ID = InsertIdentity(mDbConnection, "Compartments", "ID", values);
            }
            else
            {
                values.Add(("ID", P("@id", SqlDbType.Int, compartment.ID)));
                Insert(mDbConnection, "Compartments", values);
            }
        }

        public void Update(WcfCompartment compartment)
        {
            DbAccess.Update(mDbConnection, "Compartments", Values(compartment), "ID = @id", P("@id", SqlDbType.Int, compartment.ID));
        }

        public void Delete(int compartmentId)
        {
            NonQuery(mDbConnection, "DELETE FROM Compartments WHERE ID = @id", P("@id", SqlDbType.Int, compartmentId));
        }

        public void DeleteAllForLocation(int locationId)
        {
            NonQuery(mDbConnection, "DELETE FROM Compartments WHERE LocationID = @locationId", P("@locationId", SqlDbType.Int, locationId));
        }

        public void RemoveToolFromCompartment(int toolId)
        {
            NonQuery(mDbConnection, "UPDATE Compartments SET ToolID = NULL WHERE ToolID = @toolId", P("@toolId", SqlDbType.Int, toolId));
        }

        private static List<(string, DbParameter)> Values(WcfCompartment c)
        {
            return new List<(string, DbParameter)>
            {
                ("LocationID", P("@locationId", SqlDbType.Int, c.LocationID)),
                ("CompartmentNumber", P("@compartmentNumber", SqlDbType.Int, c.CompartmentNumber)),
                ("Type", P("@type", SqlDbType.Int, (int)c.Type)),
                ("ToolID", P("@toolId", SqlDbType.Int, c.ToolID)),
            };
        }
    }

    /// <summary>
    /// Writes the ToolsParentChild table: the tools of a kit. ChildId -1 empties the kit of ParentId
    /// </summary>
    public class ToolsParentChildDb
    {
        private readonly DbConnection mDbConnection;

        public ToolsParentChildDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfToolsParentChild item)
        {
            if (item.ChildId == -1)
            {
                NonQuery(mDbConnection, "DELETE FROM ToolsParentChild WHERE ParentId = @parentId", P("@parentId", SqlDbType.Int, item.ParentId));
                return;
            }
            item.TopParentId = NullableInt(Scalar(mDbConnection, "SELECT TopParentId FROM ToolsParentChild WHERE ChildId = @parentId",
                P("@parentId", SqlDbType.Int, item.ParentId))) ?? item.ParentId;
            NonQuery(mDbConnection, "DELETE FROM ToolsParentChild WHERE ChildId = @childId", P("@childId", SqlDbType.Int, item.ChildId));
            NonQuery(mDbConnection, "INSERT INTO ToolsParentChild (ParentId, ChildId, LocationGenericsId, TopParentId) VALUES (@parentId, @childId, @locationGenericsId, @topParentId)",
                P("@parentId", SqlDbType.Int, item.ParentId), P("@childId", SqlDbType.Int, item.ChildId),
                P("@locationGenericsId", SqlDbType.Int, item.LocationGenericsId), P("@topParentId", SqlDbType.Int, item.TopParentId));
        }

        public void Add(List<WcfToolsParentChild> items)
        {
            items.ForEach(Add);
        }
    }

    /// <summary>
    /// Writes the ToolsInProcess table (service)
    /// </summary>
    public class ToolsInProcessDb
    {
        private readonly DbConnection mDbConnection;

        public ToolsInProcessDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void UpdateLocationIdAndClearCompartmentByLocationId(int locationId, int newLocationId)
        {
            NonQuery(mDbConnection, "UPDATE ToolsInProcess SET LocationID = @newLocationId, Compartment = NULL WHERE LocationID = @locationId",
                P("@newLocationId", SqlDbType.Int, newLocationId), P("@locationId", SqlDbType.Int, locationId));
        }

        public void DeleteByToolId(int toolId)
        {
            NonQuery(mDbConnection, "DELETE FROM ToolsInProcess WHERE ToolID = @toolId", P("@toolId", SqlDbType.Int, toolId));
        }

        /// <summary>
        /// The tools in process left in a compartment that no longer takes them go to the device's parent location
        /// </summary>
        public void UpdateForAbandonedOrChangedCompartment(int compartmentNumber, int deviceLocationId, int parentLocationId)
        {
            NonQuery(mDbConnection, "UPDATE ToolsInProcess SET LocationID = @parentId, Compartment = NULL WHERE LocationID = @locationId AND Compartment = @compartment",
                P("@parentId", SqlDbType.Int, parentLocationId), P("@locationId", SqlDbType.Int, deviceLocationId), P("@compartment", SqlDbType.Int, compartmentNumber));
        }

        public void UpdateForAbandonedOrChangedCompartmentEntireDevice(int deviceLocationId, int parentLocationId)
        {
            NonQuery(mDbConnection, "UPDATE ToolsInProcess SET LocationID = @parentId, Compartment = NULL WHERE LocationID = @locationId AND Compartment IS NOT NULL",
                P("@parentId", SqlDbType.Int, parentLocationId), P("@locationId", SqlDbType.Int, deviceLocationId));
        }
    }

    /// <summary>
    /// Writes the ToolProcessHistory table (service)
    /// </summary>
    public class ToolProcessHistoryDb
    {
        private readonly DbConnection mDbConnection;

        public ToolProcessHistoryDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void UpdateCompletionTimeByToolIdForActiveProcesses(int toolId, DateTime completionTime)
        {
            NonQuery(mDbConnection, "UPDATE ToolProcessHistory SET CompletionTime = @completionTime WHERE ToolID = @toolId AND CompletionTime IS NULL",
                P("@completionTime", SqlDbType.DateTime, completionTime), P("@toolId", SqlDbType.Int, toolId));
        }
    }
}
