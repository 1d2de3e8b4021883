/*
 * Reads tools through the nested ToolQuery and expands each one into a display object in Build,
 * which looks up related records on the same connection. The public filters are SQL WHERE
 * fragments in which {0} stands for the tool table's alias. Filter fills in that alias and, unless
 * told otherwise, adds a condition that leaves out deactivated tools. Status types are read once
 * per getter and shared by every Build call. Each tool built runs its own set of lookups, so the
 * cost of a list grows with its length.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads tools with what a tool list shows of them: master tool, home location and its path, statuses, issue,
    /// issue unit, maintenances, kit parent, pocket and compartment
    /// </summary>
    public class WcfToolDisplayGetter
    {
        private readonly DbConnection mDbConnection;
        private readonly IUserDefinedFieldCacheProvider mUserDefinedFieldCache;
        private readonly List<WcfStatusType> mStatusTypes;
        private readonly ToolQuery mToolQuery;

        public WcfToolDisplayGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider userDefinedFieldCache, List<WcfStatusType> statusTypes = null)
        {
            mDbConnection = dbConnection;
            mUserDefinedFieldCache = userDefinedFieldCache;
            // Status types are read here only when the caller supplies none, so callers building
            // several getters can pass one list. Build matches each tool status against this list,
            // and a status whose type is missing gets a null StatusType.
            mStatusTypes = statusTypes ?? new WcfStatusTypeGetter(dbConnection).GetAll();
            mToolQuery = new ToolQuery(dbConnection);
        }

        public WcfToolDisplay GetByPrimaryKey(int toolId)
        {
            var tool = mToolQuery.GetByPrimaryKey(toolId);
            // Null when no tool has this id; otherwise the tool is expanded by Build.
            return tool == null ? null : Build(tool);
        }

        public List<WcfToolDisplay> FilterByPrimaryKeys(IEnumerable<int> toolIds)
        {
            // Ids without a tool are dropped, so the result can be shorter than the input. It
            // follows input order, and a repeated id gives a repeated entry.
            return toolIds.Select(GetByPrimaryKey).Where(t => t != null).ToList();
        }

        public List<WcfToolDisplay> GetAll()
        {
            return mToolQuery.GetAll().Select(Build).ToList();
        }

        public List<WcfToolDisplay> GetAll(int offset, int limit, out int count)
        {
            // The tool query sets count; only the returned page is expanded.
            return mToolQuery.GetAll(offset, limit, out count).Select(Build).ToList();
        }

        public WcfToolDisplay GetByToolIdAndLocationId(int toolId, int locationId, bool includeDeactivated = false)
        {
            // Null when the tool's home location is neither the location nor under it, or when the
            // tool is deactivated and includeDeactivated is false.
            return Filter(includeDeactivated, "{0}.ID = @toolId AND " + AtLocation, Parameter("@toolId", toolId), Parameter("@locationId", locationId)).FirstOrDefault();
        }

        public List<WcfToolDisplay> FilterByMasterToolIdAndLocationId(int masterToolId, int locationId, bool includeDeactivated = false)
        {
            return Filter(includeDeactivated, "{0}.MasterToolID = @masterToolId AND " + AtLocation, Parameter("@masterToolId", masterToolId), Parameter("@locationId", locationId));
        }

        public List<WcfToolDisplay> FilterByDrawerNumber(int drawerNumber)
        {
            // Deactivated tools are always left out. A tool with a null PocketID never matches,
            // because NULL IN (...) is not true in SQL.
            return Filter(false, "{0}.PocketID IN (SELECT ID FROM Pockets WHERE Drawer = @drawer)", Parameter("@drawer", drawerNumber));
        }

        public List<WcfToolDisplay> FilterByLocationId(int locationId, bool includeDeactivated = false)
        {
            return Filter(includeDeactivated, AtLocation, Parameter("@locationId", locationId));
        }

        public List<WcfToolDisplay> FilterByIssuedToEmployee(int employeeId)
        {
            // Deactivated tools are included, so an issued tool is listed even after it was
            // deactivated.
            return Filter(true, IssuedToEmployee, Parameter("@employeeId", employeeId));
        }

        public List<WcfToolDisplay> FilterByIssuedToEmployeeAndLocationId(int employeeId, int locationId)
        {
            return Filter(true, IssuedToEmployee + " AND " + AtLocation, Parameter("@employeeId", employeeId), Parameter("@locationId", locationId));
        }

        public List<WcfToolDisplay> FilterByActiveNotAssignedToCompartment()
        {
            // The IS NOT NULL condition matters: with NOT IN, a single NULL ToolID in the subquery
            // would make the test unknown for every tool, and nothing would be returned.
            return Filter(false, "{0}.ID NOT IN (SELECT ToolID FROM Compartments WHERE ToolID IS NOT NULL)");
        }

        //  The tool's home location is the location or under it
        private const string AtLocation = "{0}.HomeLocationID IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @locationId)";

        /// <summary>
        /// Tools that have a row in IssuedTools for the employee.
        /// </summary>
        private const string IssuedToEmployee = "{0}.ID IN (SELECT ToolID FROM IssuedTools WHERE EmployeeID = @employeeId)";

        private static DbParameter Parameter(string name, int value)
        {
            return DalFactory.GetDbParameter(name, SqlDbType.Int, value);
        }

        private List<WcfToolDisplay> Filter(bool includeDeactivated, string filter, params DbParameter[] parameters)
        {
            // Every {0} becomes the alias; for example, alias "t" turns AtLocation into
            // "t.HomeLocationID IN (...)". The fragments hold no other braces, which string.Format
            // would read as placeholders.
            var filters = new List<string> { string.Format(filter, mToolQuery.Alias) };
            if (!includeDeactivated)
            {
                // Added as its own entry in the filter list, next to the caller's fragment.
                filters.Add(mToolQuery.Alias + ".Deactivated = 0");
            }

            return mToolQuery.Filter(filters, parameters.ToList()).Select(Build).ToList();
        }

        private WcfToolDisplay Build(WcfTool tool)
        {
            // The getters are made once per Build and reused for every lookup within it;
            // masterToolGetter serves both the tool's master tool and the kit parent's.
            var masterToolGetter = new WcfMasterToolGetter(mDbConnection, mUserDefinedFieldCache);
            var locationGetter = new WcfLocationGetter(mDbConnection);
            var employeeGetter = new WcfEmployeeGetter(mDbConnection);
            var masterTool = masterToolGetter.GetByPrimaryKey(tool.MasterToolID);
            var deviceLocation = locationGetter.GetByPrimaryKey(tool.DeviceLocationID);
            var issuedTool = new WcfIssuedToolGetter(mDbConnection).GetByPrimaryKey(tool.ID);
            var masterMaintenanceGetter = new WcfMasterMaintenanceGetter(mDbConnection);
            // The kit parent is read as a tool only so that its master tool's part number can
            // become KitParentDescription.
            var kitParent = tool.ParentToolID.HasValue ? mToolQuery.GetByPrimaryKey(tool.ParentToolID.Value) : null;
            // SupportedStatusesType is NotSet when the device location is not found. IssueUnit is
            // null when there is no master tool or it has no issue unit. A status, issued tool or
            // pocket without an employee, location, generic or pocket id leaves that part null.
            return new WcfToolDisplay
            {
                Tool = tool,
                MasterTool = masterTool,
                HomeLocation = locationGetter.GetByPrimaryKey(tool.HomeLocationID),
                HomeLocationPath = new LocationTreeDb(mDbConnection).GetLocationPath(tool.HomeLocationID, tool.DeviceLocationID),
                Status = new WcfToolStatusGetter(mDbConnection).FilterByToolId(tool.ID).Select(s => new WcfToolStatusDisplay
                {
                    ToolStatus = s,
                    StatusType = mStatusTypes.FirstOrDefault(st => st.Id == s.StatusID),
                    Employee = s.EmployeeID.HasValue ? employeeGetter.GetByPrimaryKey(s.EmployeeID.Value) : null,
                }).ToList(),
                SupportedStatusesType = deviceLocation?.LocationType.GetStatusTypeSupportedDevices(false) ?? StatusTypeSupportedDevices.NotSet,
                IssuedTool = issuedTool == null ? null : new WcfIssuedToolDisplay
                {
                    IssuedTool = issuedTool,
                    Employee = employeeGetter.GetByPrimaryKey(issuedTool.EmployeeId),
                    Location = issuedTool.LocationId.HasValue ? locationGetter.GetByPrimaryKey(issuedTool.LocationId.Value) : null,
                    LocationGeneric = issuedTool.GenericId.HasValue ? GetLocationGeneric(issuedTool.GenericId.Value) : null,
                },
                IssueUnit = masterTool?.IssueUnit == null ? null : new WcfUnitGetter(mDbConnection).GetByPrimaryKey(masterTool.IssueUnit.Value),
                Maintenance = new WcfToolMaintenanceGetter(mDbConnection).FilterByToolId(tool.ID).Select(m => new WcfToolMaintenanceDisplay
                {
                    ToolMaintenance = m,
                    MasterMaintenance = masterMaintenanceGetter.GetByPrimaryKey(m.MasterMaintenanceId),
                }).ToList(),
                KitParentDescription = kitParent == null ? null : masterToolGetter.GetByPrimaryKey(kitParent.MasterToolID)?.PartNumber,
                Pocket = tool.PocketID.HasValue ? new WcfPocketGetter(mDbConnection).GetByPrimaryKey(tool.PocketID.Value) : null,
                Compartment = new WcfCompartmentGetter(mDbConnection).GetByToolId(tool.ID),
            };
        }

        private WcfLocationGeneric GetLocationGeneric(int genericId)
        {
            // Null when no generic has the id. The columns are read by position, so the order of
            // the SELECT list must stay ID, Name, Types.
            using (var command = DalFactory.GetDbCommand("SELECT ID, Name, Types FROM LocationGenerics WHERE ID = @id", mDbConnection))
            {
                command.Parameters.Add(Parameter("@id", genericId));
                using (var reader = command.ExecuteReader())
                {
                    return reader.Read()
                        ? new WcfLocationGeneric(Convert.ToInt32(reader[0]), (string)reader[1], (LocationGenericTypes)Convert.ToInt32(reader[2]))
                        : null;
                }
            }
        }

        //  The Tools query of WcfToolGetter with the filters of this getter
        private class ToolQuery : WcfToolGetter
        {
            /// <summary>
            /// Gives this getter access to the base tool query with its own filter fragments.
            /// </summary>
            public ToolQuery(DbConnection dbConnection)
                : base(dbConnection)
            {
            }

            /// <summary>
            /// Hands the fragments and parameters to the base query builder and reader.
            /// </summary>
            public List<WcfTool> Filter(List<string> filters, List<DbParameter> parameters)
            {
                return Get(GetDbQuery(filters), parameters);
            }
        }
    }
}
