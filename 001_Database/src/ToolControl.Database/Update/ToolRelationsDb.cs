/*
 * Maps tool-related Wcf objects onto their tables with parameterized SQL through the static
 * DbAccess helpers, one class per table, each running its statements on the connection it was
 * given. The bulk Add overloads add items one by one in list order. Several classes delete rows
 * that belong to deactivated tools, and the master-level ones fan a change out to every tool:
 * ToolMaintenanceDb reaches each active tool of a master tool through ToolsDb. MasterMaintenanceDb
 * and CompartmentDb write the id chosen by InsertWithId back into the object, and
 * ToolsParentChildDb keeps a TopParentId on each kit row that names the top of its parent chain.
 */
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
    public class ToolMaintenanceDb : IDbUpdaterBulk<WcfToolMaintenance>
    {
        /// <summary>
        /// Only stored; this class never opens or disposes the connection, so the caller owns its
        /// lifetime.
        /// </summary>
        private readonly DbConnection mDbConnection;

        public ToolMaintenanceDb(DbConnection dbConnection, bool isServiceDb = false)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfToolMaintenance maintenance)
        {
            // Parameters supplies all eight values, including the two key columns.
            NonQuery(mDbConnection, @"INSERT INTO ToolMaintenance (ToolID, MasterMaintenanceID, DateLastMaintenance, Cycles, Uses, Issues, DueDate, WarningDate)
                VALUES (@toolId, @masterMaintenanceId, @dateLastMaintenance, @cycles, @uses, @issues, @dueDate, @warningDate)", Parameters(maintenance));
        }

        public void Add(List<WcfToolMaintenance> items)
        {
            // Inserted one at a time in list order; an empty list writes nothing.
            items.ForEach(Add);
        }

        public void DeleteAllAssignedToDeactivatedTools()
        {
            // Removes every maintenance row of any tool flagged Deactivated = 1, whatever its
            // master maintenance.
            NonQuery(mDbConnection, "DELETE FROM ToolMaintenance WHERE ToolID IN (SELECT ID FROM Tools WHERE Deactivated = 1)");
        }

        public void Update(WcfToolMaintenance maintenance)
        {
            // A row is identified by the pair of ToolID and MasterMaintenanceID; those two are
            // matched, never changed, and every other column is overwritten from the object.
            NonQuery(mDbConnection, @"UPDATE ToolMaintenance SET DateLastMaintenance = @dateLastMaintenance, Cycles = @cycles, Uses = @uses, Issues = @issues,
                DueDate = @dueDate, WarningDate = @warningDate WHERE ToolID = @toolId AND MasterMaintenanceID = @masterMaintenanceId", Parameters(maintenance));
        }

        public void DeleteAllForToolId(int toolId)
        {
            NonQuery(mDbConnection, "DELETE FROM ToolMaintenance WHERE ToolID = @toolId", P("@toolId", SqlDbType.Int, toolId));
        }

        public void Delete(WcfToolMaintenance maintenance)
        {
            // Matches the same key pair as Update, so at most the one tool's copy of this master
            // maintenance goes.
            NonQuery(mDbConnection, "DELETE FROM ToolMaintenance WHERE ToolID = @toolId AND MasterMaintenanceID = @masterMaintenanceId",
                P("@toolId", SqlDbType.Int, maintenance.ToolId), P("@masterMaintenanceId", SqlDbType.Int, maintenance.MasterMaintenanceId));
        }

        /// <summary>
        /// Removes a master maintenance from every tool that has it
        /// </summary>
        public void DeleteForToolInstances(int masterMaintenanceId)
        {
            NonQuery(mDbConnection, "DELETE FROM ToolMaintenance WHERE MasterMaintenanceID = @id", P("@id", SqlDbType.Int, masterMaintenanceId));
        }

        /// <summary>
        /// Gives every active tool of the master tool the maintenance (the tool id of the template is replaced)
        /// </summary>
        public void AddForAllMasterToolInstances(WcfToolMaintenance template, int masterToolId)
        {
            // The ToolsDb is built only to read ids, so its identity flag does not matter; ids
            // come in ascending order and only for tools with Deactivated = 0.
            foreach (var toolId in new ToolsDb(mDbConnection, false).GetActiveIdForMasterToolId(masterToolId))
            {
                // The caller's template is changed in place: after the loop its ToolId is the last
                // active tool's id, and with no active tools nothing is inserted and ToolId stays
                // as it was.
                template.ToolId = toolId;
                Add(template);
            }
        }

        /// <summary>
        /// Moves the warning date of every tool's copy of a master maintenance to the given days before its due date
        /// </summary>
        public void UpdateWarningDateForAllMasterMaintInstances(int? warningDays, int masterMaintenanceId)
        {
            // All rows are read into a list before any update runs; a NULL DueDate becomes null.
            var rows = Read(mDbConnection, "SELECT ToolID, DueDate FROM ToolMaintenance WHERE MasterMaintenanceID = @id",
                dr => (ToolId: Convert.ToInt32(dr[0]), DueDate: dr[1] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr[1])), P("@id", SqlDbType.Int, masterMaintenanceId));
            foreach (var row in rows)
            {
                // Example: a due date 10 days ahead with warningDays 3 gives a warning date 7 days
                // ahead. A null warningDays or a null due date stores a null warning date.
                NonQuery(mDbConnection, "UPDATE ToolMaintenance SET WarningDate = @warningDate WHERE ToolID = @toolId AND MasterMaintenanceID = @id",
                    P("@warningDate", SqlDbType.DateTime, warningDays.HasValue ? row.DueDate?.AddDays(-warningDays.Value) : null),
                    P("@toolId", SqlDbType.Int, row.ToolId), P("@id", SqlDbType.Int, masterMaintenanceId));
            }
        }

        /// <summary>
        /// Shared by Add and Update, so every parameter name here must appear in both statements.
        /// </summary>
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
    public class MasterMaintenanceDb : IDbUpdaterBulk<WcfMasterMaintenance>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Passed to InsertWithId; it comes from the isServiceDb argument of the constructor.
        /// </summary>
        private readonly bool mUseDbIdentity;

        public MasterMaintenanceDb(DbConnection dbConnection, bool isServiceDb = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = isServiceDb;
        }

        public void Add(WcfMasterMaintenance maintenance)
        {
            var values = Values(maintenance);
            // The id InsertWithId returns is written back, so the caller's object carries the
            // stored row's id.
            maintenance.Id = InsertWithId(mDbConnection, mUseDbIdentity, "MasterMaintenance", values, maintenance.Id);
        }

        public void Add(List<WcfMasterMaintenance> items)
        {
            items.ForEach(Add);
        }

        public void Update(WcfMasterMaintenance maintenance)
        {
            // Every column from Values is overwritten; the ID itself is only matched.
            DbAccess.Update(mDbConnection, "MasterMaintenance", Values(maintenance), "ID = @id", P("@id", SqlDbType.Int, maintenance.Id));
        }

        public void Delete(WcfMasterMaintenance maintenance)
        {
            NonQuery(mDbConnection, "DELETE FROM MasterMaintenance WHERE ID = @id", P("@id", SqlDbType.Int, maintenance.Id));
        }

        /// <summary>
        /// ID is left out on purpose: InsertWithId gets it separately and Update matches on it.
        /// </summary>
        private static List<(string, DbParameter)> Values(WcfMasterMaintenance m)
        {
            return new List<(string, DbParameter)>
            {
                ("MasterToolID", P("@masterToolId", SqlDbType.Int, m.MasterToolId)), ("MaintenanceTypeID", P("@maintenanceTypeId", SqlDbType.Int, m.MaintenanceTypeId)),
                ("OverdueDays", P("@overdueDays", SqlDbType.Int, m.OverdueDays)), ("OverdueMaintCycles", P("@overdueMaintCycles", SqlDbType.Int, m.OverdueMaintCycles)),
                ("OverdueUses", P("@overdueUses", SqlDbType.Int, m.OverdueUses)), ("OverdueIssues", P("@overdueIssues", SqlDbType.Int, m.OverdueIssues)),
                ("WarningDays", P("@warningDays", SqlDbType.Int, m.WarningDays)), ("WarningMaintCycles", P("@warningMaintCycles", SqlDbType.Int, m.WarningMaintCycles)),
                ("WarningUses", P("@warningUses", SqlDbType.Int, m.WarningUses)), ("WarningIssues", P("@warningIssues", SqlDbType.Int, m.WarningIssues)),
                ("InitialOverdueDays", P("@initialOverdueDays", SqlDbType.Int, m.InitialOverdueDays)),
            };
        }

        public List<WcfMasterMaintenance> GetListForMasterToolId(int masterToolId)
        {
            // The inner join leaves out any master maintenance whose type has no MaintenanceTypes
            // row. Each row first gets a CustomText holding only its id, and once all rows are
            // read that stub is swapped for the full record from WcfCustomTextGetter, one lookup
            // per row.
            return Read(mDbConnection, "SELECT mm.*, mt.CustomTextID FROM MasterMaintenance mm INNER JOIN MaintenanceTypes mt ON mt.ID = mm.MaintenanceTypeID WHERE mm.MasterToolID = @masterToolId ORDER BY mm.ID", dr => new WcfMasterMaintenance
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
                CustomText = new WcfCustomText { Id = Convert.ToInt32(dr["CustomTextID"]) },
            }, P("@masterToolId", SqlDbType.Int, masterToolId))
                .Select(m => { m.CustomText = new Getters.WcfCustomTextGetter(mDbConnection).GetByPrimaryKey(m.CustomText.Id); return m; }).ToList();
        }
    }

    /// <summary>
    /// Writes the ToolStatus table
    /// </summary>
    public class ToolStatusDb : IDbUpdaterBulk<WcfToolStatus>
    {
        private readonly DbConnection mDbConnection;

        public ToolStatusDb(DbConnection dbConnection)
        {
            // Only stored; the statements run on this connection as given.
            mDbConnection = dbConnection;
        }

        public void Add(WcfToolStatus status)
        {
            // One row per tool and status, stamped with the employee and the time applied.
            NonQuery(mDbConnection, "INSERT INTO ToolStatus (ToolID, StatusID, Info, EmployeeID, DateApplied) VALUES (@toolId, @statusId, @info, @employeeId, @dateApplied)",
                P("@toolId", SqlDbType.Int, status.ToolID), P("@statusId", SqlDbType.Int, status.StatusID), P("@info", SqlDbType.Int, status.Info),
                P("@employeeId", SqlDbType.Int, status.EmployeeID), P("@dateApplied", SqlDbType.DateTime, status.DateApplied));
        }

        public void Add(List<WcfToolStatus> items)
        {
            items.ForEach(Add);
        }

        public void DeleteAllAssignedToDeactivatedTools()
        {
            // Drops the status rows of every tool flagged Deactivated = 1.
            NonQuery(mDbConnection, "DELETE FROM ToolStatus WHERE ToolID IN (SELECT ID FROM Tools WHERE Deactivated = 1)");
        }

        public void DeleteAllForToolId(int toolId)
        {
            NonQuery(mDbConnection, "DELETE FROM ToolStatus WHERE ToolID = @toolId", P("@toolId", SqlDbType.Int, toolId));
        }

        public void Delete(WcfToolStatus status)
        {
            // Matches the tool and status pair, so every row of that pair goes, whatever its info
            // or time.
            NonQuery(mDbConnection, "DELETE FROM ToolStatus WHERE ToolID = @toolId AND StatusID = @statusId",
                P("@toolId", SqlDbType.Int, status.ToolID), P("@statusId", SqlDbType.Int, status.StatusID));
        }
    }

    /// <summary>
    /// Writes the IssuedTools table: who has a tool
    /// </summary>
    public class IssuedToolDb : IDbUpdaterBulk<WcfIssuedTool>
    {
        private readonly DbConnection mDbConnection;

        public IssuedToolDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public WcfIssuedTool GetById(int toolId)
        {
            // The tool id is the key of IssuedTools; null when the tool is not issued.
            return Read(mDbConnection, "SELECT * FROM IssuedTools WHERE ToolID = @toolId", ReadIssuedTool, P("@toolId", SqlDbType.Int, toolId)).FirstOrDefault();
        }

        /// <summary>
        /// Every tool issued to the employee
        /// </summary>
        public List<WcfIssuedTool> GetListOfAllIssuedToEmployee(int employeeId)
        {
            // Empty list when nothing is issued to the employee.
            return Read(mDbConnection, "SELECT * FROM IssuedTools WHERE EmployeeID = @employeeId", ReadIssuedTool, P("@employeeId", SqlDbType.Int, employeeId));
        }

        /// <summary>
        /// The device's tagged tools sorted by tag, and whether each is issued
        /// </summary>
        public List<(int ToolId, string Tag, bool Issued)> GetTaggedToolStatesOfDevice(int deviceLocationId)
        {
            // Only tools that have a Tags row and belong to the device are listed; the left join
            // marks each 1 when an IssuedTools row exists and 0 otherwise. Sorting by tag happens
            // in memory after reading, Item2 being the tag.
            return Read(mDbConnection, @"SELECT tg.ToolID, tg.Tag, CASE WHEN it.ToolID IS NULL THEN 0 ELSE 1 END AS Issued FROM Tags tg
                INNER JOIN Tools t ON t.ID = tg.ToolID LEFT JOIN IssuedTools it ON it.ToolID = tg.ToolID WHERE t.DeviceLocationID = @device",
                dr => (Convert.ToInt32(dr["ToolID"]), (string)dr["Tag"], Convert.ToInt32(dr["Issued"]) == 1), P("@device", SqlDbType.Int, deviceLocationId))
                .OrderBy(t => t.Item2).ToList();
        }

        private static WcfIssuedTool ReadIssuedTool(DbDataReader dr)
        {
            // IssuedTime is marked as UTC without shifting its value, WorkOrder becomes null for a
            // NULL column, and IssueBehavior is cast from its stored int.
            return new WcfIssuedTool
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
            };
        }

        /// <summary>
        /// How many of the device's tools are out: issued to an employee or managed out to a location
        /// </summary>
        public int GetCountOfIssuedAndManagedOutFromDevice(int deviceLocationId)
        {
            // Counts IssuedTools rows of tools whose DeviceLocationID is the device; a tool not
            // issued adds nothing.
            return Convert.ToInt32(Scalar(mDbConnection, "SELECT COUNT(*) FROM IssuedTools it INNER JOIN Tools t ON t.ID = it.ToolID WHERE t.DeviceLocationID = @device",
                P("@device", SqlDbType.Int, deviceLocationId)));
        }

        public void Add(WcfIssuedTool issuedTool)
        {
            NonQuery(mDbConnection, @"INSERT INTO IssuedTools (ToolID, LoggingToolID, EmployeeID, LocationID, GenericID, WorkOrder, IssuedTime, InTransit, Quantity, IssueBehavior)
                VALUES (@toolId, @loggingToolId, @employeeId, @locationId, @genericId, @workOrder, @issuedTime, @inTransit, @quantity, @issueBehavior)", Parameters(issuedTool));
        }

        public void Add(List<WcfIssuedTool> items)
        {
            items.ForEach(Add);
        }

        public void DeleteAllAssignedToDeactivatedTools()
        {
            // Drops the issue rows of every tool flagged Deactivated = 1.
            NonQuery(mDbConnection, "DELETE FROM IssuedTools WHERE ToolID IN (SELECT ID FROM Tools WHERE Deactivated = 1)");
        }

        public void Update(WcfIssuedTool issuedTool)
        {
            // Matched on ToolID alone; every other column is overwritten from the object.
            NonQuery(mDbConnection, @"UPDATE IssuedTools SET LoggingToolID = @loggingToolId, EmployeeID = @employeeId, LocationID = @locationId, GenericID = @genericId,
                WorkOrder = @workOrder, IssuedTime = @issuedTime, InTransit = @inTransit, Quantity = @quantity, IssueBehavior = @issueBehavior WHERE ToolID = @toolId", Parameters(issuedTool));
        }

        public void Delete(int toolId)
        {
            // Removes the issue of the tool; no row matching is not an error.
            NonQuery(mDbConnection, "DELETE FROM IssuedTools WHERE ToolID = @toolId", P("@toolId", SqlDbType.Int, toolId));
        }

        private static DbParameter[] Parameters(WcfIssuedTool i)
        {
            // Shared by Add and Update; IssueBehavior goes out as its int value, matching how
            // ReadIssuedTool reads it.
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
    public class CompartmentDb : IDbUpdaterBulk<WcfCompartment>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public CompartmentDb(DbConnection dbConnection, bool useDbIdentity = false, bool isDevice = true)
        {
            mDbConnection = dbConnection;
            // Passed to InsertWithId to choose how the new compartment's id is set.
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfCompartment compartment)
        {
            var values = Values(compartment);
            // The id from InsertWithId is written back into the compartment.
            compartment.ID = InsertWithId(mDbConnection, mUseDbIdentity, "Compartments", values, compartment.ID);
        }

        public void Add(List<WcfCompartment> items)
        {
            items.ForEach(Add);
        }

        public void Update(WcfCompartment compartment)
        {
            // All four columns from Values are overwritten; the ID is only matched.
            DbAccess.Update(mDbConnection, "Compartments", Values(compartment), "ID = @id", P("@id", SqlDbType.Int, compartment.ID));
        }

        public void Delete(int compartmentId)
        {
            NonQuery(mDbConnection, "DELETE FROM Compartments WHERE ID = @id", P("@id", SqlDbType.Int, compartmentId));
        }

        public void DeleteAllForLocation(int locationId)
        {
            // Removes every compartment of the location in one statement.
            NonQuery(mDbConnection, "DELETE FROM Compartments WHERE LocationID = @locationId", P("@locationId", SqlDbType.Int, locationId));
        }

        /// <summary>
        /// Compartments with the service's ids take ids of the device's own range, so that the service gives them new ones
        /// </summary>
        public void RemapAllToLocalIdRange()
        {
            // Every id at or above TableCreation.LOCAL_RESERVED_ID_LIMIT is read into a list,
            // lowest first, before any row is changed.
            var serviceIds = Read(mDbConnection, $"SELECT ID FROM Compartments WHERE ID >= {TableCreation.LOCAL_RESERVED_ID_LIMIT} ORDER BY ID", dr => Convert.ToInt32(dr[0]));
            foreach (var id in serviceIds)
            {
                // A new getter is asked for the next local id once per compartment, after the
                // previous remap has been written.
                RemapId(id, new Getters.WcfCompartmentGetter(mDbConnection).GetNextAvailableLocalId());
            }
        }

        public void RemapId(int compartmentId, int newCompartmentId)
        {
            // Only the ID of the one Compartments row changes; its other columns stay.
            NonQuery(mDbConnection, "UPDATE Compartments SET ID = @newId WHERE ID = @id", P("@newId", SqlDbType.Int, newCompartmentId), P("@id", SqlDbType.Int, compartmentId));
        }

        public void RemoveToolFromCompartment(int toolId)
        {
            // Every compartment holding the tool is emptied; the compartments themselves remain.
            NonQuery(mDbConnection, "UPDATE Compartments SET ToolID = NULL WHERE ToolID = @toolId", P("@toolId", SqlDbType.Int, toolId));
        }

        private static List<(string, DbParameter)> Values(WcfCompartment c)
        {
            // Type is written as the int value of its enum.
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
    public class ToolsParentChildDb : IDbUpdaterBulk<WcfToolsParentChild>
    {
        private readonly DbConnection mDbConnection;

        public ToolsParentChildDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfToolsParentChild item)
        {
            // The -1 child id is a command: it deletes every row under the parent and inserts
            // nothing.
            if (item.ChildId == -1)
            {
                NonQuery(mDbConnection, "DELETE FROM ToolsParentChild WHERE ParentId = @parentId", P("@parentId", SqlDbType.Int, item.ParentId));
                return;
            }
            // The new row's top is the top already stored for the parent when the parent is itself
            // a child, else the parent. Example: with A over B stored, adding B over C finds A, so
            // C's top is A; if B had no row, C's top would be B.
            item.TopParentId = NullableInt(Scalar(mDbConnection, "SELECT TopParentId FROM ToolsParentChild WHERE ChildId = @parentId",
                P("@parentId", SqlDbType.Int, item.ParentId))) ?? item.ParentId;
            // Any earlier row of this child is removed first, so a child has one parent and a
            // re-add moves it.
            NonQuery(mDbConnection, "DELETE FROM ToolsParentChild WHERE ChildId = @childId", P("@childId", SqlDbType.Int, item.ChildId));
            NonQuery(mDbConnection, "INSERT INTO ToolsParentChild (ParentId, ChildId, LocationGenericsId, TopParentId) VALUES (@parentId, @childId, @locationGenericsId, @topParentId)",
                P("@parentId", SqlDbType.Int, item.ParentId), P("@childId", SqlDbType.Int, item.ChildId),
                P("@locationGenericsId", SqlDbType.Int, item.LocationGenericsId), P("@topParentId", SqlDbType.Int, item.TopParentId));
        }

        public void Add(List<WcfToolsParentChild> items)
        {
            items.ForEach(Add);
        }

        public void DeleteAllWithParentsAssignedToDeactivatedTools()
        {
            // Only the rows whose parent is deactivated go; rows where a deactivated tool is the
            // child stay.
            NonQuery(mDbConnection, "DELETE FROM ToolsParentChild WHERE ParentId IN (SELECT ID FROM Tools WHERE Deactivated = 1)");
        }

        /// <summary>
        /// Sets each kit tool's TopParentId to the top of its chain of parents
        /// </summary>
        public void RefreshAllTopParentIds()
        {
            // Every top starts as the direct parent, then each pass raises a top that is itself a
            // child to that child's parent, until a pass changes no row.
            NonQuery(mDbConnection, "UPDATE ToolsParentChild SET TopParentId = ParentId");
            // Example: rows A over B and B over C start with tops A and B; the first pass finds
            // top B is a child and sets C's top to A, and the second pass changes nothing, so the
            // loop ends.
            while (NonQuery(mDbConnection, @"UPDATE ToolsParentChild SET TopParentId = (SELECT p.ParentId FROM ToolsParentChild p WHERE p.ChildId = ToolsParentChild.TopParentId)
                WHERE TopParentId IN (SELECT ChildId FROM ToolsParentChild)") > 0)
            {
            }
        }

        public void Delete(WcfToolsParentChild item)
        {
            // Only the child's own row goes; rows where it is the parent stay.
            NonQuery(mDbConnection, "DELETE FROM ToolsParentChild WHERE ChildId = @childId", P("@childId", SqlDbType.Int, item.ChildId));
        }

        public List<int> GetChildIdListForParentId(int parentId)
        {
            // Direct children only, in ascending id order.
            return Read(mDbConnection, "SELECT ChildId FROM ToolsParentChild WHERE ParentId = @parentId ORDER BY ChildId",
                dr => Convert.ToInt32(dr[0]), P("@parentId", SqlDbType.Int, parentId));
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
            // Every tool in process at the location moves to the new location and loses its
            // compartment.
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
            // Only tools at the device in that one compartment move; they lose their compartment
            // number.
            NonQuery(mDbConnection, "UPDATE ToolsInProcess SET LocationID = @parentId, Compartment = NULL WHERE LocationID = @locationId AND Compartment = @compartment",
                P("@parentId", SqlDbType.Int, parentLocationId), P("@locationId", SqlDbType.Int, deviceLocationId), P("@compartment", SqlDbType.Int, compartmentNumber));
        }

        public void UpdateForAbandonedOrChangedCompartmentEntireDevice(int deviceLocationId, int parentLocationId)
        {
            // Every tool at the device that sits in any compartment moves to the parent location;
            // those with no compartment stay.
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
            // Only rows with no completion time, that is processes still open, are stamped;
            // finished ones keep their time.
            NonQuery(mDbConnection, "UPDATE ToolProcessHistory SET CompletionTime = @completionTime WHERE ToolID = @toolId AND CompletionTime IS NULL",
                P("@completionTime", SqlDbType.DateTime, completionTime), P("@toolId", SqlDbType.Int, toolId));
        }
    }
}
