/*
 * Writes tool rows through DbAccess and keeps each tool's tag in the Tags table in step, by way of
 * TagsTable. Add and Update write the columns built by Values and then call SetTag, while Delete
 * removes the tag rows before the tool row. Values joins the fixed columns with the user-defined
 * field columns, so insert and update write both together. The other methods change one column at
 * a time or clear values that must belong to one tool only; GetActiveIdForMasterToolId is the read
 * ToolMaintenanceDb uses to reach a master tool's active tools.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControl.Database.UserDefinedFields;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the Tools table with the tool's tag and user-defined field values
    /// </summary>
    public class ToolsDb : IDbUpdaterBulk<WcfTool>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        public ToolsDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        public void Add(WcfTool tool)
        {
            var values = Values(tool);
            // The id from InsertWithId is written back before the tag is set, so SetTag stores the
            // tool's real id.
            tool.ID = InsertWithId(mDbConnection, mUseDbIdentity, "Tools", values, tool.ID);
            // Replaces any tag rows under this id with the tool's tag; a null or empty tag leaves
            // none.
            TagsTable.SetTag(mDbConnection, "ToolID", tool.ID, tool.Tag);
        }

        public void Add(List<WcfTool> tools)
        {
            tools.ForEach(Add);
        }

        public void Update(WcfTool tool)
        {
            DbAccess.Update(mDbConnection, "Tools", Values(tool), "ID = @id", P("@id", SqlDbType.Int, tool.ID));
            // The tag is rewritten on each update, so clearing Tag on the object clears it in the
            // table.
            TagsTable.SetTag(mDbConnection, "ToolID", tool.ID, tool.Tag);
        }

        public void Deactivate(WcfTool tool)
        {
            // The caller's object is flagged too, and the full Update also rewrites every column
            // and the tag.
            tool.Deactivated = true;
            Update(tool);
        }

        public void Delete(int toolId)
        {
            // Tag rows go first, so none is left naming the removed tool's id.
            TagsTable.SetTag(mDbConnection, "ToolID", toolId, null);
            NonQuery(mDbConnection, "DELETE FROM Tools WHERE ID = @id", P("@id", SqlDbType.Int, toolId));
        }

        public void ClearTagNotAssignedToTool(int toolId, string tag)
        {
            TagsTable.ClearTagNotAssignedTo(mDbConnection, "ToolID", toolId, tag);
        }

        public void ClearUniqueFieldsNotAssignedToId(int toolId, string customerId, int? colorTag)
        {
            // The tool keeps its customer id and color tag while any other tool holding the same
            // value has it cleared, so each value stays with one tool.
            NonQuery(mDbConnection, "UPDATE Tools SET CustomerID = NULL WHERE CustomerID = @customerId AND ID <> @id",
                P("@customerId", SqlDbType.NVarChar, customerId), P("@id", SqlDbType.Int, toolId));
            NonQuery(mDbConnection, "UPDATE Tools SET ColorTag = NULL WHERE ColorTag = @colorTag AND ID <> @id",
                P("@colorTag", SqlDbType.Int, colorTag), P("@id", SqlDbType.Int, toolId));
        }

        public List<int> GetActiveIdForMasterToolId(int masterToolId)
        {
            // Only tools with Deactivated = 0, lowest id first.
            return Read(mDbConnection, "SELECT ID FROM Tools WHERE MasterToolID = @masterToolId AND Deactivated = 0 ORDER BY ID",
                dr => System.Convert.ToInt32(dr[0]), P("@masterToolId", SqlDbType.Int, masterToolId));
        }

        /// <summary>
        /// The tool's home location becomes the location responsible for it
        /// </summary>
        public void UpdateToolResponsibility(int toolId, int locationId)
        {
            // Only HomeLocationID changes; the device location and other columns stay.
            NonQuery(mDbConnection, "UPDATE Tools SET HomeLocationID = @locationId WHERE ID = @id",
                P("@locationId", SqlDbType.Int, locationId), P("@id", SqlDbType.Int, toolId));
        }

        public void UpdatePocket(int toolId, int? pocketId)
        {
            NonQuery(mDbConnection, "UPDATE Tools SET PocketID = @pocketId WHERE ID = @id",
                P("@pocketId", SqlDbType.Int, pocketId), P("@id", SqlDbType.Int, toolId));
        }

        public void UpdateQuantity(int toolId, decimal quantity)
        {
            NonQuery(mDbConnection, "UPDATE Tools SET Quantity = @quantity WHERE ID = @id",
                P("@quantity", SqlDbType.Decimal, quantity), P("@id", SqlDbType.Int, toolId));
        }

        private List<(string, DbParameter)> Values(WcfTool t)
        {
            var values = new List<(string, DbParameter)>
            {
                ("Deactivated", P("@deactivated", SqlDbType.Bit, t.Deactivated)),
                ("PocketID", P("@pocketId", SqlDbType.Int, t.PocketID)),
                ("MasterToolID", P("@masterToolId", SqlDbType.Int, t.MasterToolID)),
                ("DefaultToolID", P("@defaultToolId", SqlDbType.Int, t.DefaultToolID)),
                ("HomeLocationID", P("@homeLocationId", SqlDbType.Int, t.HomeLocationID)),
                ("DeviceLocationID", P("@deviceLocationId", SqlDbType.Int, t.DeviceLocationID)),
                ("CustomerID", P("@customerId", SqlDbType.NVarChar, t.CustomerID)),
                ("SerialNumber", P("@serialNumber", SqlDbType.NVarChar, t.SerialNumber)),
                ("User01", P("@user01", SqlDbType.NVarChar, t.User01)),
                ("User02", P("@user02", SqlDbType.NVarChar, t.User02)),
                ("Quantity", P("@quantity", SqlDbType.Decimal, t.Quantity)),
                ("QuantityThreshold", P("@quantityThreshold", SqlDbType.Decimal, t.QuantityThreshold)),
                ("ColorTag", P("@colorTag", SqlDbType.Int, t.ColorTag)),
            };
            // The user-defined field values of the tool are appended as further columns, so Add
            // and Update write them with the rest.
            values.AddRange(UserDefinedFieldColumns.Values(mDbConnection, null, UserDefinedFieldTargets.Tool, t.UserDefinedFields));
            return values;
        }
    }
}
