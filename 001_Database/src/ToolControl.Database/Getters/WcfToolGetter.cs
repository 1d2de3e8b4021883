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

        public string TagAlias => Alias + "_tag";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "Deactivated", "PocketID", "MasterToolID", "DefaultToolID", "HomeLocationID", "DeviceLocationID",
            "CustomerID", "SerialNumber", "User01", "User02", "Quantity", "QuantityThreshold", "ColorTag"
        };

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Tags {TagAlias} ON {TagAlias}.ToolID = {Alias}.ID", $"{TagAlias}.Tag AS {Alias}_Tag")
            };
        }

        public List<WcfTool> FilterByDeviceLocationId(int deviceLocationId)
        {
            return Get(GetDbQuery(Alias + ".DeviceLocationID = @locationId"),
                new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, deviceLocationId) });
        }

        public List<WcfTool> FilterByLocationId(int homeLocationId)
        {
            return Get(GetDbQuery(Alias + ".HomeLocationID = @locationId"),
                new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, homeLocationId) });
        }

        public WcfTool GetByPocketId(int pocketId)
        {
            return Get(GetDbQuery(Alias + ".PocketID = @pocketId"),
                new List<DbParameter> { DalFactory.GetDbParameter("@pocketId", SqlDbType.Int, pocketId) }).FirstOrDefault();
        }

        public override WcfTool ExtractFromDataReader(DbDataReader dr)
        {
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
            };
        }
    }
}
