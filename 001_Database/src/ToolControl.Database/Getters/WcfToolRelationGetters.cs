/*
 * Reads the tables that link tools and master tools to maintenance, kits, issues and service into
 * WCF objects, one getter per table. Tables without a single ID column declare PrimaryKey as the
 * aliased names of their key columns. Those keyed by one other int column also override
 * GetPrimaryKeyFilters, so a key lookup matches that column. Each getter checks one key column for
 * NULL before it builds an object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the ToolMaintenance table: the maintenance state of each tool per master maintenance
    /// </summary>
    public class WcfToolMaintenanceGetter : AbstractGetter<WcfToolMaintenance>
    {
        public WcfToolMaintenanceGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "ToolMaintenance";

        protected override string LocalAlias => "tm";

        /// <summary>
        /// There is one row per pair of tool and master maintenance, so the key is both columns,
        /// e.g. tm_ToolID, tm_MasterMaintenanceID.
        /// </summary>
        internal override string PrimaryKey => Alias + "_ToolID, " + Alias + "_MasterMaintenanceID";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ToolID", "MasterMaintenanceID", "DateLastMaintenance", "Cycles", "Uses", "Issues", "DueDate", "WarningDate"
        };

        public List<WcfToolMaintenance> FilterByToolId(int toolId)
        {
            // Returns every maintenance row of one tool, one for each master maintenance that has
            // a row for it.
            return Get(GetDbQuery(Alias + ".ToolID = @toolId"), new List<DbParameter> { DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId) });
        }

        /// <summary>
        /// The maintenance state of every tool for the maintenances of one maintenance type
        /// </summary>
        public List<WcfToolMaintenance> FilterByMaintenanceType(int maintenanceTypeId)
        {
            // The subquery picks the master maintenance ids of the given type, so the result
            // covers all tools. For example, type 4 returns each tool's rows whose
            // MasterMaintenanceID belongs to a MasterMaintenance row of type 4.
            return Get(GetDbQuery(Alias + ".MasterMaintenanceID IN (SELECT ID FROM MasterMaintenance WHERE MaintenanceTypeID = @typeId)"),
                new List<DbParameter> { DalFactory.GetDbParameter("@typeId", SqlDbType.Int, maintenanceTypeId) });
        }

        public override WcfToolMaintenance ExtractFromDataReader(DbDataReader dr)
        {
            // The check is on ToolID because this table has no ID column; a NULL there gives null.
            int? toolId = ReadNullableInt(dr, "ToolID");
            if (!toolId.HasValue)
            {
                return null;
            }
            // Apart from the two key ids, every counter and date may be NULL and stays null in the
            // object.
            return new WcfToolMaintenance
            {
                ToolId = toolId.Value,
                MasterMaintenanceId = ReadInt(dr, "MasterMaintenanceID"),
                DateLastMaintenance = ReadNullableDateTime(dr, "DateLastMaintenance"),
                Cycles = ReadNullableInt(dr, "Cycles"),
                Uses = ReadNullableInt(dr, "Uses"),
                Issues = ReadNullableInt(dr, "Issues"),
                DueDate = ReadNullableDateTime(dr, "DueDate"),
                WarningDate = ReadNullableDateTime(dr, "WarningDate"),
            };
        }
    }

    /// <summary>
    /// Reads the MasterMaintenance table
    /// </summary>
    public class WcfMasterMaintenanceGetter : AbstractGetter<WcfMasterMaintenance>
    {
        public WcfMasterMaintenanceGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "MasterMaintenance";

        protected override string LocalAlias => "mm";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "MasterToolID", "MaintenanceTypeID", "OverdueDays", "OverdueMaintCycles", "OverdueUses", "OverdueIssues",
            "WarningDays", "WarningMaintCycles", "WarningUses", "WarningIssues", "InitialOverdueDays"
        };

        public override WcfMasterMaintenance ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            // The overdue and warning limits are each nullable, so a master maintenance may set
            // any subset of days, cycles, uses and issues.
            return new WcfMasterMaintenance
            {
                Id = id.Value,
                MasterToolId = ReadInt(dr, "MasterToolID"),
                MaintenanceTypeId = ReadInt(dr, "MaintenanceTypeID"),
                OverdueDays = ReadNullableInt(dr, "OverdueDays"),
                OverdueMaintCycles = ReadNullableInt(dr, "OverdueMaintCycles"),
                OverdueUses = ReadNullableInt(dr, "OverdueUses"),
                OverdueIssues = ReadNullableInt(dr, "OverdueIssues"),
                WarningDays = ReadNullableInt(dr, "WarningDays"),
                WarningMaintCycles = ReadNullableInt(dr, "WarningMaintCycles"),
                WarningUses = ReadNullableInt(dr, "WarningUses"),
                WarningIssues = ReadNullableInt(dr, "WarningIssues"),
                InitialOverdueDays = ReadNullableInt(dr, "InitialOverdueDays"),
            };
        }
    }

    /// <summary>
    /// Reads the ToolsParentChild table: the tools in each kit (key: the child tool)
    /// </summary>
    public class WcfToolsParentChildGetter : AbstractGetter<WcfToolsParentChild>
    {
        public WcfToolsParentChildGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "ToolsParentChild";

        protected override string LocalAlias => "tpc";

        /// <summary>
        /// ChildId alone is the key, so this getter treats each child tool as having a single row.
        /// </summary>
        internal override string PrimaryKey => Alias + "_ChildId";

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int childId)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".ChildId = @childId", DalFactory.GetDbParameter("@childId", SqlDbType.Int, childId))
            };
        }

        protected override List<string> ColumnNames { get; } = new List<string> { "ParentId", "ChildId", "LocationGenericsId", "TopParentId" };

        public List<WcfToolsParentChild> FilterByParentId(int parentId)
        {
            // This matches ParentId, so only direct children come back; tools further down are
            // reached through TopParentId.
            return Get(GetDbQuery(Alias + ".ParentId = @parentId"), new List<DbParameter> { DalFactory.GetDbParameter("@parentId", SqlDbType.Int, parentId) });
        }

        public override WcfToolsParentChild ExtractFromDataReader(DbDataReader dr)
        {
            // ChildId is the key column, so it is the one checked for NULL, and a NULL gives null.
            int? childId = ReadNullableInt(dr, "ChildId");
            if (!childId.HasValue)
            {
                return null;
            }
            // The nullable childId is passed unchanged and the fourth argument is null.
            // TopParentId is set after construction from its own column.
            return new WcfToolsParentChild(ReadInt(dr, "ParentId"), childId, ReadNullableInt(dr, "LocationGenericsId"), null)
            {
                TopParentId = ReadInt(dr, "TopParentId")
            };
        }
    }

    /// <summary>
    /// Reads the IssuedTools table (key: the tool)
    /// </summary>
    public class WcfIssuedToolGetter : AbstractGetter<WcfIssuedTool>
    {
        public WcfIssuedToolGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "IssuedTools";

        protected override string LocalAlias => "it";

        internal override string PrimaryKey => Alias + "_ToolID";

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int toolId)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".ToolID = @toolId", DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId))
            };
        }

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ToolID", "LoggingToolID", "EmployeeID", "LocationID", "GenericID", "WorkOrder", "IssuedTime", "InTransit", "Quantity", "IssueBehavior"
        };

        public override WcfIssuedTool ExtractFromDataReader(DbDataReader dr)
        {
            int? toolId = ReadNullableInt(dr, "ToolID");
            if (!toolId.HasValue)
            {
                return null;
            }
            return new WcfIssuedTool
            {
                ToolId = toolId.Value,
                LoggingToolId = ReadInt(dr, "LoggingToolID"),
                EmployeeId = ReadInt(dr, "EmployeeID"),
                LocationId = ReadNullableInt(dr, "LocationID"),
                GenericId = ReadNullableInt(dr, "GenericID"),
                WorkOrder = ReadString(dr, "WorkOrder"),
                IssuedTime = ReadNullableDateTime(dr, "IssuedTime").Value,
                InTransit = ReadBoolean(dr, "InTransit"),
                Quantity = ReadDecimal(dr, "Quantity"),
                IssueBehavior = (IssueBehavior)ReadInt(dr, "IssueBehavior"),
            };
        }
    }

    /// <summary>
    /// Reads the ToolsInProcess table (service)
    /// </summary>
    public class WcfToolInProcessGetter : AbstractGetter<WcfToolInProcess>
    {
        public WcfToolInProcessGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "ToolsInProcess";

        protected override string LocalAlias => "tip";

        /// <summary>
        /// These names must match the ones ExtractFromDataReader reads, including the casing of
        /// DestLocationId and DestEmpId, which differs from the other id columns.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "ToolID", "PersonalToolID", "TrackingID", "StartTime", "EstCompletionTime", "OriginatorID", "LocationID", "RespEmpID", "Compartment", "DestLocationId", "DestEmpId"
        };

        public WcfToolInProcess GetByPersonalToolId(int personalToolId)
        {
            // If several in-process rows share the personal tool, only the first one returned is
            // kept; if none do, the result is null.
            return Get(GetDbQuery(Alias + ".PersonalToolID = @personalToolId"),
                new List<DbParameter> { DalFactory.GetDbParameter("@personalToolId", SqlDbType.Int, personalToolId) }).FirstOrDefault();
        }

        public override WcfToolInProcess ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            return new WcfToolInProcess
            {
                Id = id.Value,
                ToolID = ReadNullableInt(dr, "ToolID"),
                PersonalToolId = ReadNullableInt(dr, "PersonalToolID"),
                TrackingId = ReadNullableInt(dr, "TrackingID"),
                StartTime = ReadNullableDateTime(dr, "StartTime").Value,
                EstCompletionTime = ReadNullableDateTime(dr, "EstCompletionTime"),
                OriginatorId = ReadInt(dr, "OriginatorID"),
                LocationId = ReadInt(dr, "LocationID"),
                RespEmpId = ReadInt(dr, "RespEmpID"),
                Compartment = ReadNullableInt(dr, "Compartment"),
                DestLocationId = ReadNullableInt(dr, "DestLocationId"),
                DestEmpId = ReadNullableInt(dr, "DestEmpId"),
            };
        }
    }

    /// <summary>
    /// Reads the MasterToolsParentChild table: the kit templates of the master tools
    /// </summary>
    public class WcfMasterToolParentChildGetter : AbstractGetter<WcfMasterToolParentChild>
    {
        public WcfMasterToolParentChildGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "MasterToolsParentChild";

        protected override string LocalAlias => "mtpc";

        /// <summary>
        /// The key has three parts: parent, child and LocationGenericsId. One parent may therefore
        /// list the same child more than once with different LocationGenericsId values.
        /// </summary>
        internal override string PrimaryKey => Alias + "_ParentId, " + Alias + "_ChildId, " + Alias + "_LocationGenericsId";

        protected override List<string> ColumnNames { get; } = new List<string> { "ParentId", "ChildId", "MinQuantity", "ReloadQuantity", "LocationGenericsId" };

        public List<WcfMasterToolParentChild> FilterByParentId(int parentId)
        {
            // This method and FilterByChildId both use the parameter name @id, and each query
            // binds only that one parameter.
            return Get(GetDbQuery(Alias + ".ParentId = @id"), new List<DbParameter> { DalFactory.GetDbParameter("@id", SqlDbType.Int, parentId) });
        }

        public List<WcfMasterToolParentChild> FilterByChildId(int childId)
        {
            // Returns every template row that lists this master tool as a child, which means the
            // kits it is part of.
            return Get(GetDbQuery(Alias + ".ChildId = @id"), new List<DbParameter> { DalFactory.GetDbParameter("@id", SqlDbType.Int, childId) });
        }

        public override WcfMasterToolParentChild ExtractFromDataReader(DbDataReader dr)
        {
            int? parentId = ReadNullableInt(dr, "ParentId");
            if (!parentId.HasValue)
            {
                return null;
            }
            // MinQuantity is read as a required decimal, while ReloadQuantity may be NULL. The
            // NULL check above is on ParentId, the first key column.
            return new WcfMasterToolParentChild(parentId.Value, ReadInt(dr, "ChildId"), ReadNullableInt(dr, "LocationGenericsId"),
                ReadDecimal(dr, "MinQuantity"), ReadNullableDecimal(dr, "ReloadQuantity"));
        }
    }

    /// <summary>
    /// Reads the MasterToolsData table (key: the master tool)
    /// </summary>
    public class WcfMasterToolDataGetter : AbstractGetter<WcfMasterToolData>
    {
        public WcfMasterToolDataGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "MasterToolsData";

        protected override string LocalAlias => "mtd";

        internal override string PrimaryKey => Alias + "_MasterToolID";

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int masterToolId)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".MasterToolID = @masterToolId", DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, masterToolId))
            };
        }

        protected override List<string> ColumnNames { get; } = new List<string> { "MasterToolID", "SignatureConstants" };

        public override WcfMasterToolData ExtractFromDataReader(DbDataReader dr)
        {
            int? id = ReadNullableInt(dr, "MasterToolID");
            // This applies the same NULL rule as the other getters in one conditional: no
            // MasterToolID means no object. SignatureConstants is passed on as an unparsed string.
            return id.HasValue ? new WcfMasterToolData { MasterToolId = id.Value, SignatureConstants = ReadString(dr, "SignatureConstants") } : null;
        }
    }
}
