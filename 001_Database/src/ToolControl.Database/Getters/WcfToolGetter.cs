/*
 * Reads tools plus two values from other tables: the tool's tag and its parent tool in a kit. It
 * also offers filters by location, kit, pocket and id range. GetJoinedGetters adds the two LEFT
 * JOINs, and ExtractFromDataReader reads their columns the same way as the tool's own columns.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.Getters
{
    /// <summary>
    /// Reads the Tools table with the tool's tag
    /// </summary>
    public class WcfToolGetter : AbstractGetter<WcfTool>
    {
        public WcfToolGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "Tools";

        protected override string LocalAlias => "t";

        /// <summary>
        /// This is the alias of the joined Tags table, e.g. t_tag when the getter uses its local
        /// alias.
        /// </summary>
        public string TagAlias => Alias + "_tag";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "Deactivated", "PocketID", "MasterToolID", "DefaultToolID", "HomeLocationID", "DeviceLocationID",
            "CustomerID", "SerialNumber", "User01", "User02", "Quantity", "QuantityThreshold", "ColorTag"
        };

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // The joined values are selected as {Alias}_Tag and {Alias}_ParentToolID, the same
            // alias_column form the key names use, so ExtractFromDataReader finds them as "Tag"
            // and "ParentToolID". LEFT JOIN keeps tools that have no tag or no parent row.
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Tags {TagAlias} ON {TagAlias}.ToolID = {Alias}.ID", $"{TagAlias}.Tag AS {Alias}_Tag"),
                new BasicQueryBuilder($"LEFT JOIN ToolsParentChild {Alias}_kit ON {Alias}_kit.ChildId = {Alias}.ID", $"{Alias}_kit.ParentId AS {Alias}_ParentToolID")
            };
        }

        public List<WcfTool> FilterByDeviceLocationId(int deviceLocationId)
        {
            return Get(GetDbQuery(Alias + ".DeviceLocationID = @locationId"),
                new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, deviceLocationId) });
        }

        /// <summary>
        /// The tools of a kit (at any depth under its top parent) whose master tool requires a certification
        /// </summary>
        public List<WcfTool> FilterByChildrenOfTopParentRequiringCertification(int topParentId)
        {
            // Both subqueries sit in one condition string joined by AND. A tool must be anywhere
            // under the given top parent, and its master tool must appear in
            // MasterTools_Certifications.
            return Get(GetDbQuery(Alias + ".ID IN (SELECT ChildId FROM ToolsParentChild WHERE TopParentId = @topParentId) AND "
                + Alias + ".MasterToolID IN (SELECT MasterToolID FROM MasterTools_Certifications)"),
                new List<DbParameter> { DalFactory.GetDbParameter("@topParentId", SqlDbType.Int, topParentId) });
        }

        public List<WcfTool> FilterByLocationId(int homeLocationId)
        {
            // This filters on HomeLocationID, whereas FilterByDeviceLocationId filters on
            // DeviceLocationID.
            return Get(GetDbQuery(Alias + ".HomeLocationID = @locationId"),
                new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, homeLocationId) });
        }

        /// <summary>
        /// The tools a device made itself (ids below the service range)
        /// </summary>
        public List<WcfTool> FilterByLocalId()
        {
            // The limit is written into the SQL text as a number, not bound as a parameter. This
            // filter uses < and FilterByNonLocalId uses >= on the same limit, so each tool falls
            // into exactly one of the two results.
            return Get(GetDbQuery($"{Alias}.ID < {TableCreation.LOCAL_RESERVED_ID_LIMIT}"), null);
        }

        public List<WcfTool> FilterByNonLocalId()
        {
            return Get(GetDbQuery($"{Alias}.ID >= {TableCreation.LOCAL_RESERVED_ID_LIMIT}"), null);
        }

        public WcfTool GetByPocketId(int pocketId)
        {
            // If several tools share the pocket, only the first one returned is kept; if none do,
            // the result is null.
            return Get(GetDbQuery(Alias + ".PocketID = @pocketId"),
                new List<DbParameter> { DalFactory.GetDbParameter("@pocketId", SqlDbType.Int, pocketId) }).FirstOrDefault();
        }

        public override WcfTool ExtractFromDataReader(DbDataReader dr)
        {
            // A NULL ID gives null rather than a tool. Quantity is read as a decimal, and
            // QuantityThreshold may be NULL.
            int? id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }
            return new WcfTool(id.Value)
            {
                Deactivated = ReadBoolean(dr, "Deactivated"),
                PocketID = ReadNullableInt(dr, "PocketID"),
                MasterToolID = ReadInt(dr, "MasterToolID"),
                DefaultToolID = ReadInt(dr, "DefaultToolID"),
                HomeLocationID = ReadInt(dr, "HomeLocationID"),
                DeviceLocationID = ReadInt(dr, "DeviceLocationID"),
                CustomerID = ReadString(dr, "CustomerID"),
                SerialNumber = ReadString(dr, "SerialNumber"),
                User01 = ReadString(dr, "User01"),
                User02 = ReadString(dr, "User02"),
                Quantity = ReadDecimal(dr, "Quantity"),
                QuantityThreshold = ReadNullableDecimal(dr, "QuantityThreshold"),
                ColorTag = ReadNullableInt(dr, "ColorTag"),
                Tag = ReadString(dr, "Tag"),
                ParentToolID = ReadNullableInt(dr, "ParentToolID"),
            };
        }
    }
}
